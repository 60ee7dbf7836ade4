/*
 * Produces the triggers for a screen with a slide-out left panel driven by a toggle switch.
 * GetSystemOperations first adds two toggle triggers. On Checked, they animate the
 * HorizontalOffset of both "_LeftGrid" and "_ToggleSwitch" to a width read from the root screens
 * folder. On UnChecked, they set that offset back to 0. After those come one navigation action for
 * each child of the left stack panel except "_BackSwitch", and each of these also sets the toggle
 * switch's IsChecked to false. Expressions come from NavigationGeneratorHelper under
 * "ChangeScreen1".
 */
using System.Collections.Generic;
using System.Linq;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class LeftSystemOperationAndExpressionProvider : ValreDexOperationAndExpressionProvider
    {
        /// <summary>
        /// The constructor stores the argument cast to MasterScreen, because the panel width is
        /// read from its RootScreensFolder, so a non-MasterScreen argument fails the explicit cast
        /// at construction.
        /// </summary>
        private readonly MasterScreen _masterScreen;

        public LeftSystemOperationAndExpressionProvider(PropertySystem.PropertyObject propertyObject)
        {
            _masterScreen = (MasterScreen)propertyObject;
        }

        public IList<TriggerOperation> GetSystemOperations()
        {
            var operationsList = new List<TriggerOperation>();

            // The toggle triggers come before the navigation actions in the returned list.
            var toggleSwitchTriggerOperations = GetToggleSwitchTriggerOperations();
            operationsList.AddRange(toggleSwitchTriggerOperations);

            var stackPanel = GetStackPanel();
            // Unlike the icon layout, there is no empty check here; an empty stack panel simply
            // adds no navigation actions.
            operationsList.AddRange(stackPanel.Children
                .Where(child => child.Name != "_BackSwitch")
                .Select(child => GetNavigationAction(child)));

            return operationsList;
        }

        public IList<Expression> GetSystemExpressions()
        {
            return NavigationGeneratorHelper.GetSystemExpressions("ChangeScreen1");
        }

        private PropertySystem.PropertyObject GetStackPanel()
        {
            // Looks up by a dotted path key that must exist in the master screen's children.
            return _masterScreen.Children["_MainScreen._LeftGrid._StackPanel"];
        }

        private static TriggerOperation GetNavigationAction(PropertySystem.PropertyObject navigation)
        {
            // This name must match the object used by the toggle triggers so that navigation
            // unchecks the same switch those triggers listen to.
            const string toggleSwitchName = "_ToggleSwitch";
            var operations = new List<Operation>
            {
                new Operation
                {
                    Object = new List<string>
                    {
                        ObjectConstant.Container,
                        toggleSwitchName
                    },
                    Method = new Method
                    {
                        Name = nameof(ScreenMethod.setValue),
                        Property = new List<string>
                        {
                            PropertyConstant.IsChecked
                        },
                        Value = false,
                    }
                }
            };

            // The helper combines the navigation object with the uncheck operation into one
            // trigger operation.
            return NavigationGeneratorHelper.GetNavigationAction(navigation, operations);
        }

        private IEnumerable<TriggerOperation> GetToggleSwitchTriggerOperations()
        {
            // The open offset equals the configured switch width, cast to int. For example, with a
            // width of 200, Checked moves the grid and switch to offset 200, and UnChecked moves
            // them back to 0.
            var openPanel = GetToggleSwitchTriggerOperation("Checked",
                (int)_masterScreen.RootScreensFolder.GetValue("Left.Switches.Width"));
            var closePanel = GetToggleSwitchTriggerOperation("UnChecked", 0);
            return new List<TriggerOperation>
            {
                openPanel,
                closePanel
            };
        }

        /// <summary>
        /// Both operations write the same value to Animation.HorizontalOffset, once on the grid and
        /// once on the switch, so the two shift by equal amounts.
        /// </summary>
        private static TriggerOperation GetToggleSwitchTriggerOperation(string eventName, int value)
        {
            var trigger = new Trigger
            {
                Event = eventName,
                Object = new List<string>
                {
                    ObjectConstant.Container,
                    "_ToggleSwitch"
                },
                OperationLogTarget = false,
            };

            var operations = new List<Operation>
            {
                new Operation
                {
                    Object = new List<string>
                    {
                        ObjectConstant.Container,
                        "_LeftGrid",
                    },
                    Method = new Method
                    {
                        Name = nameof(ScreenMethod.setValue),
                        Property = new List<string>
                        {
                            "Animation",
                            "HorizontalOffset",
                        },
                        Value = value,
                    }
                },

                new Operation
                {
                    Object = new List<string>
                    {
                        ObjectConstant.Container,
                        "_ToggleSwitch",
                    },
                    Method = new Method
                    {
                        Name = nameof(ScreenMethod.setValue),
                        Property = new List<string>
                        {
                            "Animation",
                            "HorizontalOffset"
                        },
                        Value = value,
                    }
                }
            };

            var triggerOperation = new TriggerOperation(trigger, operations);
            return triggerOperation;
        }
    }
}
