/*
 * Finds the navigation switch that represents a screen or folder on its parent master screen, maps
 * a screen property name to the matching switch property, and builds binding and patch objects for
 * the result. The overload that takes a property name checks its arguments at once and then runs a
 * private core method. That core method looks up the property mapping first and only then calls
 * the shorter overload, which does the screen-service lookups. The lookups return null and
 * Guid.Empty when the object type, the parent's navigation type or the property name does not
 * qualify. They throw when a qualifying parent's master screen has no switch for the object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
    internal static class NavigationSwitchHelper
    {
        /// <summary>
        /// Keys are screen property full names and values are the matching switch property names,
        /// so "NavigationSwitch.Label" maps to "Text". A name that is not a key has no counterpart
        /// on the switch.
        /// </summary>
        internal static readonly IDictionary<string, string> ScreenAndNavigationSwitchPropertyMapper = new Dictionary<string, string>
        {
            { "NavigationSwitch.IconPath",     "ImagePath"},
            { "NavigationSwitch.Label",        "Text"},
            { "NavigationSwitch.SecurityLevel","SecurityLevel"}
        };

        /// <summary>
        /// The null checks run synchronously, so a null service or property name throws at the call
        /// instead of being stored in the returned task.
        /// </summary>
        internal static Task<(PropertyObject navigationSwitch, string navigationSwitchPropertyName, Guid navigationSwitchScreenId)> GetNavigationSwitchInfoAsync(
            IScreenDesignService screenDesignService,
            ObjectType objectType,
            Guid objectId,
            string propertyName,
            CancellationToken cancellationToken = default)
        {
            if (screenDesignService == null) throw new ArgumentNullException(nameof(screenDesignService));
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));

            return GetNavigationSwitchInfoCoreAsync(screenDesignService, objectType, objectId, propertyName, cancellationToken);
        }

        /// <summary>
        /// Only screens and folders whose parent uses Left or Icon navigation resolve to a switch;
        /// for any other object the result is (null, Guid.Empty).
        /// </summary>
        internal static async Task<(PropertyObject navigationSwitch, Guid navigationSwitchScreenId)> GetNavigationSwitchInfoAsync(
            IScreenDesignService screenDesignService,
            ObjectType objectType,
            Guid objectId,
            CancellationToken cancellationToken = default)
        {
            if (screenDesignService == null) throw new ArgumentNullException(nameof(screenDesignService));

            if (objectType != ObjectType.Screen && objectType != ObjectType.Folder)
                return (null, Guid.Empty);

            // The cast requires the service to return a ScreenObjectInfoBase for this id; any
            // other type throws InvalidCastException.
            var obj = (ScreenObjectInfoBase)screenDesignService.GetNavigationObject(objectId);
            // An object without a parent, or whose parent uses any other navigation type such as
            // Blank or Slide, has no switch.
            if (obj.Parent == null || (obj.Parent?.NavigationType != NavigationType.Left && obj.Parent?.NavigationType != NavigationType.Icon))
                return (null, Guid.Empty);

            // The switch lives on the parent's master screen, so that screen is loaded and its id
            // is returned together with the switch.
            var screen = (MasterScreen)await screenDesignService.GetScreenAsync(obj.Parent.MasterScreenId, cancellationToken).ConfigureAwait(false);
            // The switch is looked up by the navigation object's own id.
            var navigationSwitch = screen.GetNavigationSwitchById(obj.Id);
            if (navigationSwitch == null)
                throw Exceptions.InvalidOperation($"Navigation Switch not found for {obj.Name} folder/Screen", null);

            return (navigationSwitch, obj.Parent.MasterScreenId);
        }

        private static async Task<(PropertyObject navigationSwitch, string navigationSwitchPropertyName, Guid navigationSwitchScreenId)> GetNavigationSwitchInfoCoreAsync(
            IScreenDesignService screenDesignService,
            ObjectType objectType,
            Guid objectId,
            string propertyName,
            CancellationToken cancellationToken)
        {
            // An unmapped property name returns before any service call, with all three tuple
            // parts empty.
            if (!ScreenAndNavigationSwitchPropertyMapper.TryGetValue(propertyName, out var navigationSwitchPropertyName))
                return (null, null, Guid.Empty);

            var (navigationSwitch, navigationSwitchScreenId) = await GetNavigationSwitchInfoAsync(screenDesignService, objectType, objectId, cancellationToken).ConfigureAwait(false);

            return (navigationSwitch, navigationSwitchPropertyName, navigationSwitchScreenId);
        }

        /// <summary>
        /// Copies the binding settings from bindingValue and the target's identity from objectInfo
        /// into a new BindingInfo. A null parentIds is passed through unchanged.
        /// </summary>
        internal static BindingInfo CreateBindingInfo(
                                    BindingValue bindingValue,
                                    ObjectInfoBase objectInfo,
                                    string fullName,
                                    string propName,
                                    IList<Guid> parentIds = null)
        {
            if (bindingValue == null) throw new ArgumentNullException(nameof(bindingValue));
            if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));
            if (fullName == null) throw new ArgumentNullException(nameof(fullName));
            if (propName == null) throw new ArgumentNullException(nameof(propName));

            return new BindingInfo
            {
                TargetId = objectInfo.UniqueId,
                BindingText = bindingValue.BindingText,
                ConverterName = bindingValue.ConverterName,
                FallbackValue = bindingValue.FallbackValue,
                Mode = bindingValue.BindingMode,
                ObjectType = objectInfo.Type,
                SubType = objectInfo.SubTypeName,
                ScreenId = objectInfo.ScreenUniqueId,
                TargetObjectFullName = fullName,
                TargetPropertyFullName = propName,
                Type = bindingValue.BindingType,
                TargetParentIds = parentIds,
            };
        }
        /// <summary>
        /// Builds one patch that replaces a single property on the object with the given id and
        /// wraps it in a one-element collection. The value is not checked and may be null.
        /// </summary>
        internal static ICollection<IPatch<PropertyObject>> CreatePatch(
                                    IPatchFactory patchFactory, 
                                    Guid objectId, 
                                    string propertyFullName, 
                                    object value)
        {
            if (patchFactory == null) throw new ArgumentNullException(nameof(patchFactory));
            if (propertyFullName == null) throw new ArgumentNullException(nameof(propertyFullName));

            var patch = patchFactory.CreatePatch<PropertyObject>(objectId);
            patch.Replace(propertyFullName, value);

            return new[] { patch };
        }
    }
}
