/*
 * One row of the user_group table. GroupId is assigned by the writer, not the database, and Users
 * holds the group's rows for the users table, which the bulk insert writes along with the group.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration;

internal class UserGroupGenEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("group_id")]
    public long GroupId
    {
        get;
        set;
    }

    [Required]
    [Column("name")]
    public string Name
    {
        get;
        set;
    }

    [Column("security_level")]
    public int Level
    {
        get;
        set;
    }

    [Column("access_right")]
    public int RemoteAccessRight
    {
        get;
        set;
    }

    public virtual IList<UserGenEntity> Users
    {
        get;
        set;
    } = new List<UserGenEntity>();
}
