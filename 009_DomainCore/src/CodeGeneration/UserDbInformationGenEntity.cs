/*
 * Keyless key/value row of the db_information table, mapped to its KEY and value columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration;

internal class UserDbInformationGenEntity
{
    [Column("KEY")]
    public string? Key
    {
        get;
        set;
    }

    [Column("value")]
    public string? Value
    {
        get;
        set;
    }
}
