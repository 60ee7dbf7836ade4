/*
 * Settable holder for dialog parameter values; the interface exposes them read-only, except the
 * repository path.
 */
namespace MELSALIO.Swf.UI;

public class DialogParameters: IDialogParameters
{

    public string BaseWorkingCopyPath { get; set; }
    public IParticipantProjectReference CurrentParticipantProjectReference { get; set; }
    public bool CanAddParticipantProject { get; set; }
    public bool LegacyDialog { get; set; }
    public string RepositoryPath { get; set; }
    /// <summary>
    /// BaseWorkingCopyPath stays null here, while RepositoryPath starts empty rather than null.
    /// </summary>
    public DialogParameters()
    {
        this.CurrentParticipantProjectReference = null;
        this.RepositoryPath = string.Empty;
    }
    
}
