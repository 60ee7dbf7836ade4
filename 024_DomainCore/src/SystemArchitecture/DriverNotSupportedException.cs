/*
 * Serializable exception for a driver that the target does not support. It carries the driver's
 * internal name both in the message and in DriverInternalName, and adds that name to the
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.SystemArchitecture
{
    [Serializable]
    public class DriverNotSupportedException : Exception
    {
        public string DriverInternalName { get; }

        public DriverNotSupportedException(string driverInternalName) : base(FormatError(driverInternalName))
        {
            DriverInternalName = driverInternalName;
        }

        protected DriverNotSupportedException(
            SerializationInfo info,
            StreamingContext streamingContext)
            : base(info, streamingContext)
        { }

        /// <summary>
        /// Builds the message before the base constructor runs, so it must stay static.
        /// </summary>
        private static string FormatError(string driverInternalName)
        {
            return
                $"Target does not have support the driver '{driverInternalName}'.";
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Stores the driver name under its property's name, ahead of the base exception data.
            info.AddValue(nameof(DriverInternalName), DriverInternalName);

            base.GetObjectData(info, context);
        }
    }
}
