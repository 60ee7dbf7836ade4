/*
 * Produces click triggers for a slide layout's next and previous switches, along with the
 * "ScreenChange" expressions from NavigationGeneratorHelper. The main screen is taken as the first
 * child of the property object. Its "S_Next" and "S_Prev" switches call slideNext and slidePrev on
 * the ScreenChange script.
 */
using System.Collections.Generic;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class SlideSystemOperationAndExpressionProvider : ValreDexOperationAndExpressionProvider
    {
        private readonly PropertyObject _propertyObject;

        public SlideSystemOperationAndExpressionProvider(PropertySystem.PropertyObject propertyObject)
        {
            _propertyObject = propertyObject;
        }

        public IList<TriggerOperation> GetSystemOperations()
        {
            var operationsList = new List<TriggerOperation>();

            var mainScreen = GetMainScreen();

            // Only S_Next is checked. Without it the list is empty, and with it both triggers are
            // added whether or not S_Prev exists.
            if (mainScreen.Children["S_Next"] is null)
            {
                return operationsList;
            }

            operationsList.Add(GetSwitchAction("S_Next", "slideNext"));
            operationsList.Add(GetSwitchAction("S_Prev", "slidePrev"));

            return operationsList;
        }

        /// <summary>
        /// Unlike the container-targeted operations elsewhere, this one addresses the ScreenChange
        /// entry under Scripts and calls the given method with no property or value.
        /// </summary>
        private static TriggerOperation GetSwitchAction(string switchName, string methodName)
        {
            const string operationType = "ScreenChange";

            // OperationLogTarget is not set here, so it keeps the Trigger's default.
            var trigger = new Trigger
            {
                Event = PropertyConstant.Click,
                Object = new List<string>
                {
                    ObjectConstant.Container,
                    switchName
                },
            };

            var operations = new List<Operation>
            {
                new Operation
                {
                    Object = new List<string>
                    {
                        ObjectConstant.Scripts,
                        operationType
                    },
                    Method = new Method
                    {
                        Name = methodName,
                    },
                    OperationType = operationType,
                }
            };

            var triggerOperation = new TriggerOperation(trigger, operations);
            return triggerOperation;
        }

        private PropertySystem.PropertyObject GetMainScreen()
        {
            // Takes the first child by position; the property object must have at least one child.
            return _propertyObject.Children[0];
        }

        public IList<Expression> GetSystemExpressions()
        {
            return NavigationGeneratorHelper.GetSystemExpressions("ScreenChange");
        }
    }
}
