using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// Static providing methods to generate object <see cref="JaldeMex.SymbolSharing.DataExtension.IItemExtension"/> for <see cref="JaldeMex.SymbolSharing.IItemCommonProperties"/>
    /// </summary>
    public static class ItemExtensionProvider
    {
        /// <summary>
        /// Callback handler of request implantation of extension 
        /// </summary>
        public static ItemExtensionProviderEventhandler OnItemExtensionProviderRequested;

        /// <summary>
        /// Creates IItemExtension for specific <see cref="IItemExtensionType"/>, if <see cref="OnItemExtensionProviderRequested"/> is attached to a function it will call it in first place.
        /// </summary>
        /// <param name="ForExtensionType"><see cref="IItemExtensionType"/> to create IItemExtension</param>
        /// <param name="ForItem"><see cref="JaldeMex.SymbolSharing.IItemCommonProperties"/> to which create IItemExtension</param>
        /// <returns>IItemExtension compliant with requirement.</returns>
        public static IItemExtension CreatesIItemExtension(IItemExtensionType ForExtensionType, IItemCommonProperties ForItem)
        {
            // A value with more than one bit set becomes a MultiExtensionProvider, with one simple
            // extension per flag. A value with a single bit gives one simple extension.
            IItemExtension _result = null;

            if (ForExtensionType == IItemExtensionType.None)
            {
                throw new SymbolsSharingException("Can't provide implementation not specified extension");
            }
            
            // In case requested is multiple, this has to be sub set of providing implementation.
            // i.e. we have 2 extensions which obviously can't be mixed IItemExtensionType.StaticData and IItemExtensionType.DataSource
            // This couldn't be use as request for valid implementation

            if ((int)ForExtensionType != 0 && ((int)ForExtensionType & ((int)ForExtensionType-1))> 0)
            {
                // This is a multiple request - Creates new implementation for each parts
                MultiExtensionProvider multiExtensionProvider = new MultiExtensionProvider();

                // Enum values other than single bits would also match this test; here each defined
                // enum value that overlaps the request is created.
                foreach (int anExtension in Enum.GetValues(typeof(IItemExtensionType)))
                {
                    if ((anExtension & (int)ForExtensionType)>0)
                    {
                        multiExtensionProvider.SetExtensionImplementation(CreatesSimpleExtension((IItemExtensionType)anExtension, ForItem));
                    }
                }

                _result = multiExtensionProvider;
            }
            else
            {
                _result = CreatesSimpleExtension(ForExtensionType, ForItem);
            }

            return _result;
        }

        #region Private Methods

        private static IItemExtension CreatesSimpleExtension(IItemExtensionType ForExtensionType, IItemCommonProperties ForItem)
        {
            IItemExtension _result = null;

            // At first we call ItemExtensionProvider.OnItemExtensionProviderRequested
            if (OnItemExtensionProviderRequested != null)
            {
                foreach (Delegate handled in OnItemExtensionProviderRequested.GetInvocationList())
                {
                    // Handlers are asked in subscription order, and the first non-null
                    // IItemExtension wins. The handler gets only the type, not the item.
                    _result = handled.DynamicInvoke(ForExtensionType) as IItemExtension;

                    if (_result != null)
                        break;
                }
            }

            // In case no handler provided an implementation, default one is created
            if (_result == null)
            {
                switch ((int)ForExtensionType)
                {
                    case (int)IItemExtensionType.Variant :
                        _result = new SimpleValueProvider(ForItem);
                        break;

                    case (int)IItemExtensionType.Properties:
                        _result = new DefaultObjectExtensionProperties(ForItem);
                        break;

                    // These four types all fall back to DataStateProvider. Its SupportedExtension
                    // is always DataState, whatever type was requested.
                    case (int)IItemExtensionType.DataSource:
                    case (int)IItemExtensionType.StaticData:
                    case (int)IItemExtensionType.DataState:
                    case (int)IItemExtensionType.Symbologie:
                        _result = new DataStateProvider(ForItem);
                        break;

                    // MetaData must be supplied by an OnItemExtensionProviderRequested handler;
                    // without one it always throws.
                    case (int)IItemExtensionType.MetaData:
                        throw new SymbolsSharingException("No default implementation for " + ForExtensionType.ToString()); 

                    default:
                        throw new SymbolsSharingException("Can't provide implementation for non recognized " + ForExtensionType.ToString());
                }
            }

            return _result;
        }

        #endregion
    }
}
