/*
 * Chooses the binding script generator for an object type. Each call creates a fresh generator, so
 * no state is shared between calls. Most listed types get their own generator. Recipe maps to the
 * target generator, and any type not listed falls back to the base generator.
 */
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class BindingScriptGeneratorFactory : IBindingScriptGeneratorFactory
    {
        public BindingScriptGeneratorBase GetBindingGenerator(ObjectType objectType)
        {
            BindingScriptGeneratorBase bindingScriptGenerator;
            // AllAlarm, AlarmGroup and Alarm each get a different generator. The first two bind to
            // the shared Alarm object, while Alarm binds through the alarm's own variable.
            switch (objectType)
            {
                case ObjectType.AllAlarm:
                    bindingScriptGenerator = new AllAlarmBindingScriptGenerator();
                    break;

                case ObjectType.OperationLog:
                    bindingScriptGenerator = new OperationLogBindingScriptGenerator();
                    break;

                case ObjectType.AlarmGroup:
                    bindingScriptGenerator = new AlarmGroupBindingScriptGenerator();
                    break;

                case ObjectType.LoggingGroup:
                    bindingScriptGenerator = new LoggingGroupBindingScriptGenerator();
                    break;

                case ObjectType.Variable:
                    bindingScriptGenerator = new VariableBindingScriptGenerator();
                    break;

                case ObjectType.LocalVariable:
                    bindingScriptGenerator = new LocalVariableBindingScriptGenerator();
                    break;

                case ObjectType.Ingredient:
                    bindingScriptGenerator = new IngredientBindingScriptGenerator();
                    break;

                case ObjectType.RecipeControl:
                    bindingScriptGenerator = new RecipeControlBindingScriptGenerator();
                    break;

                case ObjectType.Alarm:
                    bindingScriptGenerator = new AlarmObjectBindingScriptGenerator();
                    break;

                // Logging records and logging groups share one generator.
                case ObjectType.LoggingRecord:
                    bindingScriptGenerator = new LoggingGroupBindingScriptGenerator();
                    break;

                // Recipe uses the target generator, not the ingredient generator that Ingredient
                // gets above.
                case ObjectType.Recipe:
                    bindingScriptGenerator = new TargetBindingScriptGenerator();
                    break;

                case ObjectType.GraphicObject:
                    bindingScriptGenerator = new GraphicObjectBindingScriptGenerator();
                    break;

                case ObjectType.Equipment:
                    bindingScriptGenerator = new EquipmentBindingScriptGenerator();
                    break;

                case ObjectType.Content:
                    bindingScriptGenerator = new ContentBindingScriptGenerator();
                    break;

                case ObjectType.MasterScreen:
                    bindingScriptGenerator = new MasterScreenBindingScriptGenerator();
                    break;

                // Any object type not listed here, including enum members added later, gets the
                // base generator instead of an error. A new type therefore needs its own case here
                // if it needs its own handling.
                default:
                    bindingScriptGenerator = new BindingScriptGeneratorBase();
                    break;
            }

            return bindingScriptGenerator;
        }
    }
}
