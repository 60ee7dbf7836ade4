using System;
using Bellero.Core.ViewManagement;
using Domain.Core.BindingSystem;

namespace Bellero.Core.BindingManagement
{
    /// <summary>
    /// Manages the various binding selector dialog and its corresponding viewmodel
    /// </summary>
    public interface IBindingSelectorDialogManager
    {
        /// <summary>
        /// Gets a value indicating whether a binding selector is already open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if binding selector is open; otherwise, <c>false</c>.
        /// </value>
        bool IsDialogOpen { get; }

        /// <summary>
        /// Registers the specified binding type with its corresponding binding selector view viewmodel.
        /// </summary>
        /// <param name="bindingType">Type of the binding.</param>
        /// <param name="viewCompositionKey">The view composition key.</param>
        void RegisterBindingSelector(BindingType bindingType, ViewCompositionKey viewCompositionKey);

        /// <summary>
        /// Shows the binding dialog.
        /// </summary>
        /// <param name="options"></param>
        /// <returns>The binding dialog viewmodel used to show the associated view in the dialog window.</returns>
        BindingDialogResult ShowDialog(BindingSelectorDialogOptions options);

        /// <summary>
        /// Gets the associated viewcompositionkey based on the binding type.
        /// </summary>
        /// <param name="bindingType">Type of the binding.</param>
        /// <returns></returns>
        ViewCompositionKey GetAssociatedViewCompositionKey(BindingType bindingType);
    }
}
