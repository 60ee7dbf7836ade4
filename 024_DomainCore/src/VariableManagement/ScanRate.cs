/*
 * Scan-rate property object. Interval is kept in the property store under its own name through the
 * property accessors, while Id and Order are plain properties. The constructor rejects a null
 * name.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    public class ScanRate : PropertyObject
    {
        public long Id { get; internal set; }

        public int Interval
        {
            get => GetPropertyValue<int>(nameof(Interval));
            set => SetPropertyValue(value, nameof(Interval));
        }

        [DataMember]
        public long Order { get; set; }


        internal ScanRate(string name) : base(ObjectType.ScanRate, null, name)
        {
            // The base constructor has already received the name by the time this null check runs.
            if (name == null) throw new ArgumentNullException(nameof(name));
        }
    }
}
