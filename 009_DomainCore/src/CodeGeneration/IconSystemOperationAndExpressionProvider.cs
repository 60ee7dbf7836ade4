/*
 * Produces the fixed navigation triggers and expressions for a screen that lays its entries out as
 * an icon grid. GetSystemOperations reads the children of one body object and turns each child
 * except "_BackSwitch" into a navigation action through NavigationGeneratorHelper. Each such
 * action also sets ScrollViewer1 to visibility 1 and Blank1 and S_Home to 0. A final click trigger
 * on S_Home sets the mirror-image values: ScrollViewer1 to 0, Blank1 and S_Home to 1. Expressions
 * come from the same helper, keyed by "ChangeScreen1".
 */
using System.Collections.Generic;
using System.Linq;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class IconSystemOperationAndExpressionProvider : ValreDexOperationAndExpressionProvider
    {
        private readonly Domain.Core.PropertySystem.PropertyObject _propertyObject;

        public IconSystemOperationAndExpressionProvider(PropertySystem.PropertyObject propertyObject)
        {
            _propertyObject = propertyObject;
        }

        /// <summary>
        /// Resolves the body by a dotted path key, so the screen tree must contain that exact path
        /// or the indexer's lookup fails.
        /// </summary>
        private PropertySystem.PropertyObject GetUniformGrid()
        {
            return _propertyObject.Children["_MainScreen.ScrollViewer1.Body1"];
        }

        /// <summary>
        /// The three visibility operations are handed to the helper together with the navigation
        /// object, and the helper builds the trigger from both.
        /// </summary>
        private static TriggerOperation GetNavigationAction(PropertySystem.PropertyObject navigation)
        {
            var operations = new List<Operation>
            {
                GetOperation("ScrollViewer1", 1),
                GetOperation("Blank1", 0),
                GetOperation("S_Home", 0),
            };

            return NavigationGeneratorHelper.GetNavigationAction(navigation, operations);
        }

        /// <summary>
        /// Builds a setValue on the Visibility property of the named object inside the container,
        /// with the given integer as the new value.
        /// </summary>
        private static Operation GetOperation(string objectName, int visibility)
        {
            return new Operation
            {
                Object = new List<string>
                {
                    ObjectConstant.Container,
                    objectName
                },
                Method = new Method
                {
                    Name = nameof(ScreenMethod.setValue),
                    Property = new List<string>
                    {
                        PropertyConstant.Visibility
                    },
                    Value = visibility,
                }
            };
        }

        public IList<TriggerOperation> GetSystemOperations()
        {
            var operationsList = new List<TriggerOperation>();
            var body = GetUniformGrid();
            // With no children, this step adds nothing and the list holds only the menu action.
            if (body.Children.Count > 0)
            {
                operationsList.AddRange(body.Children
                    .Where(child => child.Name != "_BackSwitch")
                    .Select(child => GetNavigationAction(child)));
            }

            // The menu action is appended last and is added whether or not the body has children.
            operationsList.Add(GetMenuAction());
            return operationsList;
        }

        private static TriggerOperation GetMenuAction()
        {
            // The trigger fires on a click of S_Home, and OperationLogTarget is explicitly false.
            var trigger = new Trigger
            {
                Event = PropertyConstant.Click,
                Object = new List<string>
                {
                    ObjectConstant.Container,
                    "S_Home"
                },
                OperationLogTarget = false,
            };
            var operations = new List<Operation>
            {
                GetOperation("ScrollViewer1", 0),
                GetOperation("Blank1", 1),
                GetOperation("S_Home", 1)
            };

            var triggerOperation = new TriggerOperation(trigger, operations);
            return triggerOperation;
        }

        public IList<Expression> GetSystemExpressions()
        {
            return NavigationGeneratorHelper.GetSystemExpressions("ChangeScreen1");
        }
    }
}
