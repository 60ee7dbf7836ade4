/*
 * Builds a string key from one, two or three legacy numeric ids joined with dots, so (3, 7)
 * becomes "3.7"; MigrationMap looks items up by this key.
 */
namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class LegacyId
    {
        public LegacyId(long id)
        {
            Key = string.Format("{0}", id);
        }

        public LegacyId((long, long) id)
        {
            Key = string.Format("{0}.{1}", id.Item1, id.Item2);
        }

        public LegacyId((long, long, long) id)
        {
            Key = string.Format("{0}.{1}.{2}", id.Item1, id.Item2, id.Item3);
        }

        public string Key { get; }
    }
}
