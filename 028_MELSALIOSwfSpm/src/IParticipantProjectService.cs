/*
 * Declares the operations on participant projects that belong to a system project. They cover
 * checking and proposing names, creating, finding, modifying and deleting projects, and adding and
 * removing their files. Further operations handle working copies, repository updates and locks.
 * Naming, creation and listing start from a ValreDexProjectReference. Most other operations take
 * an IParticipantProjectReference, which CreateWorkingCopy and GetProjectReference also return.
 */
using System.Collections.Generic;

namespace MELSALIO.Swf.Spm
{
    public interface IParticipantProjectService
    {
        #region Project properties

        /// <summary>
        /// Returns whether the name is acceptable within the given system project; the out
        /// parameter receives an error message for the caller.
        /// </summary>
        bool IsNameValid(ValreDexProjectReference systemProjectReference, string name, out string errorMessage);

        /// <summary>
        /// workingCopyBasePath is optional and defaults to null, so callers may omit it.
        /// </summary>
        string GetUniqueName(ValreDexProjectReference systemProjectReference, string proposedName, string workingCopyBasePath = null);

        #endregion

        #region Project management

        /// <summary>
        /// Properties are taken as an interface, so either a ParticipantProjectProperties instance
        /// or an existing IParticipantProject, which extends it, can supply the values.
        /// </summary>
        IParticipantProject CreateProject(ValreDexProjectReference systemProjectReference, IParticipantProjectProperties participantProjectProperties, string workingCopyBasePath = null);

        IEnumerable<IParticipantProjectReference> FindProjectReferences(ValreDexProjectReference systemProjectReference);

        IEnumerable<IParticipantProject> FindProjects(ValreDexProjectReference systemProjectReference);

        IParticipantProject FindProject(IParticipantProjectReference participantProjectReference);

        /// <summary>
        /// Unlike FindProjects and GetProjects, this returns IParticipantProjectState values, each
        /// pairing a project with separate sync states for its project data and system data.
        /// </summary>
        IEnumerable<IParticipantProjectState> RetrieveProjects(ValreDexProjectReference systemProjectReference, string workingCopyBasePath);

        IEnumerable<IParticipantProject> GetProjects(ValreDexProjectReference systemProjectReference);

        IParticipantProject GetProject(IParticipantProjectReference participantProjectReference);

        /// <summary>
        /// Starts from an external reference rather than an IParticipantProjectReference and yields
        /// only properties, with no reference attached.
        /// </summary>
        IParticipantProjectProperties GetProjectProperties(IExternalParticipantProjectReference externalParticipantProject);

        /// <summary>
        /// Resolves a project reference from a path string.
        /// </summary>
        IParticipantProjectReference GetProjectReference(string path);

        /// <summary>
        /// As with CreateProject, any IParticipantProjectProperties implementation, including a
        /// project itself, can supply the new values.
        /// </summary>
        bool ModifyProject(IParticipantProjectReference participantProjectReference, IParticipantProjectProperties participantProjectProperties);

        bool DeleteProject(IParticipantProjectReference participantProjectReference);

        /// <summary>
        /// The second reference is optional and defaults to null.
        /// </summary>
        string GetProjectFilesRootFolderPath(IParticipantProjectReference participantProjectReference, IParticipantProjectReference sourceParticipantProjectReference = null);

        IParticipantProjectFile AddProjectFile(IParticipantProjectReference participantProjectReference, IParticipantProjectFileProperties participantProjectFileProperties);

        /// <summary>
        /// Batch form of AddProjectFile that returns the resulting file objects as a sequence.
        /// </summary>
        IEnumerable<IParticipantProjectFile> AddProjectFiles(IParticipantProjectReference participantProjectReference, IEnumerable<IParticipantProjectFileProperties> participantProjectFileProperties);

        IEnumerable<IParticipantProjectFile> GetProjectFiles(IParticipantProjectReference participantProjectReference);

        bool RemoveProjectFile(IParticipantProjectFile participantProjectFile);

        /// <summary>
        /// Batch form of RemoveProjectFile that reports a single bool for the whole set.
        /// </summary>
        bool RemoveProjectFiles(IEnumerable<IParticipantProjectFile> participantProjectFiles);

        #endregion

        #region Participant project management

        /// <summary>
        /// Returns a reference that the working copy, update and lock methods below accept; the
        /// base path is optional.
        /// </summary>
        IParticipantProjectReference CreateWorkingCopy(IParticipantProjectReference participantProjectReference, string workingCopyBasePath = null);

        bool DeleteWorkingCopy(IParticipantProjectReference participantProjectReference);

        bool UpdateInWorkingCopy(IParticipantProjectReference participantProjectReference);

        bool UpdateInRepository(IParticipantProjectReference participantProjectReference);

        bool IsModifiedInWorkingCopy(IParticipantProjectReference participantProjectReference);

        bool IsModifiedInRepository(IParticipantProjectReference participantProjectReference);

        bool IsDeletedInRepository(IParticipantProjectReference participantProjectReference);

        bool UpdateSharedDataInWorkingCopy(IParticipantProjectReference participantProjectReference);

        bool IsSharedDataModifiedInRepository(IParticipantProjectReference participantProjectReference);

        bool LockProject(IParticipantProjectReference participantProjectReference);

        bool UnlockProject(IParticipantProjectReference participantProjectReference);

        /// <summary>
        /// Offered separately from UnlockProject; GetLockInfo returns an ILockInfo describing the
        /// project's lock.
        /// </summary>
        bool ForceUnlockProject(IParticipantProjectReference participantProjectReference);

        ILockInfo GetLockInfo(IParticipantProjectReference participantProjectReference);

        #endregion
    }
}
