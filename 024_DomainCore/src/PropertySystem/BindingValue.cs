using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.PropertySystem;

/// <summary>
/// Binary serialization writes and reads only type, mode, text, undefined flag, fallback and
/// converter name. ConverterId, BindingId and sources are lost on a round trip.
/// </summary>
[Serializable]
public sealed class BindingValue : ISerializable, ICloneable
{
    /// <summary>
    /// Gets a unique identifier for the underlying binding. This can be used to identify a binding uniquely regardless of binding settings.
    /// </summary>
    [IgnoreDataMember]
    public Guid BindingId { get; internal set; }

    /// <summary>
    /// Gets or sets a fallback value that is used when the input value is invalid.
    /// </summary>
    /// <value>
    /// The default value is null.
    /// </value>
    public object FallbackValue { get; set; }

    /// <summary>
    /// Gets the type which is used to subscribe and resolve inputs.
    /// </summary>
    public BindingType BindingType { get; set; }

    /// <summary>
    /// Get the mode which is used to subscribe and resolve inputs.
    /// </summary>
    public BindingMode BindingMode { get; set; }

    /// <summary>
    /// Get or set the converter name converts the value to this location.
    /// </summary>
    public string ConverterName { get; set; }

    /// <summary>
    /// Gets or sets the value of configured converter id.
    /// </summary>
    public Guid? ConverterId { get; set; }

    /// <summary>
    /// Gets a value indicating whether the value whether is undefined or not.
    /// </summary>
    public bool IsUndefined { get; set; }

    /// <summary>
    /// Gets a binding text, this will use to resolve value.
    /// </summary>
    public string BindingText { get; set; }

    /// <summary>
    /// Gets a runtime value resolved using binding system.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [IgnoreDataMember]
    public object ResolvedValue { get; set; }

    /// <summary>
    /// Gets the related source(s) of data used to resolve binding.
    /// </summary>
    [IgnoreDataMember]
    public ICollection<BindingSource> BindingSources { get; internal set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingValue"/> class.
    /// </summary>
    /// <param name="bindingType">The value which binding type used to resolve.</param>
    /// <param name="bindingText">The value which text value used to resolve.</param>
    /// <param name="mode">The value which binding mode used to resolve.</param>
    /// <param name="converterName">The value which binding converter used to resolve.</param>
    /// <param name="converterId">The value of configured converter id.</param>
    /// <param name="fallbackValue">The value of a fallback.</param>
    /// <param name="isUndefined">A value indicating whether the value whether is undefined or not.</param>
    public BindingValue(BindingType bindingType, string bindingText, BindingMode mode = BindingMode.OneWay, string converterName = null, Guid? converterId = null, object fallbackValue = null, bool isUndefined = false)
    {
        BindingType = bindingType;
        BindingText = bindingText;
        IsUndefined = isUndefined;
        FallbackValue = fallbackValue;
        BindingMode = mode;
        ConverterName = converterName;
        ConverterId = converterId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingValue"/> class.
    /// </summary>
    public BindingValue()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingValue"/> class from a <see cref="SerializationInfo"/> for serialization.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> used for serialization.</param>
    /// <param name="context">The <see cref="StreamingContext"/> used for serialization.</param>
    [ExcludeFromCodeCoverage]
    private BindingValue(SerializationInfo info, StreamingContext context)
    {
        BindingType = (BindingType)info.GetValue("BindingType", typeof(BindingType));
        BindingMode = (BindingMode)info.GetValue("BindingMode", typeof(BindingMode));
        BindingText = info.GetString("BindingText");
        IsUndefined = info.GetBoolean("IsUndefined");
        FallbackValue = info.GetValue("FallbackValue", typeof(object));
        ConverterName = info.GetString("ConverterName");
    }

    [ExcludeFromCodeCoverage]
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("BindingType", BindingType);
        info.AddValue("BindingMode", BindingMode);
        info.AddValue("BindingText", BindingText);
        info.AddValue("IsUndefined", IsUndefined);
        info.AddValue("FallbackValue", FallbackValue);
        info.AddValue("ConverterName", ConverterName);
    }

    public BindingInfo CreateBindingInfo(ObjectType targetType, string subType, Guid targetId, string targetFullName, string targetPropertyName, IList<Guid> parentIds, Guid? screenId = null)
    {
        if (targetFullName == null)
        {
            throw new ArgumentNullException(nameof(targetFullName));
        }

        if (targetPropertyName == null)
        {
            throw new ArgumentNullException(nameof(targetPropertyName));
        }

        // Screen elements get the screen id prepended. The list is copied first, so the caller's
        // list is never changed.
        if (screenId != null && targetType.IsScreenElementType())
        {
            // This ensures that screen is element #0.
            // This fixes issues when main toolset & screens have elements with the same unique identifiers.
            parentIds = parentIds?.ToList() ?? new List<Guid>();
            parentIds.Insert(0, screenId.Value);
        }

        // ConverterId and IsUndefined are not carried into the BindingInfo.
        var bindingInfo = new BindingInfo
        {
            TargetId = targetId,
            BindingText = BindingText,
            ConverterName = ConverterName,
            FallbackValue = FallbackValue,
            Mode = BindingMode,
            ObjectType = targetType,
            SubType = subType,
            ScreenId = screenId,
            TargetObjectFullName = targetFullName,
            TargetPropertyFullName = targetPropertyName,
            Type = BindingType,
            TargetParentIds = parentIds
        };

        return bindingInfo;
    }

    public BindingValue Clone()
    {
        // BindingSources gets a new list holding the same source objects. FallbackValue is shared,
        // not deep-copied.
        var clone = new BindingValue(this.BindingType, this.BindingText, this.BindingMode, this.ConverterName, this.ConverterId, this.FallbackValue, this.IsUndefined)
        {
            BindingId = this.BindingId,
            BindingSources = BindingSources != null ? new List<BindingSource>(BindingSources) : null
        };

        return clone;
    }

    object ICloneable.Clone()
    {
        return Clone();
    }
}
