/*
 * Ways a chosen completion is applied, numbered 0 to 4 in declaration order.
 */
using Domain.Core.Common;

namespace Domain.Core.Intellisense;

public enum AutoCompleteActionType
{
    Append,
    ReplaceWholeExpression,
    Insert,
    InsertText,
    OpenExpressionBuilder
}
