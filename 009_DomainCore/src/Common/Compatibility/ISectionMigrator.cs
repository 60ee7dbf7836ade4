/*
 * Shared surface for section migrators working on script blocks. It creates a ScriptBlock from a
 * type and subtype, and binds a legacy binding dictionary to a block's target property. It also
 * exposes the context, binding parser, screen object and ActionMigrator, plus a settable
 * RegenerateFromTextScript flag.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility
{
    internal interface ISectionMigrator
    {
        ScriptBlock CreateBlock(ScriptBlockType type, string subType);

        void SetObjectBinding(
            ScriptBlock block,
            string targetPropertyName,
            BindingType bindingType,
            IDictionary<string, object> bindingDictionary);

        MigrationContext MigrationContext { get; }

        LegacyBindingParser BindingParser { get; }

        PropertyObject Screen { get; }

        ActionMigrator ActionMigrator { get; }

        bool RegenerateFromTextScript { get; set; }
    }
}
