/*
 * Shows a message dialog built from a MessageDialogInfo and returns the chosen button; one
 * overload also takes options, and both accept a null owner.
 */
using System.Windows;

namespace Bellero.Core.ApplicationServices
{
    public interface IMessageDialogService
    {
        MessageDialogResult ShowMessageDialog(MessageDialogInfo messageDialogInfo,
            Window owner = null);

        MessageDialogResult ShowMessageDialog(MessageDialogInfo messageDialogInfo, MessageDialogOptions dialogOptions,
            Window owner = null);
    }
}
