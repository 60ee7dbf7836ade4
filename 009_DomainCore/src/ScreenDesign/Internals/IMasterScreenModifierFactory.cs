/*
 * Returns the IMasterScreenModifier for a navigation type, bound to a store and a specific master
 * screen.
 */
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign.Internals
{
    internal interface IMasterScreenModifierFactory
    {
        IMasterScreenModifier GetMasterScreenModifier(
            NavigationType navigationType,
            StoreInfo storeInfo,
            MasterScreen masterScreen);
    }
}
