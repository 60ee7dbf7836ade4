using Domain.Core.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Core.UserManagement;

/// <summary>
/// Reads users through UserView so each user carries its group name and readable update time.
/// </summary>
internal class UserViewDbContext : UserManagementDbContext
{
    #region Constructors

    public UserViewDbContext(string dbFullPath) : base(dbFullPath)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// This context maps users to a view, so a database it created would lack the users table the
    /// view reads; a database read first through it (a new project's) is created through the table
    /// context, with its tables and view.
    /// </summary>
    protected override void InitializeDb()
    {
        using var tableContext = new UserManagementDbContext(DbFullPath);
        tableContext.Database.EnsureCreated();
    }

    /// <summary>
    /// Mirrors the base user mapping but keeps GroupName and LastUpdateTime, which the view
    /// supplies, and maps users onto UserView.
    /// </summary>
    protected override void OnUserModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<UserEntity>(entity =>
        {
            entity.HasIndex(e => e.Name).IsUnique();
            entity.HasIndex(e => e.Order).IsUnique();

            entity.HasOne<UserGroupEntity>()
                .WithMany(group => group.Users)
                .HasForeignKey(u => u.GroupId)
                .OnDelete(DeleteBehavior.Cascade);

            // Users are read from UserView here, so writes through this context do not target the
            // users table.
            entity.ToView("UserView", "UserView");
        });

        modelBuilder.Entity<IndexIdPair>()
                    .HasNoKey()
                    .ToView("UserView", "IndexIdPairs");
    }
    #endregion
}
