using System;
using Domain.Core.Common;

namespace Bellero.Start
{
    /// <summary>
    /// The store of the open project, as the domain services name it; null while no project is open.
    /// </summary>
    public static class ProjectStore
    {
        public static StoreInfo Current
        {
            get
            {
                var projectId = DomainServiceProvider.Instance.GetService<IAppEnvService>().CurrentProjectId;
                return projectId is Guid id ? new StoreInfo { StoreType = StoreType.Project, StoreId = id } : null;
            }
        }
    }
}
