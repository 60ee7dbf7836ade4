/*
 * Declares the operations on system projects. These cover getting a repository from connection
 * information, checking and creating system locations, and validating and proposing names. They
 * also cover creating, listing, modifying and deleting projects. Repository-wide calls take the
 * IRepository that GetRepository returns, while per-project calls take a ValreDexProjectReference.
 */
using System.Collections.Generic;

namespace MELSALIO.Swf.Spm
{
    public interface ValreDexProjectService
    {
        #region System location management

        IRepository GetRepository(string connectionInfo);

        /// <summary>
        /// The out parameter receives an error message; checking existence and creating the
        /// location are separate calls.
        /// </summary>
        bool IsSystemLocationValid(string systemLocation, out string errorMessage);

        bool SystemLocationExists(string systemLocation);

        bool CreateSystemLocation(string systemLocation);

        #endregion

        #region Project properties

        bool IsNameValid(IRepository repository, string name, out string errorMessage);

        string GetUniqueName(IRepository repository, string proposedName);

        #endregion

        #region Project management

        ValreDexProject CreateProject(IRepository repository, ValreDexProjectProperties systemProjectProperties);

        IEnumerable<ValreDexProjectReference> FindProjectReferences(IRepository repository);

        IEnumerable<ValreDexProject> FindProjects(IRepository repository);

        ValreDexProject FindProject(ValreDexProjectReference systemProjectReference);

        IEnumerable<ValreDexProjectReference> GetProjectReferences(IRepository repository, string workingCopyBasePath);

        IEnumerable<ValreDexProject> GetProjects(IRepository repository, string workingCopyBase);

        /// <summary>
        /// Returns states that pair each system project with a single sync state, whereas
        /// participant project states carry two.
        /// </summary>
        IEnumerable<ValreDexProjectState> RetrieveProjects(IRepository repository, string workingCopyBasePath);

        bool ModifyProject(ValreDexProjectReference systemProjectReference, ValreDexProjectProperties systemProjectProperties);

        bool DeleteProject(ValreDexProjectReference systemProjectReference);

        #endregion
    }
}
