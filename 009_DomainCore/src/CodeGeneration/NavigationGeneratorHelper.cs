/*
 * Builds the navigation scripting data for master screens: click triggers, screen-change and
 * visibility operations, formula expressions, and nested conditional statement groups. A second
 * static class turns brush, color and shadow property values into dictionary output. Screen
 * objects are addressed as ["Container", name] lists. Expression "Expression"+id, built by
 * GetEachExpression, is referenced by GetCondition through the same id. Panel names are built from
 * Guids with the default Guid format in every method, so the names match across methods. Several
 * methods change state passed in to them: a switch's Name, a MasterScreen's SystemOperation and
 * ConditionalExpressions, and the ids dictionary given to GetStatementsOperations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Bellero.Shared.Extensions;
using Condition = Domain.Core.ScreenDesign.Condition;

namespace Domain.Core.CodeGeneration
{
    internal static class NavigationGeneratorHelper
    {
        /// <summary>
        /// Returns a one-element list holding a ScreenChange expression with the given name.
        /// </summary>
        internal static List<Expression> GetSystemExpressions(string expressionName)
        {
            // Empty names are rejected as well as null, with ArgumentNullException in both cases.
            if (string.IsNullOrEmpty(expressionName))
            {
                throw new ArgumentNullException(nameof(expressionName));
            }

            return new List<Expression>
            {
                new Expression()
                {
                    Name=expressionName,
                    Type = "ScreenChange"
                }
            };
        }

        /// <summary>
        /// Builds the click action for a NavigationSwitch object. The first operation calls
        /// setScreenId with the switch's NavigationId on ["Scripts","ChangeScreen1"]. The caller's
        /// system operations follow it in their original order. GetTargetNavigationChangeOperation
        /// later finds this entry again by matching the ScreenChange type, the setScreenId name and
        /// the id.
        /// </summary>
        internal static TriggerOperation GetNavigationAction(PropertyObject navigationSwitch, IList<Operation> systemOperations)
        {
            if (navigationSwitch == null)
            {
                throw Exceptions.ArgumentNull(nameof(navigationSwitch));
            }

            if (navigationSwitch.SubType != "NavigationSwitch")
            {
                throw Exceptions.ArgumentInvalid(nameof(navigationSwitch), "object type must be Navigation Switch");
            }

            if (systemOperations == null)
            {
                throw Exceptions.ArgumentNull(nameof(systemOperations));
            }

            // This cast needs NavigationId to hold an int.
            var contentId = (int)navigationSwitch.GetValue("NavigationId");

            // The switch is renamed in place before the trigger is built, so that the trigger's
            // object path uses the new name. For example, NavigationId 12 gives
            // "_NavigationSwitch_12".
            navigationSwitch.Name = $"_NavigationSwitch_{contentId}";

            const string eventName = "Click";
            var trigger = new Trigger
            {
                Event = eventName
            };

            // This two-element path is the shape that GetNavigationSwitchName expects when it
            // reads index 1.
            trigger.Object = new List<string> { "Container", navigationSwitch.Name };

            var operation = new Operation
            {
                Method = new Method
                {
                    Name = "setScreenId",
                    Value = contentId
                },
                Object = new List<string> { "Scripts", "ChangeScreen1"},
                OperationType = "ScreenChange"
            };

            var operations = new List<Operation> { operation };
            // The screen change must come first, so the system operations are appended after it.
            operations.AddRange(systemOperations);

            return new TriggerOperation(trigger, operations);
        }

        /// <summary>
        /// Takes the first entry in parent.SystemOperation that changes the screen to folderId and
        /// replaces it. The replacement is a click trigger on the same switch that sets the parent
        /// object's visibility to 2 and the child object's to 0. The list is changed in place.
        /// </summary>
        internal static void ChangeOperationOfFolderNavigationSwitch(this MasterScreen parent, int folderId, string parentOperationObjectName, string childOperationObjectName)
        {
            var screenContentDesign = parent.SystemOperation;
            // The matching entry is removed even when its trigger path does not have exactly two
            // elements. In that case the name is null and no replacement is added.
            var navigationSwitchName = RemoveTargetNavigationAndGetSwitchName(folderId, screenContentDesign);

            if (!string.IsNullOrEmpty(navigationSwitchName))
            {
                var trigger = GetEventTrigger(navigationSwitchName, "Click");
                var parentVisibilityOperation = GetVisibilityChangeOperation(parentOperationObjectName, 2);
                var childVisibilityOperation = GetVisibilityChangeOperation(childOperationObjectName, 0);
                var addedScreenContentDesign = new TriggerOperation(trigger, new List<Operation> { parentVisibilityOperation, childVisibilityOperation });
                screenContentDesign.Add(addedScreenContentDesign);
            }

            // Assigns the same list instance back to the property.
            parent.SystemOperation = screenContentDesign;
        }

        /// <summary>
        /// Creates the list on first use, then appends one formula expression per call. Repeated
        /// calls with the same id append duplicates.
        /// </summary>
        internal static void AddConditionalExpressions(this MasterScreen parent, int childId)
        {
            if (parent.ConditionalExpressions == null)
            {
                parent.ConditionalExpressions = new List<IDictionary<string, object>>();
            }
            parent.ConditionalExpressions.Add(GetEachExpression(childId));
        }

        /// <summary>
        /// Builds the back-switch click action: the main panel gets visibility 0 and this child's
        /// panel gets 2. For Slide both names stay empty, so the operations target an
        /// empty name.
        /// </summary>
        internal static TriggerOperation GetBackSwitchOperation(Guid childId, NavigationType navigationType)
        {
            string backSwitchName = $"_BackSwitch{childId}";
            string stayPanelName,
                panelName;
            Operation backSwitchVisibleOperation,
                panelVisibleOperation;

            stayPanelName = string.Empty;
            panelName = string.Empty;

            // Any NavigationType other than Left and Icon falls through this switch, which leaves
            // both names empty.
            switch (navigationType)
            {
                case NavigationType.Left:
                    stayPanelName = $"_StackPanel";
                    panelName = $"_StackPanel{childId}";
                    break;
                case NavigationType.Icon:
                    stayPanelName = "ScrollViewer1";
                    panelName = $"ScrollViewer1{childId}";
                    break;
            }

            var trigger = GetEventTrigger(backSwitchName, "Click");
            backSwitchVisibleOperation = GetVisibilityChangeOperation(stayPanelName, 0);
            panelVisibleOperation = GetVisibilityChangeOperation(panelName, 2);

            return new TriggerOperation(trigger, new List<Operation> { backSwitchVisibleOperation, panelVisibleOperation });
        }

        /// <summary>
        /// Copies a master screen through the factory. It then carries over MasterScreenType and
        /// RootScreensFolder by hand, and rebuilds the copy's system operations and expressions.
        /// </summary>
        internal static MasterScreen GetClonedMasterScreenWithSystemOperationAndExpression(IPropertyObjectFactory propertyObjectFactory, MasterScreen masterScreen)
        {
            var copyMasterScreen = (MasterScreen)propertyObjectFactory.CreateCopy(masterScreen, new CopyOptions(false, true));
            copyMasterScreen.MasterScreenType = masterScreen.MasterScreenType;
            copyMasterScreen.RootScreensFolder = masterScreen.RootScreensFolder;
            // MasterScreenType has to be set before this call, because the provider is chosen from
            // it.
            GetAndUpdateSystemOperationAndExpression(copyMasterScreen);

            return copyMasterScreen;
        }

        private static void GetAndUpdateSystemOperationAndExpression(MasterScreen masterScreen)
        {
            var operationAndExpressionProvider = GetSystemOperationAndExpressionProvider(masterScreen);
            if (operationAndExpressionProvider is null)
            {
                return;
            }

            masterScreen.SystemOperation = operationAndExpressionProvider.GetSystemOperations();
            masterScreen.SystemExpression = operationAndExpressionProvider.GetSystemExpressions();
        }

        /// <summary>
        /// Returns one provider each for Left, Icon and Slide. Any other type returns null, which
        /// leaves the copy's SystemOperation and SystemExpression as they were copied.
        /// </summary>
        private static ValreDexOperationAndExpressionProvider GetSystemOperationAndExpressionProvider(MasterScreen masterScreen)
        {
            switch (masterScreen.MasterScreenType)
            {
                case NavigationType.Left: return new LeftSystemOperationAndExpressionProvider(masterScreen);
                case NavigationType.Icon: return new IconSystemOperationAndExpressionProvider(masterScreen);
                case NavigationType.Slide: return new SlideSystemOperationAndExpressionProvider(masterScreen);
            }
            return null;
        }

        /// <summary>
        /// Returns null when no entry matches. In that case the list is left unchanged.
        /// </summary>
        private static string RemoveTargetNavigationAndGetSwitchName(int childId, IList<TriggerOperation> operations)
        {
            string switchName = null;
            var target = GetTargetNavigationChangeOperation(operations, childId);
            if (target != null)
            {
                switchName = GetNavigationSwitchName(target);
                operations.Remove(target);
            }

            return switchName;
        }

        /// <summary>
        /// Returns the second element of a ["Container", name] trigger path, or null for any other
        /// path length.
        /// </summary>
        private static string GetNavigationSwitchName(TriggerOperation target)
        {
            if (target.Trigger.Object.Count != 2)
            {
                return null;
            }

            return target.Trigger.Object[1];
        }

        /// <summary>
        /// OfType skips items in Operations that are not Operation instances, such as the nested
        /// StatementContainer that GetStatementsOperations adds. Those nested items are never
        /// searched. The &amp;&amp; chain evaluates the int cast only for ScreenChange operations
        /// named setScreenId.
        /// </summary>
        private static TriggerOperation GetTargetNavigationChangeOperation(IList<TriggerOperation> triggerOperations, int childId)
        {
            return triggerOperations.FirstOrDefault(triggerOperation => triggerOperation.Operations.OfType<Operation>().Any(operation => operation.OperationType == "ScreenChange" && operation.Method.Name == "setScreenId" && (int)operation.Method.Value == childId));
        }

        /// <summary>
        /// Builds a formula expression that compares Values[1] with the id. The value list holds
        /// the ScreenId property of ["Container","F1"]. For example, childId 5 gives Name
        /// "Expression5" and Formula "Values[1] == 5". GetCondition(5) reads this expression's
        /// ResultValue.
        /// </summary>
        private static IDictionary<string, object> GetEachExpression(int childId)
        {
            return new Dictionary<string, object>
            {
                ["Name"] = "Expression" + childId,
                ["Type"] = "Formula",
                ["Formula"] = "Values[1] == " + childId,
                ["Values"] = new List<object>
                {
                    new Dictionary<string, object>
                    {
                        ["Object"] = new List<object> { "Container", "F1" },
                        ["Property"] = new List<object> { "ScreenId" }
                    }
                }
            };
        }

        /// <summary>
        /// Builds a setValue call on the Visibility property of ["Container", targetName], with the
        /// given number as the value.
        /// </summary>
        private static Operation GetVisibilityChangeOperation(string targetName, int visibility)
        {
            return new Operation
            {
                Object = new List<string> { "Container", targetName },
                Method = new Method
                {
                    Name = "setValue",
                    Property = new List<string> { "Visibility" },
                    Value = visibility
                }
            };
        }

        /// <summary>
        /// Click triggers built here set OperationLogTarget to false. The trigger in
        /// GetNavigationAction does not set it.
        /// </summary>
        internal static Trigger GetEventTrigger(string targetName, string eventName)
        {
            return new Trigger
            {
                Object = new List<string>() { "Container", targetName },
                Event = eventName,
                OperationLogTarget = false
            };
        }

        /// <summary>
        /// Builds a nested chain of conditional statements from ids, which maps a panel Guid to an
        /// expression id. It recurses once per entry and removes each entry from the caller's
        /// dictionary, so ids is empty when the call returns. The operations list of each returned
        /// group stays empty; all content is in the statement container.
        /// </summary>
        internal static OperationGroup GetStatementsOperations(Dictionary<Guid, int> ids, NavigationType type)
        {
            var operations = new List<Operation>();
            var statementContainer = new StatementContainer(new List<Statements>());
            var status = new OperationGroup(operations, statementContainer);
            // An empty dictionary ends the recursion with an empty statement list.
            if (ids.Count <= 0)
            {
                return status;
            }

            // Takes whichever entry the dictionary enumerates first.
            var id = ids.First();
            var statement = new Statements
            {
                Condition = GetCondition(id.Value)
            };

            statement.Operations.AddRange(GetOperationsWithOutStatements(id.Key, type));
            statementContainer.Statements.Add(statement);
            ids.Remove(id.Key);

            // Example for Left with {A:3, B:7}. Level 1 holds a statement on Expression3 with A's
            // operations. Level 2 holds a statement on Expression7 with B's operations. Level 3 is
            // empty, so level 2 is returned as is. Level 1 then appends a statement with no
            // condition that holds level 2's container. For Icon, level 2 would also get the
            // closing statement built below.
            var childStatements = GetStatementsOperations(ids, type);
            if (childStatements.Statements != null && childStatements.Statements.Statements.Any())
            {
                // The deeper group is wrapped as a single item inside a statement with no
                // condition. It is not flattened into this level.
                var childStatement = new Statements();
                childStatement.Operations.Add(childStatements.Statements);

                statementContainer.Statements.Add(childStatement);
            }
            else
            {
                // Only Icon gets a closing statement with no condition, and only at the deepest
                // level that has an entry.
                if (type != NavigationType.Icon)
                {
                    return status;
                }
                var statementsWithOutExpression = new Statements();
                statementsWithOutExpression.Operations.Add(GetVisibilityChangeOperation("ScrollViewer1", 0));
                statementsWithOutExpression.Operations.Add(GetVisibilityChangeOperation("Blank1", 1));
                statementsWithOutExpression.Operations.Add(GetVisibilityChangeOperation("S_Home", 1));
                statementContainer.Statements.Add(statementsWithOutExpression);
            }
            return status;
        }

        /// <summary>
        /// Left shows the main stack panel and hides the Guid-named panel, using values 1 and 0.
        /// Icon sets the Guid-named ScrollViewer to 0 and the other three objects to 1. Any other
        /// type returns an empty list, so its statement keeps the condition but has no operations.
        /// </summary>
        private static List<Operation> GetOperationsWithOutStatements(Guid id, NavigationType navigationType)
        {
            var operations = new List<Operation>();
            switch (navigationType)
            {
                case NavigationType.Left:
                    operations.Add(GetVisibilityChangeOperation("_StackPanel", 1));
                    // The Guid is concatenated in its default format, which gives the same name as
                    // the interpolated "_StackPanel{childId}" in GetBackSwitchOperation.
                    operations.Add(GetVisibilityChangeOperation("_StackPanel" + id, 0));
                    break;
                case NavigationType.Icon:
                    operations.Add(GetVisibilityChangeOperation("ScrollViewer1" + id, 0));
                    operations.Add(GetVisibilityChangeOperation("Blank1", 1));
                    operations.Add(GetVisibilityChangeOperation("ScrollViewer1", 1));
                    operations.Add(GetVisibilityChangeOperation("S_Home", 1));
                    break;
                default:
                    return operations;
            }

            return operations;
        }

        /// <summary>
        /// Points at the ResultValue of the expression that GetEachExpression creates for the same
        /// id.
        /// </summary>
        private static Condition GetCondition(int id)
        {
            return new Condition
            {
                Object = new List<string> { "Expressions", "Expression" + id },
                Property = new List<string> { "ResultValue" }
            };
        }
    }

    /// <summary>
    /// Converts property values into PropertyOutput dictionaries. These cover shadow presets,
    /// brushes, gradient color stops and colors. Bound values are replaced by their fallback value
    /// or a fixed default.
    /// </summary>
    internal static class PropertyOutputHelper
    {
        /// <summary>
        /// Used for a bound color whose FallbackValue is null.
        /// </summary>
        private const int ColorDefaultValue = 3;
        private const int TransparencyDefaultValue = 0;

        /// <summary>
        /// The horizontal part of the location sets shadowType: 1 for Left, 4 for Center and 2 for
        /// Right. The vertical part sets shadowMargin: 32 for Top, 128 for Center and 64 for
        /// Bottom. For example, RightBottom gives (2, 64).
        /// </summary>
        public static (int shadowType, int shadowMargin) GetShadowPresetValues(this int shadowPreset)
        {
            // Casting an int to an enum never fails. An undefined value reaches the default branch
            // and throws NotSupportedException.
            var shadowLocation = (ShadowLocation)shadowPreset;
            switch (shadowLocation)
            {
                case ShadowLocation.LeftTop: return (1, 32);
                case ShadowLocation.LeftCenter: return (1, 128);
                case ShadowLocation.LeftBottom: return (1, 64);
                case ShadowLocation.CenterTop: return (4, 32);
                case ShadowLocation.CenterCenter: return (4, 128);
                case ShadowLocation.CenterBottom: return (4, 64);
                case ShadowLocation.RightTop: return (2, 32);
                case ShadowLocation.RightCenter: return (2, 128);
                case ShadowLocation.RightBottom: return (2, 64);
                default: throw new NotSupportedException("Shadow location not supported");
            }
        }

        /// <summary>
        /// Every branch writes "Type" first, then adds only the keys for that brush type. The two
        /// gradient types need ColorStops to be enumerable, and any brush type not listed throws.
        /// </summary>
        public static PropertyOutput GenerateBrushOutput(this Domain.Core.PropertySystem.IStructProperty propertyCollection)
        {
            var brushOutputCollection = new PropertyOutput();
            var infoType = propertyCollection.GetValue("Type");
            switch ((BrushType)infoType)
            {
                case BrushType.None:
                    brushOutputCollection.Add("Type", infoType);
                    break;
                case BrushType.Solid:
                    brushOutputCollection.Add("Type", infoType);
                    brushOutputCollection.Add("Color", GenerateColorOutput(propertyCollection, "Color"));
                    break;
                case BrushType.Pattern:
                    brushOutputCollection.Add("Type", infoType);
                    brushOutputCollection.Add("Pattern", propertyCollection.GetValue("Pattern"));
                    brushOutputCollection.Add("ForeColor", GenerateColorOutput(propertyCollection, "ForeColor"));
                    brushOutputCollection.Add("BackColor", GenerateColorOutput(propertyCollection, "BackColor"));
                    break;
                case BrushType.RadialGradient:
                    brushOutputCollection.Add("Type", infoType);
                    brushOutputCollection.Add("HorizontalCenter", propertyCollection.GetValue("HorizontalCenter"));
                    brushOutputCollection.Add("VerticalCenter", propertyCollection.GetValue("VerticalCenter"));
                    // A null or non-enumerable ColorStops value fails this pattern test, so the
                    // method throws instead of writing an empty list.
                    if (!(propertyCollection.GetValue("ColorStops") is System.Collections.IEnumerable colorStops))
                    {
                        throw Exceptions.NotSupported("ColorStops cannot be null ");
                    }
                    var colorStopsListForRadialGradientBrush = new List<PropertyOutput>();
                    colorStopsListForRadialGradientBrush.AddRange(GenerateColorStopsOutput(propertyCollection, colorStops));
                    brushOutputCollection.Add("ColorStops", colorStopsListForRadialGradientBrush);
                    break;
                case BrushType.LinearGradient:
                    brushOutputCollection.Add("Type", infoType);
                    brushOutputCollection.Add("Angle", propertyCollection.GetValue("Angle"));
                    if (!(propertyCollection.GetValue("ColorStops") is System.Collections.IEnumerable colorStopsForLinearGradientBrush))
                    {
                        throw Exceptions.NotSupported("ColorStops cannot be null ");
                    }
                    var colorStopsListForLinearGradientBrush = new List<PropertyOutput>();
                    colorStopsListForLinearGradientBrush.AddRange(GenerateColorStopsOutput(propertyCollection, colorStopsForLinearGradientBrush));
                    brushOutputCollection.Add("ColorStops", colorStopsListForLinearGradientBrush);
                    break;
                case BrushType.Blink:
                    brushOutputCollection.Add("Type", infoType);
                    brushOutputCollection.Add("Speed", propertyCollection.GetValue("Speed"));
                    brushOutputCollection.Add("Color1", GenerateColorOutput(propertyCollection, "Color1"));
                    brushOutputCollection.Add("Color2", GenerateColorOutput(propertyCollection, "Color2"));
                    break;
                default:
                    throw Exceptions.NotSupported("Brush type not supported");
            }

            return brushOutputCollection;
        }

        /// <summary>
        /// The collection is used only for its count. Each stop's values are read back by indexed
        /// path, so i = 1 reads "ColorStops[1].Offset" and builds the color from
        /// "ColorStops[1].Color".
        /// </summary>
        private static IEnumerable<PropertyOutput> GenerateColorStopsOutput(Domain.Core.PropertySystem.IStructProperty propertyCollection, System.Collections.IEnumerable colorStops)
        {
            List<PropertyOutput> outputList = new List<PropertyOutput>();
            int i = 0;
            foreach (var colorStop in colorStops)
            {
                var colorSopOutput = new PropertyOutput
                {
                    ["Offset"] = propertyCollection.GetValue(string.Format("ColorStops[{0}]{1}{2}", i, ".", "Offset")),
                    ["Color"] = GenerateColorOutput(propertyCollection, string.Format("ColorStops[{0}]{1}{2}", i, ".", "Color"))
                };
                outputList.Add(colorSopOutput);
                i++;
            }
            return outputList;
        }

        /// <summary>
        /// Reads the ColorIndexEnabled, Value and Transparency subproperties under the given path.
        /// For example, "Color" reads "Color.Value".
        /// </summary>
        internal static PropertyOutput GenerateColorOutput(this Domain.Core.PropertySystem.IStructProperty propertyCollection, string parentPropertyName)
        {
            var output = new PropertyOutput()
            {
                ["ColorIndexEnabled"] = propertyCollection.GetValue($"{parentPropertyName}.{"ColorIndexEnabled"}")
            };
            var color = propertyCollection.GetValue($"{parentPropertyName}.{"Value"}");
            // A BindingValue is replaced by its FallbackValue, or by ColorDefaultValue when that
            // is null. Any other value is written unchanged. Transparency on the next lines
            // follows the same rule, with 0 as its default.
            output["Value"] = color is BindingValue colorBinding ? colorBinding.FallbackValue ?? ColorDefaultValue : color;

            var transparency = propertyCollection.GetValue($"{parentPropertyName}.{"Transparency"}");
            output["Transparency"] = transparency is BindingValue transparencyBinding ? transparencyBinding.FallbackValue ?? TransparencyDefaultValue : transparency;

            return output;
        }
    }
}
