/*
 * Supplies the single `UserSettings` object, read from `IUserManagementService`, to the
 * `SingleObjectSourceInfoProvider` base, which turns it into a property collection. The conversion
 * extends the base collection with an "@IgnoreNameValidation" flag set to true.
 */
#nullable enable
using System.Threading.Tasks;
using Bellero.Shared;
using static Bellero.Shared.Exceptions;
using Domain.Core.Common;
using Domain.Core.Internals;

namespace Domain.Core.UserManagement
{
    internal partial class UserSettingSourceInfoProvider : SingleObjectSourceInfoProvider<UserSettings>
    {
        private readonly IUserManagementService _service;

        public UserSettingSourceInfoProvider(IUserManagementService service)
        {
            // A null service throws at construction rather than on the first fetch.
            _service = service ?? throw ArgumentNull(nameof(service));
        }
        protected override Task<UserSettings?> GetObjectAsync()
        {
            return _service.GetUserSettingAsync();
        }

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(UserSettings model)
        {
            var collection = base.ConvertToPropertyInfoCollection(model);
            collection.SetValue("@IgnoreNameValidation", true);
            return collection;
        }
    }
}
