/*
 * Builds the Entity Framework model for the users and user-group tables of one database file, and
 * adds a UserView once that file is created. OnModelCreating configures groups, then calls the
 * virtual OnUserModelCreating so a derived context can map users differently, then hands over to
 * the base context.
 */
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Core.UserManagement;

internal class UserManagementDbContext : DbContextBase
{
    #region Constructors

    public UserManagementDbContext(string dbFullPath) : base(dbFullPath)
    {
    }
    #endregion

    #region Properties

    [CoverageExclude]
    public DbSet<UserGroupEntity> UserGroups { get; set; }
    [CoverageExclude]
    public DbSet<UserEntity> Users { get; set; }
    #endregion

    #region Methods

    protected sealed override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<UserGroupEntity>(entity =>
        {
            entity.HasMany(e => e.Users)
                .WithOne();

            // Name and Order must each be unique across groups, so inserting a duplicate fails at
            // the database.
            entity.HasIndex(e => e.Name).IsUnique();
            entity.HasIndex(e => e.Order).IsUnique();
        });

        OnUserModelCreating(modelBuilder);

        base.OnModelCreating(modelBuilder);
    }

    protected virtual void OnUserModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<UserEntity>(entity =>
        {
            entity.HasIndex(e => e.Name).IsUnique();
            entity.HasIndex(e => e.Order).IsUnique();

            // GroupName and LastUpdateTime have no columns in the users table; only the view
            // supplies them.
            entity.Ignore(u => u.GroupName);
            entity.Ignore(u => u.LastUpdateTime);
            // Configures the same relationship from the user side and names GroupId as the foreign
            // key; deleting a group deletes all its users.
            entity.HasOne<UserGroupEntity>()
                .WithMany(group => group.Users)
                .HasForeignKey(u => u.GroupId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<IndexIdPair>()
                    .HasNoKey()
                    .ToView("users", "IndexIdPairs");
    }

    protected override void OnDbCreated()
    {
        CreateView();
        base.OnDbCreated();
    }

    private void CreateView()
    {
        // DROP VIEW IF EXISTS lets this run again on an existing file; the inner join leaves out
        // any user whose group_id matches no group.
        Database.ExecuteSqlRaw(
            "DROP VIEW IF EXISTS UserView;\nCREATE VIEW UserView as Select user.UniqueId, user.Description, user.group_id,\n" +
            "g.name as GroupName, user.name, user.has_hashedpassword,user.last_update, \n" +
            "FromUnixTime(user.last_update) as LastUpdateTime, user.password, user.[order] from users user " +
            "join user_group g on g.UniqueId = user.group_id");
    }
    #endregion
}
