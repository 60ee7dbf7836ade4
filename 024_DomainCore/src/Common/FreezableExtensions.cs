using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Extensions for <see cref="IFreezable"/> types.
    /// </summary>
    public static class FreezableExtensions
    {
        /// <summary>
        /// Freezes the freezable and returns it.
        /// </summary>
        /// <typeparam name="T">Freezable type.</typeparam>
        /// <param name="freezable">Freezable object to freeze.</param>
        /// <returns>Frozen input.</returns>
        public static T AsFrozen<T>(this T freezable) where T : IFreezable
        {
            // Freezes in place and returns the same instance, not a copy.
            if (freezable == null)
            {
                throw new ArgumentNullException(nameof(freezable));
            }

            freezable.Freeze();
            return freezable;
        }
    }
}
