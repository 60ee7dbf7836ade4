/*
 * Actions a property condition can apply, numbered in declaration order from Show at 0 to
 * ControlVisibility at 17.
 */
namespace Domain.Core.PropertySystem;

public enum ConditionActionType
{
    Show,

    Hide,

    Enable,

    Disable,

    SetValue,

    RefreshProperty,

    SetAllowedEnumValues,

    HideAndAllowBinding,

    SetPropertyAttributeValue,
    AllowedValue,
    ChangeChoiceRange,
    Choice,
    DefaultValue,
    ReadOnly,
    SetPropertyValueFromExpression,
    ShowOnlyValue,
    ValueToSet,
    ControlVisibility
}
