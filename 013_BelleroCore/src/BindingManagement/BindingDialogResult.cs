/*
 * Carries the outcome of the binding dialog. The parameterless constructor marks it as cancelled,
 * and the other two mark it as accepted with either a single binding value or a list of values. No
 * constructor sets both BindingValue and BindingValues, so callers must check which one is
 * non-null. The screen selection properties are assigned after construction.
 */
namespace Bellero.Core.BindingManagement
{
    using Bellero.Core.ApplicationServices;

    using Domain.Core.PropertySystem;

    using System;
    using System.Collections.Generic;

    public class BindingDialogResult : DialogContext, IMultipleScreenBindingSelector
    {
        public BindingDialogResult()
        {
            // False means the dialog was cancelled. Both value-carrying constructors null-check
            // their argument before setting this to true.
            DialogResult = false;
        }

        public BindingDialogResult(BindingValue bindingValue)
        {
            BindingValue = bindingValue ?? throw new ArgumentNullException(nameof(bindingValue));
            DialogResult = true;
        }

        public BindingDialogResult(IList<BindingValue> bindingValues)
        {
            BindingValues = bindingValues ?? throw new ArgumentNullException(nameof(bindingValues));
            DialogResult = true;
        }

        public IList<BindingValue> BindingValues { get; }

        public BindingValue BindingValue { get; }

        public Guid? ScreenUniqueId { get; set; }

        public int ScreenOrContentId { get; set; }

        public string SelectedScreenOption { get; set; }

    }
}
