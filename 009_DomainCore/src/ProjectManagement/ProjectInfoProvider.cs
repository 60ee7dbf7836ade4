/*
 * Supplies project settings as the single source object, read from the project service and wrapped
 * in a completed task. Conversion reuses the base property collection and then adds a true boolean
 * "@IgnoreNameValidation" entry before returning it.
 */
using Bellero.Shared;
using Domain.Core.Common;
using System.Threading.Tasks;

namespace Domain.Core.ProjectManagement
{
    internal class ProjectInfoProvider : SingleObjectSourceInfoProvider<ProjectSettings>
    {
        private readonly IProjectService _service;
        public ProjectInfoProvider(IProjectService service)
        {
            this._service = service ?? throw Exceptions.ArgumentNull(nameof(service));
        }
        protected override Task<ProjectSettings> GetObjectAsync()
        {
            // The service call runs synchronously on the caller's thread, and Task.FromResult only
            // wraps its finished result.
            return Task.FromResult(_service.GetProjectSettings());
        }

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(ProjectSettings model)
        {
            var propertyInfoCollection = base.ConvertToPropertyInfoCollection(model);
            propertyInfoCollection.SetValue("@IgnoreNameValidation", true, PrimitiveType.Bool);
            return propertyInfoCollection;
        }
    }
}
