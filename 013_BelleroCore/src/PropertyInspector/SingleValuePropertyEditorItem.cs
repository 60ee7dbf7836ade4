/*
 * Editor item for a property that holds a single value, read from and written to its editor
 * context. Setting Value writes to the context and passes the change on through
 * PropertyItemCommands, remembering the previous value so that RevertValue can undo one step.
 * Setting BindingText builds a new BindingValue and hands it to SetBinding. Reset to default and
 * reset to constant both go through ResetAsync, which asks a callback for each edited object and
 * sends all collected values in one command.
 */
namespace Bellero.Core.PropertyInspector;

using System;
using System.Linq;
using System.Linq.Expressions;

using Bellero.Core.TabManagement;

using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

public class SingleValuePropertyEditorItem : PropertyEditorItem
{
    public SingleValuePropertyEditorItem(PropertyEditorItemContext editorContext)
        : base(editorContext)
    {
    }

    /// <inheritdoc />
    public override object Value
    {
        get => this.Context.Value;

        set
        {
            // Equal values (Equals by default, overridable) and values that IsValidValue rejects
            // (null by default) are ignored without raising change notifications.
            if (IsValueEquals(value, this.Context.Value))
            {
                return;
            }

            if (!IsValidValue(value))
            {
                return;
            }

            try
            {
                // PreviousValue keeps only the value from just before this change, so RevertValue
                // can undo only one step.
                this.PreviousValue = this.Context.Value;
                this.Context.Value = value;
                // The returned task is not awaited, so the setter returns while the command may
                // still be running.
                SetValueOverrideAsync(value);
            }
            finally
            {
                // This runs even when the update throws, so bound views re-read Value and the
                // binding-derived BindingText and BindingType.
                this.OnPropertyChanged(nameof(this.Value));
                this.OnPropertyChanged(nameof(this.BindingText));
                this.OnPropertyChanged(nameof(this.BindingType));
            }
        }
    }

    protected virtual bool IsValueEquals(object oldValue, object newValue) => Equals(oldValue, newValue);

    /// <inheritdoc />
    public override string BindingText
    {
        get => (this.Context.Value as BindingValue)?.BindingText;

        set
        {
            // Empty text is ignored, so clearing the text here leaves an existing binding in
            // place.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // If the text names no binding type allowed here, the current BindingType is kept.
            BindingType bindingType = this.GetBindingType(value);
            if (bindingType == BindingType.None)
            {
                // Fallback.
                bindingType = this.BindingType;
            }

            object propertyValue = this.Context.Value;

            // Maintain (ConverterName, FallbackValue) if present.
            var oldBindingValue = propertyValue as BindingValue;
            // A constant value becomes the FallbackValue of the new binding, which uses the
            // context's supported mode. An existing binding keeps its mode, converter and
            // fallback, and only its text and type change.
            var newBindingValue = oldBindingValue == null
                ? new BindingValue
                {
                    BindingMode = this.Context.SupportedBindingMode,
                    BindingText = value,
                    BindingType = bindingType,
                    FallbackValue = propertyValue,
                }
                : new BindingValue
                  {
                      BindingMode = oldBindingValue.BindingMode,
                      BindingText = value,
                      BindingType = bindingType,
                      ConverterName = oldBindingValue.ConverterName,
                      ConverterId = oldBindingValue.ConverterId,
                      FallbackValue = oldBindingValue.FallbackValue,
                  };

            this.SetBinding(newBindingValue);
        }
    }

    protected virtual bool IsValidValue(object value)
    {
        if (value == null)
        {
            return false;
        }

        return true;
    }

    protected virtual System.Threading.Tasks.Task SetValueOverrideAsync(object value) => PropertyItemCommands.SetValueAsync(this, value);

