/*
 * Declares a store of shared entries scoped by data format and participant project. Project
 * entries are read, filtered, removed or written under a tool's internal id. Entries of another
 * system are read through SystemDataInformation, and PutByImport brings one of them into a
 * project.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.Swf.GenericDataSharing
{
    public interface IDataSharingService
    {
        IEnumerable<IProjectData<T>> Get<T>(ProjectDataInformation info);

        IEnumerable<IProjectData<T>> Get<T>(ProjectDataInformation info, Func<IProjectData<T>, bool> filter);


        IProjectData<T> Get<T>(ProjectDataInformation info, String toolInternalID);


        void Remove<T>(ProjectDataInformation info, Func<IProjectData<T>, bool> filter);


        void Put<T>(ProjectDataInformation info, String toolInternalID, T dataToShare);

        void PutByImport<T>(
            ProjectDataInformation exportInformation,
            String toolInternalId,
            SystemDataInformation importInformation,
            Id importEntityId);

        IEnumerable<ValreDexData<T>> Get<T>(SystemDataInformation info);

        IEnumerable<ValreDexData<T>> Get<T>(SystemDataInformation info, Func<ValreDexData<T>, bool> filter);

        /// <summary>
        /// The filter defaults to null, so callers may leave it out.
        /// </summary>
        IEnumerable<ValreDexData<T>> GetExternalSystemEntriesForProject<T>(ProjectDataInformation info, Func<ValreDexData<T>, bool> filter = null);
    }
}
