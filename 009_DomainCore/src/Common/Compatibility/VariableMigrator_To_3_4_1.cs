/*
 * Copies the Dimension of each variable type onto every array variable whose DataType equals that
 * type's full name, using one SQL UPDATE against the variable database.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Migrates the Variables tables by updating the dimension property
/// </summary>
internal class VariableMigrator_To_3_4_1 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;

    public VariableMigrator_To_3_4_1(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency;
    }

    /// <inheritdoc/>
    public ObjectType ObjectType => ObjectType.Variable;

    /// <inheritdoc/>
    public Task PerformMigrationAsync()
    {
        // The full name is the type name prefixed by its folder and a dot, or the bare name when
        // the folder is empty; variables without IsArray equal to 1 keep their Dimension.
        using (var legacyDbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType))
        {
            //Update the dimension property for all variables
            legacyDbMigrator.ExecuteNonQuery(@"UPDATE Variables SET Dimension =  VT.Dimension FROM VariableTypeFullNameView as VT
WHERE Variables.IsArray == 1 AND Variables.DataType = (CASE WHEN coalesce(VT.FolderName,'') = '' THEN VT.Name ELSE (VT.FolderName || '.' || VT.Name) END)", null);
            return Task.CompletedTask;
        }
    }
}
