/*
 * Merges the brand identity theme resources, loaded from a pack URI, into a given resource
 * dictionary so lookups through it can find them.
 */
using System;
using System.Windows;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    internal static class Helper
    {
        internal static void LoadBrandIdentityResources(ResourceDictionary resourceDictionary)
        {
            ResourceDictionary rs = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/BrandIdentity;component/Themes/Resources.xaml", UriKind.RelativeOrAbsolute)
            };

            resourceDictionary.MergedDictionaries.Add(rs);
        }
    }
}
