/*
 * Migrates a target file into a Target model by pairing the file-to-file base with a
 * TargetSchemaConverter built on the same migration context. After the base has built the model, a
 * null or empty name is replaced with "Target01". The legacy id is fixed at 1 whatever the
 * properties hold.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.SystemArchitecture;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class TargetMigrator : FileToFileMigratorBase<Target>
    {
        public TargetMigrator(
            string srcFilePath,
            string destinationFilePath,
            MigrationContext migrationContext)
            : base(
                  srcFilePath,
                  destinationFilePath,
                  migrationContext,
                  new TargetSchemaConverter(migrationContext))
        {
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.Target;
        }

        protected override async Task<(Target, LegacyId)> CreateModelAsync(
            IDictionary<string, object> properties)
        {
            // The base construction is awaited first, so the default name is applied only to the
            // finished model.
            var result = await base.CreateModelAsync(properties).ConfigureAwait(false);

            if (string.IsNullOrEmpty(result.Item1.Name))
            {
                result.Item1.Name = "Target01";
            }

            return result;
        }

        protected override LegacyId GetLegacyId(
            IDictionary<string, object> properties)
        {
            return new LegacyId(1L);
        }
    }
}
