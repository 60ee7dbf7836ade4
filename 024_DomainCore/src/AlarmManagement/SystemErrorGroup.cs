/*
 * Property object holding one Enable flag in the property store. Its name is fixed to
 * "SystemErrorGroup", and only this assembly can create it.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
	public class SystemErrorGroup: PropertyObject
	{
		public override string Name { get { return "SystemErrorGroup"; } }

		public bool Enable
		{
			get { return GetPropertyValue<bool>(nameof(Enable)); }
			set { SetPropertyValue(value, nameof(Enable)); }
		}

		internal SystemErrorGroup():base(ObjectType.SystemErrorGroup, null, "SystemErrorGroup")
		{

		}
	}
}
