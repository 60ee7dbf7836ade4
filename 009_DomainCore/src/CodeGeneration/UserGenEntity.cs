/*
 * One row of the users table. The id is assigned by the writer, not the database; GroupId links to
 * user_group, Password holds a hashed hex string and LastUpdate a UTC Unix time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration;

internal class UserGenEntity
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("user_id")]
    public long UserId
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

    [Required]
    [Column("group_id")]
    public long GroupId
    {
        get;
        set;
    }

    [Column("password")]
    public string? Password
    {
        get;
        set;
    }

    [Column("last_update")]
    public uint LastUpdate
    {
        get;
        set;
    }
}
