using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Represents a plugin extension for use custom functions with sqlite ef core
    /// </summary>
    public class SqliteDbContextOptionsExtension : IDbContextOptionsExtension
    { 
        private sealed class ExtensionInfo : DbContextOptionsExtensionInfo
        {
            /// <summary>
            /// This extension only adds services and never acts as a database provider on its own.
            /// </summary>
            public override bool IsDatabaseProvider => false;

            public override string LogFragment => string.Empty;

            /// <inheritdoc />
            public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            {
            }

            /// <summary>
            /// A constant hash means every options instance with this extension can share one
            /// internal service provider.
            /// </summary>
            public override long GetServiceProviderHashCode() => 0;

            /// <inheritdoc />
            public ExtensionInfo(IDbContextOptionsExtension instance) : base(instance)
            {
            }
        }

        /// <inheritdoc />
        public void Validate(IDbContextOptions options)
        {
        }

        /// <inheritdoc />
        public DbContextOptionsExtensionInfo Info => _info ?? (_info = new ExtensionInfo(this));

        /// <summary>
        /// Replacing the translator provider with the plugin is what makes the custom functions
        /// translatable in queries.
        /// </summary>
        void IDbContextOptionsExtension.ApplyServices(IServiceCollection services) => services.AddSingleton<IMethodCallTranslatorProvider, CustomFunctionsTranslatorPlugin>();

        /// <summary>
        /// The lazily created information about this extension.
        /// </summary>
        private DbContextOptionsExtensionInfo _info;
    }

    /// <summary>
    /// Represents a set of extensions which are applicable to <see cref="DbContextOptionsBuilder" /> to trigger a plugin for evaluating custom funtions.
    /// </summary>
    public static class SqliteDbContextOptionsBuilderExtensions
    {
        /// <summary>
        /// Enables a plugin for allowing custom functions with ef core.
        /// </summary>
        /// <param name="optionsBuilder">Represents a helper class for configuring the database context.</param>
        public static DbContextOptionsBuilder UseCustomFunctions(this DbContextOptionsBuilder optionsBuilder)
        {
            // Reusing an existing extension keeps repeated calls from registering the plugin
            // twice.
            SqliteDbContextOptionsExtension extension = GetOrCreateExtension(optionsBuilder);

            // Register the new plugin into the options builder.
            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(extension);

            return optionsBuilder;
        }

        private static SqliteDbContextOptionsExtension GetOrCreateExtension(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.Options.FindExtension<SqliteDbContextOptionsExtension>() ?? new SqliteDbContextOptionsExtension();
    }
}
