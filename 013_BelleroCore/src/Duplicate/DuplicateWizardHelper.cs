/*
 * Unpacks multi-value binding inputs for the duplicate wizard into an index with its page list, or
 * a page control with its wizard. Each method returns null when the array has the wrong length or
 * element types.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using JaldeMex.BrandIdentity.Controls;

namespace Bellero.Core.Duplicate
{
    public static class DuplicateWizardHelper
    {
        public static IDuplicatePageViewModel GetDuplicatePageViewModel(object[] values)
        {
            // Reuses the index and page-list check; a null tuple, a page that is not a
            // ContentControl, or a DataContext of another type all yield null.
            var controlIndex = GetIndexAndPagesList(values);
            return (controlIndex?.Item2[controlIndex.Item1] as ContentControl)?.DataContext as IDuplicatePageViewModel;
        }

        public static Tuple<int, IList> GetIndexAndPagesList(object[] values)
        {
            if (values is not {Length: 2})
            {
                return null;
            }

            int index;
            IList pages;

            if (values[0] is int tmpIndx
                && values[1] is IList list)
            {
                index = tmpIndx;
                pages = list;
            }
            else
            {
                return null;
            }

            // A negative index, such as -1, gives null instead of a tuple.
            return index >= 0
                ? new Tuple<int, IList>(index, pages)
                : null;
        }

        public static Tuple<ContentControl, Wizard> GetWizardAndCurrentPage(object[] values)
        {
            if (values is not {Length: 3})
            {
                return null;
            }

            // The third element is never inspected; only the array length of 3 is required.
            if (values[0] is not ContentControl control || 
                values[1] is not Wizard wizard)
            {
                return null;
            }

            return new Tuple<ContentControl, Wizard>(control, wizard);
        }
    }
}
