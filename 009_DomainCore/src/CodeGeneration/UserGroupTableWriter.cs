/*
 * Fills the user_group and users tables of the security database from the user management service.
 * GenerateOverrideAsync numbers groups 1, 2, 3… in enumeration order and gives users ids that run
 * on across all groups. InsertBulkOverride then inserts each group together with its Users, using
 * the context from GetDbContext, which maps both tables.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.UserManagement;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using UserGroup = Domain.Core.UserManagement.UserGroup;

namespace Domain.Core.CodeGeneration;

internal class UserGroupTableWriter : StaticTableWriterBase<UserGroupGenEntity>
{
    public UserGroupTableWriter(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext,
        string dbFullPath)
        : base(serviceFactory, codeGenerationContext, dbFullPath)
    {
    }

    protected override async Task<IList<UserGroupGenEntity>> GenerateOverrideAsync(CancellationToken cancellationToken)
    {
        var userManagement = ServiceFactory.GetService<IUserManagementService>()!;
        var userGroupEntities = new List<UserGroupGenEntity>();
        // User ids continue across groups: if the first group has 3 users they get ids 1–3, and
        // the next group's users start at 4.
        var userId = 1;
        await userManagement.GetByFilterAsync<UserGroup>(options: new() { IncludeChildren = true },
            cancellationToken: cancellationToken).ForEachAsync(group =>
        {
            var userGroupGenEntity = CreateUserGroupGenEntity(group, userGroupEntities.Count + 1, userId);
            userGroupEntities.Add(userGroupGenEntity);
            userId += userGroupGenEntity.Users.Count;
        }, false, cancellationToken).ConfigureAwait(false);

        // With no groups to write, a placeholder group 0 is added only when the user_group table
        // in the existing database already holds rows; otherwise an empty list is returned.
        if (userGroupEntities.Count == 0)
        {
            var context = GetDbContext();
            await using (context.ConfigureAwait(continueOnCapturedContext: false))
            {
                if (await context.Set<UserGroupGenEntity>().IsNotEmptyAsync(cancellationToken).ConfigureAwait(false))
                {
                    // 부모그룹 등급이 자식그룹의 하향식 등급이기때문에, 기존 DB는 자식그룹이 우선함.
                    // 가장 낮은 숫자로 변경함으로써, 부모그룹 등급으로 생성되는 것을 방지
                    userGroupEntities.Add(new()
                    {
                        GroupId = 0,
                        Name = "UnassignedGroup",
                        RemoteAccessRight = (int)RemoteAccessRight.ReadWrite,
                        Level = 0
                    });
                }
            }
        }

        return userGroupEntities;
    }

    protected override DbContextBase GetDbContext() =>
        new UserManagementCodeGenDbContext(DbFullName) { StoreInfo = CodeGenerationContext.StoreInfo };

    /// <summary>
    /// Including Users makes the bulk insert write each group's users as well, which is why users
    /// are attached to the group entities instead of being written separately.
    /// </summary>
    protected override InsertOperation<UserGroupGenEntity> InsertBulkOverride(DbContextBase dbContext,
        IList<UserGroupGenEntity> entities) =>
        dbContext.InsertBulk(entities).Include(uGroup => uGroup.Users);

    private static UserGroupGenEntity CreateUserGroupGenEntity(UserGroup userGroup, int groupId,
        int userIdToStart) => new()
    {
        GroupId = groupId,
        Name = userGroup.Name,
        Level = userGroup.Level,
        RemoteAccessRight = (int)userGroup.RemoteAccessRight,
        Users = userGroup.Users.Select((u, i) => CreateUserGenEntity(u, groupId, userIdToStart + i))
            .ToList<UserGenEntity>(userGroup.Users.Count)
    };

    private static UserGenEntity CreateUserGenEntity(User user, int groupId,
        int userId)
    {
        var password = user.Password;
        // Passwords that are already hashed are stored as they are; plain ones are hashed to a hex
        // string first, so the users table receives the hashed form.
        if (user.HasHashedPassword == false)
        {
            password = password.GenerateHashHexString();
        }

        return new()
        {
            UserId = userId,
            GroupId = groupId,
            Name = user.Name,
            Password = password,
            LastUpdate = user.LastUpdate.ToUtcUnixTime()
        };
    }
}
