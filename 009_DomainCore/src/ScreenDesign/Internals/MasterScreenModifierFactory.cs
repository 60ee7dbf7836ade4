/*
 * Picks the modifier class that matches a master screen's navigation type. Every modifier it makes
 * shares the one property object factory resolved when the factory is built.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Shared;

namespace Domain.Core.ScreenDesign.Internals
{
    internal class MasterScreenModifierFactory : IMasterScreenModifierFactory
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        /// <summary>
        /// Fails early if the provider is missing or cannot supply an IPropertyObjectFactory, so
        /// every later GetMasterScreenModifier call has one.
        /// </summary>
        public MasterScreenModifierFactory(IDomainServiceProvider domainServiceProvider)
        {
            if (domainServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(domainServiceProvider));
            }

            _propertyObjectFactory = domainServiceProvider.GetService<IPropertyObjectFactory>() ?? throw Exceptions.InvalidOperation("PropertyObjectFactory not Initialized");
        }

        /// <summary>
        /// Returns a new modifier on each call. A null masterScreen throws here, and a null
        /// storeInfo throws in the MasterScreenModifier constructor. Each listed type has its own
        /// class, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public IMasterScreenModifier GetMasterScreenModifier(NavigationType navigationType, StoreInfo storeInfo, MasterScreen masterScreen)
        {
            if (masterScreen == null)
            {
                throw Exceptions.ArgumentNull(nameof(masterScreen));
            }

            switch (navigationType)
            {
                case NavigationType.Left:
                    return new LeftModifier(masterScreen, storeInfo, _propertyObjectFactory);
                case NavigationType.Icon:
                    return new IconModifier(masterScreen, storeInfo, _propertyObjectFactory);
                case NavigationType.Slide:
                    return new SlideModifier(masterScreen, storeInfo, _propertyObjectFactory);
                case NavigationType.Blank:
                    return new BlankModifier(masterScreen, storeInfo, _propertyObjectFactory);
                default:
                    throw new ArgumentOutOfRangeException(nameof(navigationType), navigationType, null);
            }
        }
    }
}
