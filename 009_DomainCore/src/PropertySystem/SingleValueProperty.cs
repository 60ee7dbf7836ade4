using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Bellero.Shared.Helpers;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
  /// <summary>
  /// Implementaion of IProperty
  /// </summary>
  [DebuggerDisplay("Name: {FullName}, Value: {Value}")]
  internal sealed class SingleValueProperty : ISingleValueProperty, INotifyPropertyChanged, IPropertyInternal
  {
    /// <summary>
    /// Default value of the enabled state.
    /// </summary>
    public static readonly bool IsEnabledDefaultValue = true;

    /// <summary>
    /// UnsetValue marks "no local value"; while it is stored, Value reads through to the owner's
    /// default.
    /// </summary>
    private object _value = UnsetValue.Value;
    private object _clonedDefault;
    private bool _isEnabled = IsEnabledDefaultValue;
    private string _name;
    /// <summary>
    /// Set only by the initial-value constructor so that value is checked against the default
    /// lazily, on first IsDefault or ResetValue.
    /// </summary>
    private bool _checkInitialValue;
    [NonSerialized]
    private PropertyChangedEventHandler _propertyChangedHandler;

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleValueProperty"/> class.
    /// </summary>
    /// <param name="propertyObject">Property Object.</param>
    /// <param name="name">The name of the property.</param>
    /// <param name="type">The type of the property.</param>
    public SingleValueProperty(PropertyObject propertyObject, string name, string type)
    {
      ArgumentHelper.AssertNotNull(propertyObject, nameof(propertyObject));
      PropertyObject = propertyObject;
      Name = ArgumentHelper.AssertNotNullReturn(name, nameof(name));
      Type = ArgumentHelper.AssertNotNullReturn(type, nameof(type));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleValueProperty"/> class.
    /// </summary>
    /// <param name="propertyObject">Property Object.</param>
    /// <param name="name">The name of the property.</param>
    /// <param name="type">The type of the property.</param>
    /// <param name="initialValue">The Initial value.</param>
    public SingleValueProperty(PropertyObject propertyObject, string name, string type, object initialValue)
      : this(propertyObject, name, type)
    {
      // Stored raw here; CheckAndUpdateInitialValue later normalises it through SetValue without
      // raising events.
      _value = initialValue;
      _checkInitialValue = true;
    }

    /// <inheritdoc/>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
      add { _propertyChangedHandler += value; }
      remove { _propertyChangedHandler -= value; }
    }

    /// <inheritdoc/>
    public string Name
    {
      get => _name;
      private set => _name = ArgumentHelper.AssertNotNullReturn(value, nameof(value));
    }

    /// <inheritdoc/>
    [IgnoreDataMember]
    public string FullName => Parent != null ? Parent.FullName.AppendPropertyName(Name) : Name;

    /// <inheritdoc/>
    public string Type { get; }

    /// <inheritdoc/>
    public bool IsEnabled
    {
      get => _isEnabled;

      set
      {
        if (_isEnabled == value)
        {
          return;
        }

        _isEnabled = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
        // Re-raises a value change with a null old value so listeners of the owning object see the
        // enabled change too.
        RaisePropertyChanged(null, Value);
      }
    }

    /// <inheritdoc/>
    public object Value
    {
      get
      {
        if (!IsDefault())
        {
          return _value;
        }

        var returnedValue = GetDefaultValue();

        // Cloneable defaults are cloned once and cached, so callers mutating the returned object
        // never alter the shared default; strings are excluded because they are immutable.
        if (!(returnedValue is string) && returnedValue is ICloneable icloneable)
        {
          returnedValue = _clonedDefault ?? (_clonedDefault = icloneable.Clone());
        }

        return returnedValue;
      }

      set => SetValue(value, true);
    }

    /// <inheritdoc/>
    [IgnoreDataMember]
    public IProperty Parent { get; private set; }

    /// <summary>
    /// Gets property object.
    /// </summary>
    [IgnoreDataMember]
    private PropertyObject PropertyObject { get; set; }

    /// <inheritdoc/>
    [IgnoreDataMember]
    bool IProperty.IsAddedInCollection { get; set; }

    /// <inheritdoc/>
    [IgnoreDataMember]
    PropertyObject IProperty.ParentPropertyObject => this.PropertyObject;

    /// <inheritdoc/>
    public bool IsDefault()
    {
      // Must run before the unset check, otherwise an initial value equal to the default would
      // still count as set.
      CheckAndUpdateInitialValue();
      return UnsetValue.IsUnSetValue(_value);
    }

    /// <inheritdoc/>
    public object GetValue()
    {
      return Value;
    }

    /// <inheritdoc/>
    public bool ResetValue()
    {
      // Normalises any pending initial value first so the reset compares against the final stored
      // value.
      CheckAndUpdateInitialValue();
      Value = UnsetValue.Value;
      return true;
    }

    private void CheckAndUpdateInitialValue()
    {
      if (!_checkInitialValue)
      {
        return;
      }

      // Cleared before SetValue, which calls IsValueDefault and could otherwise re-enter this
      // check.
      _checkInitialValue = false;
      SetValue(_value, false);
    }

    private void SetValue(object value, bool raiseEvent)
    {
      object defaultValue, realDefaultValue;
      // A value equal to the default is stored as unset, so the property keeps following the
      // default if it later changes.
      if (PropertyHelper.IsValueDefault(this, this.PropertyObject, value, out realDefaultValue, out defaultValue))
      {
        value = UnsetValue.Value;
      }

      // ResourceValue always passes through, even when equal, so a re-set resource still raises a
      // change.
      if (!(value is ResourceValue) && Equals(value, _value))
      {
        return;
      }

      var oldValue = _value;
      var isValueUnsetValue = UnsetValue.IsUnSetValue(value);
      if (!isValueUnsetValue)
      {
        // The helper may supply a normalised value to store in place of the one given.
        if (defaultValue != null)
        {
          value = defaultValue;
        }

        // Stored cloneable values are copied so later changes to the caller's object do not leak
        // in.
        if (!(value is string) && value is ICloneable icloneable)
        {
          value = icloneable.Clone();
        }
      }

      _value = value;
      if (!raiseEvent)
      {
        return;
      }

      // Listeners see effective values: an unset side is reported as the real default, not the
      // UnsetValue marker.
      oldValue = UnsetValue.IsUnSetValue(oldValue) ? realDefaultValue : oldValue;
      var newValue = isValueUnsetValue ? realDefaultValue : _value;
      RaisePropertyChanged(oldValue, newValue);
    }

    /// <inheritdoc/>
    void ISingleValueProperty.SetValue(object value)
    {
      // This property is exposed in xaml for direct binding, so raising event is necessary here to reflect
      // in UI
      SetValue(value, true);
    }

    /// <summary>
    /// This method delegates GetDefaultValue call to owner property object, if it is not null
    /// </summary>
    /// <returns>Returns the default value if there is any, null otherwise</returns>
    public object GetDefaultValue()
    {
      var propertyObject = this.PropertyObject;
      return propertyObject == null ? null : PropertyHelper.GetDefaultValue(propertyObject, FullName);
    }

    private void RaisePropertyChanged(object oldValue, object newValue)
    {
      var propertyValueChangedEventArgsData = new PropertyValueChangedEventArgs(FullName, oldValue, newValue);
      OnPropertyChanged(propertyValueChangedEventArgsData);
      // The change is raised on this property and then forwarded to the owning property object.
      this.PropertyObject?.RaisePropertyChanged(propertyValueChangedEventArgsData);
    }

    /// <summary>
    /// Raise property changed event
    /// </summary>
    /// <param name="e">Event Argument</param>
    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      _propertyChangedHandler?.Invoke(this, e);
    }

    #region IProperty

    /// <inheritdoc />
    void IProperty.SetParent(IProperty parent, PropertyObject propertyObject)
    {
      this.Parent = parent;
      this.PropertyObject = propertyObject;
    }

    /// <inheritdoc />
    void IProperty.SetName(string name)
    {
      this.Name = name;
    }
    #endregion

    #region IPropertyInternal interface implementation

    /// <inheritdoc />
    void IPropertyInternal.SetValueInternal(object value)
    {
      SetValue(value, false);
    }

    #endregion
  }
}
