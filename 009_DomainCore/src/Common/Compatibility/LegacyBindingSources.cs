using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility
{
    // The "Source" dictionaries of legacy bindings, one shape per binding type. ScriptMigrator reads
    // them by key, and each key is the name of a property below.

    /// <summary>
    /// Source of a "Variable" binding.
    /// </summary>
    internal class VariableSource
    {
        public string VariableName { get; set; }
    }

    /// <summary>
    /// Source of a "Target" or "DataLogging" binding.
    /// </summary>
    internal class TargetSource
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Source of a "GraphicObject" binding.
    /// </summary>
    internal class GraphicSource
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Source of an "Equipment" binding: the legacy driver and the property bound on it.
    /// </summary>
    internal class DriverSource
    {
        public long DriverId { get; set; }

        public string DriverName { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Source of an "Alarm" binding.
    /// </summary>
    internal class AlarmSource
    {
        public AlarmBindObjectType AlarmBindObjectType { get; set; }

        public string Name { get; set; }

        public string AlarmGroupName { get; set; }

        public string VariableName { get; set; }

        public int Level { get; set; }
    }

    /// <summary>
    /// Source of a "Recipe" binding to a recipe control.
    /// </summary>
    internal class RecipeValueSource
    {
        public RecipeBindingType RecipeBindingIdentifier { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Source of a "Recipe" binding to an ingredient.
    /// </summary>
    internal class IngredientSource
    {
        public string FamilyName { get; set; }

        public string GroupName { get; set; }

        public string IngredientName { get; set; }
    }
}
