/*
 * Gives the variable base entity a concrete self-referencing type for local variables.
 */
namespace Domain.Core.VariableManagement
{
    internal class LocalVariableEntity : VariableBaseEntity<LocalVariableEntity>
    {
    }
}
