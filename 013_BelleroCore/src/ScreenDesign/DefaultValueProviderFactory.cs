using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// Provides the default value provider information regarding <see cref="ObjectType"/>.
    /// </summary>
    public class DefaultValueProviderFactory : IDefaultValueProviderFactory
    {
        private readonly IDomainServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes an instance of the <see cref="DefaultValueProviderFactory"/> class.
        /// </summary>
        /// <param name="serviceProvider">The <see cref="IDomainServiceProvider"/> instance.</param>
        public DefaultValueProviderFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public IDefaultValueProvider GetDefaultValueProvider(ObjectType objectType)
        {
            // Target types get theme colours; all screen-like types and the graphic objects on them
            // share one provider built from script data.
            switch (objectType)
            {
                case ObjectType.Target:
                    // Instances are created on each call, not cached.
                    return _serviceProvider.CreateInstance<TargetDefaultValueProvider>();
                case ObjectType.Screen:
                case ObjectType.MasterScreen:
                case ObjectType.Content:
                case ObjectType.GraphicObject:
                case ObjectType.MultiPageScreen:
                case ObjectType.PopupScreen:
                case ObjectType.MediaDataSyncWorkspace:
                    return _serviceProvider.CreateInstance<ScreenDefaultValueProvider>();
                default:
                    // Any other object type, including Target-like ones added later, must be
                    // listed here or this throws.
                    throw Exceptions.ArgumentOutOfRange(nameof(objectType), objectType, string.Format("Value for '{0}' is not supported.", objectType));
            }
        }
    }
}
