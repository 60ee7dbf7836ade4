/*
 * Contracts for showing titled message dialogs; only question dialogs return a
 * ResultMessageDialog, and IMessageDialogService2 adds a yes/no/cancel question on top of the base
 * methods.
 */
namespace MELSALIO.Swf
{
    public interface IMessageDialogService
    {
        ResultMessageDialog QuestionDialog(string title, string message);

        void WarningDialog(string title, string message);

        void InformationDialog(string title, string message);

        void ErrorDialog(string title, string message);
    }

    public interface IMessageDialogService2 : IMessageDialogService
    {
        ResultMessageDialog QuestionDialogYesNoCancel(string title, string message);
    }
}
