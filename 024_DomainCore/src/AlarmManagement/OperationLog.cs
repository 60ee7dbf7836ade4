/*
 * Holds the switches that choose which kinds of operation are logged, plus an overall Enabled
 * flag, under the fixed name OperationLog. Every property passes an explicit key of the form
 * "OperationLog.<PropertyName>" to the property store. The other property objects use the
 * parameterless calls instead.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
	public class OperationLog : PropertyObject
	{
		public override string Name => nameof(OperationLog);

		public bool GraphicalObjectsWithTouchFunction
		{
			// Getter and setter use the same literal key, so renaming the C# property leaves the
			// stored key unchanged. Changing the literal in only one accessor would send reads and
			// writes to different keys.
			get => GetPropertyValue<bool>("OperationLog.GraphicalObjectsWithTouchFunction");
			set => SetPropertyValue(value, "OperationLog.GraphicalObjectsWithTouchFunction");
		}

		public bool ScreenChange
		{
			get => GetPropertyValue<bool>("OperationLog.ScreenChange");
			set => SetPropertyValue(value, "OperationLog.ScreenChange");
		}

		public bool UserLoginStatus
		{
			get => GetPropertyValue<bool>("OperationLog.UserLoginStatus");
			set => SetPropertyValue(value, "OperationLog.UserLoginStatus");
		}

		public bool TargetDateTimeChange
		{
			get => GetPropertyValue<bool>("OperationLog.TargetDateTimeChange");
			set => SetPropertyValue(value, "OperationLog.TargetDateTimeChange");
		}

		public bool RuntimeLanguageChange
		{
			get => GetPropertyValue<bool>("OperationLog.RuntimeLanguageChange");
			set => SetPropertyValue(value, "OperationLog.RuntimeLanguageChange");
		}

		public bool HMIBootShutdownReboot
		{
			get => GetPropertyValue<bool>("OperationLog.HMIBootShutdownReboot");
			set => SetPropertyValue(value, "OperationLog.HMIBootShutdownReboot");
		}

		public bool HardwareConfigurationChange
		{
			get => GetPropertyValue<bool>("OperationLog.HardwareConfigurationChange");
			set => SetPropertyValue(value, "OperationLog.HardwareConfigurationChange");
		}

		public bool TransferProject
		{
			get => GetPropertyValue<bool>("OperationLog.TransferProject");
			set => SetPropertyValue(value, "OperationLog.TransferProject");
		}

		public bool RemoteAccess
		{
			get => GetPropertyValue<bool>("OperationLog.RemoteAccess");
			set => SetPropertyValue(value, "OperationLog.RemoteAccess");
		}

		public bool MonopolizeOperation
		{
			get => GetPropertyValue<bool>("OperationLog.MonopolizeOperation");
			set => SetPropertyValue(value, "OperationLog.MonopolizeOperation");
		}

		public bool EquipmentPropertyChanges
		{
			get => GetPropertyValue<bool>("OperationLog.EquipmentPropertyChanges");
			set => SetPropertyValue(value, "OperationLog.EquipmentPropertyChanges");
		}

		public bool Enabled
		{
			// Enabled follows the same keyed pattern, and nothing here ties the individual
			// switches to it.
			get => GetPropertyValue<bool>("OperationLog.Enabled");
			set => SetPropertyValue(value, "OperationLog.Enabled");
		}

		/// <summary>
		/// Internal and parameterless. The name passed to the base is the same fixed text that the
		/// Name override returns.
		/// </summary>
		internal OperationLog() : base(ObjectType.OperationLog, name: nameof(OperationLog))
		{
		}
	}
}