    private BindingType GetBindingType(string bindingText)
    {
        // Multi, priority and dynamic-resource bindings keep their type whatever the text says.
        // For other bindings, the type parsed from the text counts only if it is listed in
        // SupportedBindingTypes; otherwise the result is None.
        switch (this.BindingType)
        {
            case BindingType.MultiBinding:
            case BindingType.PriorityBinding:
            case BindingType.DynamicResource:

                return this.BindingType;
        }

        BindingType bindingType = BindingTextHelper.GetBindingTypeFromBindingText(bindingText);
        if (this.SupportedBindingTypes.Contains(bindingType))
        {
            return bindingType;
        }

        return BindingType.None;
    }

    protected override void CopyPropertiesFromOverride(
        PropertyEditorItem sourcePropertyItem,
        PropertyEditorItemContext oldContext)
    {
        if (oldContext == null)
        {
            throw new ArgumentNullException(nameof(oldContext));
        }

        // PreviousValue was taken from the old context's value, so it is cleared before the base
        // copy runs.
        this.PreviousValue = null;
        base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);
    }

    public override void RevertValue()
    {
        // The value is restored and refreshed only when the remembered value differs from the
        // current one; PreviousValue is cleared in either case.
        if (!Equals(this.PreviousValue, this.Context.Value))
        {
            this.Context.Value = this.PreviousValue;
            this.RefreshValue();
        }

        this.PreviousValue = null;
    }

    protected override System.Threading.Tasks.Task ResetToDefaultOverrideAsync() => this.ResetAsync(_ => ResetValueCallbackResult.ValueResult(Domain.Core.PropertySystem.PropertyHelper.GetDefaultValue(_, this.FullName)));

    protected override System.Threading.Tasks.Task ResetToConstantOverrideAsync() => this.ResetAsync(_ =>
    {
        // Objects whose value is a binding are reset to that binding's FallbackValue, and objects
        // holding a plain value are skipped.
        var bindingValue = _.GetValue(this.FullName) as BindingValue;
        if (bindingValue != null)
        {
            return ResetValueCallbackResult.ValueResult(bindingValue.FallbackValue);
        }

        return ResetValueCallbackResult.SkipResult;
    });

    protected System.Threading.Tasks.Task ResetAsync(Func<PropertyObject, ResetValueCallbackResult> resetValueProvider)
    {
        if (resetValueProvider == null)
        {
            throw new ArgumentNullException(nameof(resetValueProvider));
        }

        // Values are keyed by each object's UniqueId. A null result or Abort from any object
        // cancels the whole reset before anything is written: with three objects where the second
        // aborts, none of them changes. If every object is skipped, no command runs.
        var resetValues = new UndoRedoValueCollection();
        foreach (PropertyObject propertyObject in this.Context.PropertyObjects)
        {
            ResetValueCallbackResult result = resetValueProvider(propertyObject);
            if (result == null || result.Abort)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            if (!result.Skip)
            {
                resetValues.SetValue(propertyObject.UniqueId, result.Value);
            }
        }

        if (!resetValues.Any())
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        return PropertyItemCommands.SetValuesAsync(this, this.FullName, resetValues);
    }

    /// <summary>
    /// Outcome of a reset callback: a value to write, Skip to leave that object alone, or Abort to
    /// cancel the whole reset. The state byte is 0, 1 or 2 respectively, and Skip and Abort are
    /// shared instances because they carry no value.
    /// </summary>
    protected sealed class ResetValueCallbackResult
    {
        private const byte SkipValue = 1;

        private const byte AbortValue = 2;

        private readonly byte _state;

        private ResetValueCallbackResult(object value, byte state = 0)
        {
            this.Value = value;
            this._state = state;
        }

        public object Value { get; }

        public bool Skip => this._state == SkipValue;

        public bool Abort => this._state == AbortValue;

        public static ResetValueCallbackResult ValueResult(object value) => new ResetValueCallbackResult(value);

        public static ResetValueCallbackResult SkipResult { get; } = new ResetValueCallbackResult(null, SkipValue);

        public static ResetValueCallbackResult AbortResult { get; } = new ResetValueCallbackResult(null, AbortValue);
    }
}
