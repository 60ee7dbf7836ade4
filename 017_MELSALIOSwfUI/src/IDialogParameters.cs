/*
 * Read-only view of dialog settings; only RepositoryPath can also be set through it.
 */
namespace MELSALIO.Swf.UI
{
    public interface IDialogParameters
    {
        string BaseWorkingCopyPath { get; }
        IParticipantProjectReference CurrentParticipantProjectReference { get; }
        bool CanAddParticipantProject { get; }
        bool LegacyDialog { get; }
        string RepositoryPath { get; set; }
        
    } 

}
