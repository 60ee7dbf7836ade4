/*
 * Pairs a system project, fixed at construction, with a settable sync state.
 */
namespace MELSALIO.Swf.Spm
{
    public class SystemProjectState : ValreDexProjectState
    {
        /// <summary>
        /// SyncState stays at its default until set through the property or the second constructor.
        /// </summary>
        public SystemProjectState(ValreDexProject systemProject)
        {
            SystemProject = systemProject;
        }

        public SystemProjectState(ValreDexProject systemProject, SyncState syncState)
        {
            SystemProject = systemProject;
            SyncState = syncState;
        }

        #region ValreDexProjectState

        public ValreDexProject SystemProject { get; }

        public SyncState SyncState { get; set; }

        #endregion
    }
}
