/*
 * Holds the data logging settings shared by all groups, under the fixed name AllDataLogging. The
 * two enum settings are kept as ints in the property store and cast back on read.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.DataLoggingManagement
{
	public class AllDataLogging : PropertyObject
	{
		public override string Name => nameof(AllDataLogging);

		public WhenExceedLimit WhenExceedLimit
		{
			get => (WhenExceedLimit)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public DataLocation DataLocation
		{
			get => (DataLocation)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public bool EncryptDatabase
		{
			get => GetPropertyValue<bool>();
			set => SetPropertyValue(value);
		}

		internal AllDataLogging() : base(ObjectType.AllDataLogging)
		{
		}
	}
}
