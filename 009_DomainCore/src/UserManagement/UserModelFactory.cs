/*
 * Converts users and user groups between stored entities and property-object models in both
 * directions. The Update methods copy model values into an existing entity so a row can be changed
 * in place, and the Convert methods build a new entity or model from the other side.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using static Domain.Core.PropertySystem.PropertyHelper;

namespace Domain.Core.UserManagement;

internal static class UserModelFactory
{
    #region Methods

    public static UserEntity ConvertToEntity(User model)
    {
        return UpdateEntity(new UserEntity(), model);
    }

    public static UserEntity UpdateEntity(UserEntity entity, User model)
    {
        entity.UniqueId = model.UniqueId;
        entity.Description = model.Description;
        entity.GroupId = model.GroupId;
        entity.Name = model.Name;
        entity.Password = model.Password;
        entity.HasHashedPassword = model.HasHashedPassword;
        // LastUpdate is stored as UTC Unix time and is turned back into a time by
        // UnixTime.FromUnixUtcTime when read.
        entity.LastUpdate = model.LastUpdate.ToUtcUnixTime();
        entity.Order = model.Order;

        return entity;
    }

    public static User ConvertToModel(UserEntity entity)
    {
        // The name goes in through the factory call, so it is not assigned below.
        var model = PropertyFactory.CreatePropertyObject<User>(ObjectType.User, null, entity.Name);
        model.UniqueId = entity.UniqueId;
        model.GroupId = entity.GroupId;
        model.Description = entity.Description;
        model.Password = entity.Password;
        model.HasHashedPassword = entity.HasHashedPassword;
        model.LastUpdate = UnixTime.FromUnixUtcTime(entity.LastUpdate);
        model.Order = entity.Order;
        // GroupName is filled only when the entity was read through the user view; the table model
        // ignores it.
        model.GroupName = entity.GroupName;

        return model;
    }

    public static UserGroupEntity ConvertToEntity(UserGroup model)
    {

        return UpdateEntity(new UserGroupEntity(), model);
    }

    public static UserGroupEntity UpdateEntity(UserGroupEntity entity, UserGroup model)
    {
        // Only the group's own fields are copied; the entity's Users collection is left as it is.
        entity.Name = model.Name;
        entity.Level = model.Level;
        entity.UniqueId = model.UniqueId;
        // RemoteAccessRight is stored as its enum's integer value and is cast back when read.
        entity.RemoteAccessRight = (int)model.RemoteAccessRight;
        entity.Order = model.Order;
        return entity;
    }

    public static UserGroup ConvertToModel(UserGroupEntity entity)
    {
        var model = PropertyFactory.CreatePropertyObject<UserGroup>(ObjectType.UserGroup);
        model.Name = entity.Name;
        model.Level = entity.Level;
        model.UniqueId = entity.UniqueId;
        model.Order = entity.Order;
        model.RemoteAccessRight = (RemoteAccessRight)entity.RemoteAccessRight;

        // Loaded users are added sorted by Order, each converted by the user ConvertToModel; a
        // null or empty collection leaves the model without users.
        if (entity.Users?.Count > 0)
        {
            model.Children.EnsureCapacity(entity.Users.Count);
            model.Users.AddRange(entity.Users.OrderBy(e => e.Order).Select(ConvertToModel));
        }

        return model;
    }
    #endregion
}
