using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// The <see cref="Equipment">Equipment</see> class defines an equipment.
    /// <see cref="Equipment">Equipment</see> are all contained in one <see cref="Driver">Driver</see>
    /// which contains all the communication for all <see cref="Equipment">Equipation</see>
    /// </summary>
    public class Equipment : DriverEquipmentBase
    {
        public long Id { get; set; }

        /// <summary>
        /// Gets the InternalName
        /// </summary>
        /// <value>
        /// Name specifies the equipment description
        /// </value>
        [IgnoreDataMember]
        public string InternalName => GetPropertyValue<string>();

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>
        /// The parent id.
        /// </value>
        [DataMember]
        public Guid ParentId { get; set; }

        /// <summary>
        /// Gets the driver name.
        /// </summary>
        /// <value>
        /// The driver name.
        /// </value>
        public string DriverName { get; set; }

        /// <summary>
        /// The key set is fixed in the constructor with null values. The dictionary itself is
        /// read-only, but its entries can change.
        /// </summary>
        [DataMember]
        public IDictionary<string, string> ChecksumValues { get; }

        /// <summary>
        /// Gets the IP Address if the equipment has IP Address.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        public string IpAddress { get; set; }

        /// <inheritdoc/>
        public override string FullName => Domain.Core.Common.PropertyObjectExtensions.CombineNames(
           new string[] { this.DriverName, this.Name });

        /// <inheritdoc/>
        public override IList<Guid> ParentIds => new[] { ParentId };

        /// <summary>
        /// Initializes a new instance of the <see cref="Equipment"/> class.
        /// </summary>
        /// <param name="equipmentType">Type of the equipment.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentNullException"/>
        internal Equipment(string equipmentType, string name) : base(ObjectType.Equipment, equipmentType, name: name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Every equipment starts with these seven checksum keys, each mapped to null.
            ChecksumValues = new Dictionary<string, string>
            {
                {"SL_AID", null},
                {"SL_CID", null},
                {"SL_DID", null},
                {"SL_LID", null},
                {"SL_MID", null},
                {"SL_EXTERNALFILENAME", null},
                {"SL_USESCOMPLEXTYPE", null}
            };
        }
    }
}
