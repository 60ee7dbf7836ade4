using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Provides method to get <see cref="ILegacyDbMigrator"/>
/// </summary>
internal interface ILegacyDbMigratorFactory
{
    /// <summary>
    /// Gets the database migrator.
    /// </summary>
    /// <param name="type">The object type.</param>
    ILegacyDbMigrator GetDbMigrator(ObjectType type);
}

/// <summary>
/// An implementation for <see cref="ILegacyDbMigratorFactory"/> which returns a proper <see cref="ILegacyDbMigrator"/>
/// </summary>
internal class LegacyDbMigratorFactory : ILegacyDbMigratorFactory
{
    private readonly string _projectCachePath;

    /// <summary>
    /// Initializes a new instance of the <see cref="LegacyDbMigratorFactory"/> class.
    /// </summary>
    /// <param name="projectCachePath">The project cache path.</param>
    public LegacyDbMigratorFactory(string projectCachePath)
    {
        _projectCachePath = projectCachePath;
    }

    /// <inheritdoc />
    public ILegacyDbMigrator GetDbMigrator(ObjectType type)
    {
        // Tag, Constant, Variable and VariableFolder share the same legacy file. An unsupported type
        // throws NotSupportedException.
        var connectionString = GetLegacyDbFileName(type);
        if (!File.Exists(connectionString))
        {
            // A missing legacy file yields a no-op migrator, so callers do not need to check
            // whether the file exists.
            return new EmptyDbMigrator();
        }

        var legacyDbContext = new LegacyDbContext(connectionString);
        return new LegacyDbMigrator(legacyDbContext);
    }

    private string GetLegacyDbFileName(ObjectType type)
    {
        return type switch
        {
            ObjectType.Alarm => Path.Combine(_projectCachePath, "Alarm.db"),
            ObjectType.Tag or ObjectType.Variable or ObjectType.VariableFolder => Path.Combine(_projectCachePath, "Variables.db"),
            ObjectType.Constant => Path.Combine(_projectCachePath, "Variables.db"),
            ObjectType.Driver => Path.Combine(_projectCachePath, "DriverConfig.db"),
            ObjectType.Recipe => Path.Combine(_projectCachePath, "Recipe.db"),
            ObjectType.Language => Path.Combine(_projectCachePath, "Language.db"),
            ObjectType.Security => Path.Combine(_projectCachePath, "Security.db"),
            ObjectType.Converter => Path.Combine(_projectCachePath, "Converters.db"),
            _ => throw new NotSupportedException()
        };
    }
}
