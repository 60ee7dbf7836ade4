using Domain.Core.Common;
using Domain.Core.Scripting;
using System;

namespace Domain.Core.BindingSystem;

public static class BindingHelper
{
    /// <summary>
    /// Inside a real screen, any source type is allowed. Elsewhere, including a null screen id or
    /// the global script id, screen elements, devices, targets and master screens are rejected.
    /// </summary>
    public static bool IsBindingSourceTypeValidForContext(ObjectType objectType, Guid? screenId)
    {
        return
            screenId.HasValue && screenId != ScriptBlockHelper.GlobalScriptId ||
            !objectType.IsScreenElementType() &&
            objectType != ObjectType.Equipment &&
            objectType != ObjectType.Target &&
            objectType != ObjectType.MasterScreen;
    }

    /// <summary>
    /// True when an indexer holds anything but numeric literals, or has an empty slot. Examples:
    /// "A[1,2]" and "A[-1.5, 3]" give false; "A[i]", "A[]" and "A[1,]" give true. Throws on null or
    /// empty input.
    /// </summary>
    public static bool IsArrayIndirect(string expression)
    {
        if (expression is null)
        {
            throw new ArgumentNullException(nameof(expression));
        }

        if (expression.Length == 0)
        {
            throw new ArgumentException($"Value for '{nameof(expression)}' cannot be empty.");
        }

        var insideArrayIndexer = false;
        var lastChar = ' ';
        foreach (var c in expression)
        {
            if (c == '[')
            {
                insideArrayIndexer = true;
            }
            else if (c == ']')
            {
                // An empty last slot, as in "[]" or "[1,]".
                if (lastChar == ',' || lastChar == '[')
                {
                    return true;
                }

                insideArrayIndexer = false;
            }
            else if (insideArrayIndexer)
            {
                // Non-digit characters inside brackets are allowed only as a separator, a leading
                // sign, a decimal point or whitespace.
                if (c < '0' || c > '9')
                {
                    if (c != ',' &&
                        !IsSignOperator(c, lastChar) &&
                        !IsDecimalOperator(c, lastChar) &&
                        !char.IsWhiteSpace(c))
                    {
                        return true;
                    }
                }
            }

            // An empty middle slot, as in "[1,,2]". This also fires on ",," outside brackets.
            if (c == ',' && (lastChar == ',' || lastChar == '['))
            {
                return true;
            }

            // Whitespace never becomes lastChar, so "[ -1]" still counts as a leading sign.
            if (!char.IsWhiteSpace(c))
            {
                lastChar = c;
            }
        }

        return false;

        // A sign is accepted only at the start of a slot. "[1-2]" is indirect.
        static bool IsSignOperator(char currentChar, char previousChar)
        {
            return
                (currentChar == '+' || currentChar == '-') &&
                (previousChar == ',' || previousChar == '[');
        }

        // Allows ".5" at the start of a slot, or a point after a digit.
        static bool IsDecimalOperator(char currentChar, char previousChar)
        {
            return
                currentChar == '.' &&
                (previousChar is >= '0' and <= '9'
                 || previousChar == ','
                 || previousChar == '[');
        }
    }

    /// <summary>
    /// Keeps the text after the last dot. "Eq.Sub.Value" gives "Value"; a name with no dot is
    /// returned as is; "A." gives an empty string.
    /// </summary>
    public static string TrimEquipmentNameFromBinding(this string name)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        var dotIndex = name.LastIndexOf('.');
        if (dotIndex == -1)
        {
            return name;
        }

        return name.Substring(dotIndex + 1);
    }
}
