using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.VariableManagement;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using System.Globalization;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    /// Static helpers shared by the duplicate wizard for binding checks, renaming copied children,
    /// matching copies and checking project limits.
    /// </summary>
    public static class DuplicateBaseHelper
    {
        /// <summary>
        /// Returns true only for a non-null binding whose text the duplicator can increment per
        /// copy; any other binding type gives false.
        /// </summary>
        public static bool IsBindingIncrementSupported(BindingValue varValue)
        {
            bool supported = false;
            if (varValue is not null)
            {
                // Property and section bindings qualify only when the text is not an indirect
                // array reference.
                if (varValue.BindingType == BindingType.Property || varValue.BindingType == BindingType.Section)
                {
                    if (!BindingHelper.IsArrayIndirect(varValue.BindingText))
                    {
                        supported = true;
                    }
                }
                else if (varValue.BindingType == BindingType.Ingredient
                         && varValue.BindingText.StartsWith(BindingConstants.IngredientKey))
                {
                    supported = true;
                }
                else if (varValue.BindingType == BindingType.Regex)
                {
                    supported = true;
                }
            }
            return supported;
        }

        /// <summary>
        ///     This method replaces a parent's name in the list for all its children.
        ///     This is extremely important because the duplicator always uses key to replace data.
        ///     We have foo = { .bar = a }
        ///     In the duplicator, if I have multiple copies,
        ///     foo1 = { .bar = a }, foo2 = { .bar = a }.
        ///     This method will update the copies accordingly, while until the one named a, is found in a collection of replaced
        ///     values.
        /// </summary>
        /// <param name="children">The list of children that I must update their parent names.</param>
        /// <param name="newParentName">The new name of the parent.</param>
        public static void ReplaceParentNameInChildren(
            IEnumerable<PropertyObject> children, string newParentName)
        {
            if (children is null)
            {
                return;
            }
            // The split position is taken from the first child only and reused for every sibling,
            // so all children are assumed to share the same parent prefix length.
            int? index = null;
            foreach (var child in children)
            {
                if (!index.HasValue)
                {
                    // If the first child's name has neither '.' nor '[', IndexOfAny gives -1 and
                    // Substring(-1) throws.
                    index = child.Name.IndexOfAny(new[] { '.', '[' });
                }
                // Example: a child "foo.bar" with new parent "foo1" becomes "foo1.bar"; an array
                // item "foo[2]" becomes "foo1[2]".
                child.Name = newParentName + child.Name.Substring(index.Value);
                // Grandchildren are renamed with the same new parent, so the whole subtree takes
                // the new root name.
                ReplaceParentNameInChildren(child.Children, newParentName);
            }
        }

        /// <summary>
        ///     Calculates the duplicate limits by subtracting the existing values from maximum values.
        /// </summary>
        /// <param name="serviceClientFactory">Service client factory instance.</param>
        /// <param name="store">The store.</param>
        /// <param name="screenUniqueId">The screen unique id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public static async Task<DuplicateLimits> GetDuplicateLimits(IServiceClientFactory serviceClientFactory,
            StoreInfo store, Guid screenUniqueId, CancellationToken cancellationToken)
        {
            if (serviceClientFactory is null)
            {
                throw new ArgumentNullException(nameof(serviceClientFactory));
            }
            var applicationLimits = serviceClientFactory.GetInstance<IApplicationLimits>();
            var localVariableService = serviceClientFactory.GetInstance<ILocalVariableService>(store, screenUniqueId);
            var variableService = serviceClientFactory.GetInstance<IVariableService>(store);
            // User-defined limits win over the defaults when present.
            int maxLocalVariableCount =
                (applicationLimits.UserDefinedLimits ?? applicationLimits.DefaultLimits).LocalVariablesPerScreen;
            // Array local variables are left out of the existing count.
            int existingLocalVariableCount =
                await localVariableService.GetCountAsync<LocalVariable>(
                    v => !v.IsArray, cancellationToken).ConfigureAwait(true);
            int maxVariableCount = VariableHelper.GetVariableMaxLimit(applicationLimits);
            int allVariableCount = await variableService.GetAllVariableCountAsync(cancellationToken: cancellationToken)
                .ConfigureAwait(true);
            // Either value can be zero or negative when the project is already at or over its
            // limit; callers compare against these as remaining headroom.
            var limits = new DuplicateLimits
            {
                LocalVariables = maxLocalVariableCount - existingLocalVariableCount,
                Variables = maxVariableCount - allVariableCount
            };
            return limits;
        }

        /// <summary>
        ///     Gets the matching duplicate based on the copied variable as an input.
        /// </summary>
        /// <param name="originalParent">The original parent.</param>
        /// <param name="parentCopy">The parent copy.</param>
        /// <param name="originalChild">The original child.</param>
        /// <returns></returns>
        public static Variable GetMatchingCopy(Variable originalParent, Variable parentCopy, Variable originalChild)
        {
            // Relies on parentCopy having the same child layout as originalParent, because
            // children are matched by position, not by name.
            if (originalParent is null || parentCopy is null)
            {
                return null;
            }
            // Checks direct children first, then searches depth first through each child pair.
            int index = originalParent.Children.IndexOf(originalChild);
            if (index != -1)
            {
                return parentCopy.Children[index]; // we have a match.
            }
            for (int i = 0; i < originalParent.Children.Count; i++)
            {
                var tmpMatchingCopy = GetMatchingCopy(originalParent.Children[i], parentCopy.Children[i], originalChild);
                if (tmpMatchingCopy is not null)
                {
                    return tmpMatchingCopy;
                }
            }
            return null;
        }

        /// <summary>
        ///     Validates the limits.
        /// </summary>
        /// <param name="uiServiceProvider">The UI service provider.</param>
        /// <param name="duplicateLimits">The duplicate limits.</param>
        /// <param name="localVariables">The local variables.</param>
        /// <param name="variables">The variables.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">duplicateLimits</exception>
        public static bool ValidateLimits(IUIServiceProvider uiServiceProvider, DuplicateLimits duplicateLimits,
            IList<LocalVariable> localVariables, IList<Variable> variables)
        {
            if (duplicateLimits is null)
            {
                throw new ArgumentNullException(nameof(duplicateLimits));
            }
            var visiblePane = uiServiceProvider.Resolve<IApplicationService>();
            var applicationLimits = uiServiceProvider.Resolve<IServiceClientFactory>().GetInstance<IApplicationLimits>();
            string error = string.Empty;
            //  We want to count only primitive type non composite variables,
            //  hence a custom count calculation.
            int countVariableValue = variables.Sum(m => m.EnumerateSelfAndAllChildren().OfType<Variable>().Count(x => x.IsPrimitiveType));
            // A count of zero never raises an error, even when the remaining headroom is negative.
            if (countVariableValue > 0 && countVariableValue > duplicateLimits.Variables)
            {
                string message =
                    LocalizationTextProvider.Default.GetLocalizedText(
                        "Bellero.Project.Localization", "APPLICATION_LIMIT_VARIABLE");
                int variableMaxLimit = VariableHelper.GetVariableMaxLimit(applicationLimits);
                // The variable message and the local variable message are joined into one dialog
                // text, separated by a newline.
                error = string.Format(
                    CultureInfo.InvariantCulture, message,
                    variableMaxLimit) + "\n";
            }
            // An array local variable counts as one entry per element; any other counts as one.
            // Example: an array of 4 plus two scalars gives 6.
            int countLocalVariableEntries =
                localVariables.Sum(m => m.IsArray ? m.Children.Count : 1);
            if (countLocalVariableEntries > 0 && countLocalVariableEntries > duplicateLimits.LocalVariables)
            {
                string message = LocalizationTextProvider.Default.GetLocalizedText(
                    "Bellero.Main.Localization", "MSG_LOCAL_VAR_LIMIT_EXCEEDED_MESSAGE");
                int localVariableMaxLimit =
                    (applicationLimits.UserDefinedLimits ?? applicationLimits.DefaultLimits).LocalVariablesPerScreen;
                error += string.Format(CultureInfo.InvariantCulture, message, localVariableMaxLimit);
            }

            // The dialog is shown only when at least one limit is exceeded; the caller gets false
            // after it is dismissed.
            if (string.IsNullOrEmpty(error))
            {
                return true;
            }

            visiblePane.MessageDialogService.ShowMessageDialog(new MessageDialogInfo
            {
                Message = error,
                DialogButtons = MessageDialogButtonGroup.OK,
                Image = MessageDialogImage.Warning,
                Title = LocalizationTextProvider.Default.GetLocalizedText(
                    "Bellero.Main.Localization", "MSG_LOCAL_VAR_LIMIT_EXCEEDED_TITLE")
            }, new MessageDialogOptions(), null);
            return false;
        }
    }
}
