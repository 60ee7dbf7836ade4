/*
 * A list of condition actions for one property, identified by the property's full name. Three
 * action kinds follow, each setting its ActionType in the constructor: a set of allowed enum
 * values, a value to assign, and a named property attribute with its value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
    [Serializable]
    public class PropertyConditionActions : FreezableList<ConditionAction>
    {
        public string PropertyFullName { get; }

        public PropertyConditionActions(string propertyFullName)
        {
            // The name is the key used by PropertyConditionActionsCollection, so null is rejected.
            PropertyFullName = propertyFullName ?? throw new ArgumentNullException(nameof(propertyFullName));
        }

        protected PropertyConditionActions(SerializationInfo info, StreamingContext streamingContext) : base(
            info, streamingContext)
        {
        }
    }

    public class SetAllowedValueAction : ConditionAction
    {
        public IList<EnumValueDefinition> AllowedEnums { get; }

        public SetAllowedValueAction(IList<EnumValueDefinition> allowedEnums)
        {
            ActionType = ConditionActionType.SetAllowedEnumValues;
            // The list is stored as given, and null is accepted.
            AllowedEnums = allowedEnums;
        }
    }

    public class SetValueAction : ConditionAction
    {
        public object EvaluatedValue { get; }

        public SetValueAction(object evaluatedValue)
        {
            ActionType = ConditionActionType.SetValue;
            EvaluatedValue = evaluatedValue;
        }
    }

    public class SetPropertyAttributeValueAction : ConditionAction
    {
        public string AttributeName { get; }

        /// <summary>
        /// Typed as object, so the attribute value can be of any type.
        /// </summary>
        public object AttributeValue { get; }
        
        public SetPropertyAttributeValueAction(string attributeName, object attributeValue)
        {
            ActionType = ConditionActionType.SetPropertyAttributeValue;
            AttributeName = attributeName;
            AttributeValue = attributeValue;
        }
    }
}
