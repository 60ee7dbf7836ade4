using System.Collections.Generic;
using System.Linq;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    using VersionMigration._3_4;

    internal class BlockTrendConverter : ObjectCompatibleBaseConverter
    {
        private readonly ScreenModelSchemaConverter _screenModelSchemaConverter;

        public BlockTrendConverter(MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter)
            : base(migrationContext, screenModelSchemaConverter)
        {
            _screenModelSchemaConverter = screenModelSchemaConverter;
        }

        /// <inheritdoc/>
        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            // The channel list is rewritten in place, so the base converter receives the updated
            // full names.
            if (fullName == "Channels" && value.TryGetValue(Constants.Value, out List<object> values))
            {
                UpdateTrendGraphChannelFullName(fullName, values);
            }

            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }

        private static void UpdateTrendGraphChannelFullName(string fullName, List<object> values)
        {
            // The index runs across all channel items and only advances on a Variable match, so
            // the third Variable found overall becomes "Channels[3].Variable", whichever item
            // holds it.
            var index = 1;
            foreach (var item in values)
            {
                if (!(item is Dictionary<string, object> childrenItems))
                {
                    continue;
                }

                if (!(childrenItems[Constants.Value] is List<object> childrenValue))
                {
                    continue;
                }

                foreach (var child in childrenValue.OfType<Dictionary<string, object>>())
                {
                    // Children without a string Name, or with any name other than "Variable", are
                    // left untouched and do not use up an index.
                    if (!child.TryGetValue(Constants.Name, out string name)
                        || name != "Variable")
                    {
                        continue;
                    }

                    child[Constants.FullName] = $"{fullName}[{index}].{name}";
                    index++;
                }
            }
        }

        /// <inheritdoc/>
        internal override void Initialize(PropertyObject propertyObject, IEnumerable<IDictionary<string, object>> enumerable)
        {
            var blockTrendProperty = enumerable.FirstOrDefault(propertyInfo => propertyInfo.TryGetValue("Name", out string name) && name == "Channels");
            if (blockTrendProperty == null)
            {
                return;
            }

            var version = MigrationContext.ProjectVersion;
            if (version == null)
            {
                return;
            }

            if (version.Major < 3 || (version.Major == 3 && version.Minor < 1)
                || (version.Major == 3 && version.Minor == 1 && (version.Build < 100 || (version.Build == 100 && version.Revision < 101))))
            {
                _screenModelSchemaConverter.LegacyBindingConversionResult.ChannelIndexChanges.Add(propertyObject.Name);
            }
        }
    }
}
