/*
 * Empty subclass that gives duplicate dialogs their own DialogOptions type.
 */
using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Duplicate
{
    public class DuplicateDialogOptions : DialogOptions
    {
    }
}
