/*
 * Holds a list of object ids and produces the matching objects of type T only when enumerated, by
 * asking the service for them in one call. Nothing is fetched when the instance is built.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.CutCopyPaste
{
    public class CommonBackupData<T> : PropertyObjectBackupData where T : PropertyObject
    {
        private readonly IServiceBase _service;
        /// <summary>
        /// Null when the two-argument constructor is used. The fetch then falls back to
        /// GetOptions.Backup().
        /// </summary>
        private readonly GetOptions _getOptions;

        public CommonBackupData(IServiceBase service, IList<Guid> ids)
        {
            _service = service;
            Ids = ids;
            // ObjectType is set to ScreenDesign whatever T is. Callers can reassign it through the
            // setter.
            ObjectType = ObjectType.ScreenDesign;
        }

        public CommonBackupData(IServiceBase service, IList<Guid> ids, GetOptions getOptions)
        {
            _service = service;
            _getOptions = getOptions;
            Ids = ids;
            ObjectType = ObjectType.ScreenDesign;
        }

        public sealed override ObjectType ObjectType { get; set; }
        public override Dictionary<String, String> Metadata { get; set; }

        public override IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(CancellationToken cancellationToken = default)
        {
            // Each enumeration asks the service again for the current Ids, so objects are fetched
            // per enumeration rather than cached.
            return _service.GetByIdsAsync<T>(Ids, _getOptions ?? GetOptions.Backup(), cancellationToken);
        }
    }
}
