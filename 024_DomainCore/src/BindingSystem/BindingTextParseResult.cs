/*
 * Holds the outcome of parsing binding text: either the sources found, or an error span with an
 * error key. IsValid starts true and only the error constructor clears it; both states leave
 * BindingSources non-null.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

public class BindingTextParseResult
{
    public ExpressionErrorSpan ErrorSpan { get; }

    public bool IsValid { get; } = true;

    public IList<BindingSourceInfo> BindingSources { get; }

    public string ErrorKey { get; }

    public BindingTextParseResult(IList<BindingSourceInfo> bindingSources)
    {
        // A null list becomes an empty array, so callers can enumerate without a check.
        BindingSources = bindingSources ?? Array.Empty<BindingSourceInfo>();
    }

    public BindingTextParseResult(ExpressionErrorSpan errorSpan, string errorKey)
    {
        IsValid = false;
        ErrorSpan = errorSpan;
        ErrorKey = errorKey;
        BindingSources = Array.Empty<BindingSourceInfo>();
    }

    public static BindingTextParseResult Success(IList<BindingSourceInfo> bindingSources)
    {
        return new BindingTextParseResult(bindingSources);
    }

    public static BindingTextParseResult Error(ExpressionErrorSpan errorSpan, string errorKey)
    {
        return new BindingTextParseResult(errorSpan, errorKey);
    }
}

/// <summary>
/// Immutable start and end indexes of the text an error covers, compared by value.
/// </summary>
public readonly struct ExpressionErrorSpan : IEquatable<ExpressionErrorSpan>
{
    public int StartErrorIndex { get; }

    public int EndErrorIndex { get; }

    public ExpressionErrorSpan(int startIndex, int endIndex)
    {
        StartErrorIndex = startIndex;
        EndErrorIndex = endIndex;
    }

    /// <summary>
    /// Defers to ValueType.Equals, which compares both index fields of a boxed span.
    /// </summary>
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public bool Equals(ExpressionErrorSpan other)
    {
        return
            StartErrorIndex == other.StartErrorIndex &&
            EndErrorIndex == other.EndErrorIndex;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(StartErrorIndex, EndErrorIndex);
    }

    /// <summary>
    /// Uses the typed Equals, so spans (2, 5) and (2, 5) are equal and (2, 5) and (2, 6) are not.
    /// </summary>
    public static bool operator ==(ExpressionErrorSpan left, ExpressionErrorSpan right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(ExpressionErrorSpan left, ExpressionErrorSpan right)
    {
        return !(left == right);
    }
}
