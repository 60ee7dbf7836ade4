/*
 * Maps the three generated entity classes to the users, user_group and db_information tables of
 * the security database. Users reference their group through GroupId with cascading delete. When
 * the database is created, a single Version row is inserted into db_information.
 */
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration;

internal class UserManagementCodeGenDbContext : DbContextBase
{
    public UserManagementCodeGenDbContext(string dbFullPath) : base(dbFullPath)
    {
    }

    protected override bool Optimize => false;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<UserGenEntity>(entity =>
        {
            entity.ToTable("users");
            entity.HasOne<UserGroupGenEntity>()
                .WithMany(group => group.Users)
                .HasForeignKey(u => u.GroupId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<UserGroupGenEntity>(entity =>
        {
            entity.ToTable("user_group");
            entity.Property(ug => ug.RemoteAccessRight)
                .HasDefaultValue(0);
            entity.HasMany(a => a.Users)
                .WithOne();
        });

        modelBuilder.Entity<UserDbInformationGenEntity>(entity =>
        {
            entity.ToTable("db_information");
            // db_information has no key, so its only row is written by the raw SQL in OnDbCreated
            // rather than through entity tracking.
            entity.HasNoKey();
        });

        base.OnModelCreating(modelBuilder);
    }

    protected override void OnDbCreated()
    {
        Database.ExecuteSqlRaw("INSERT INTO db_information Values('Version', '1.0.3');");
    }
}
