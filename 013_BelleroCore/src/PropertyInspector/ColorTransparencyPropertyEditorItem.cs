/*
 * Edits an integer transparency value on one or more property objects, showing each change at once
 * and committing it later. The setter converts the incoming value and writes it straight to every
 * object through SetValueInternally, which also records each object's value from before the first
 * write. A deferred callback then puts those recorded values back and sends the original incoming
 * value through PropertyItemCommands. The overlay color comes from the parent
 * ColorPropertyEditorItem, and each refresh also refreshes that parent.
 */
using Bellero.Core.Controls;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;

namespace Bellero.Core.PropertyInspector
{
    public class ColorTransparencyPropertyEditorItem : SingleValuePropertyEditorItem
    {
        #region Fields

        /// <summary>
        /// Runs the commit callback later at Loaded dispatcher priority, after the direct preview
        /// writes.
        /// </summary>
        private readonly DelayedMethodInvoker _transparencyValueChangeInvoker = new DelayedMethodInvoker(BindingDelay, DispatcherPriority.Loaded);
        /// <summary>
        /// Values keyed by object id, recorded on the first preview write and cleared by the commit
        /// callback. While this is set, later preview writes leave it alone, so it always holds the
        /// values from before the first write.
        /// </summary>
        private Dictionary<Guid, int> _oldTransparencyValues;
        #endregion

        /// <summary>
        /// Falls back to a new transparent ColorElement when the parent is not a
        /// ColorPropertyEditorItem.
        /// </summary>
        private ColorElement ColorElement => (Parent as ColorPropertyEditorItem)?.ColorElement ?? new ColorElement(Colors.Transparent);

        public Color OverlayColor => ColorElement.Color;

        public ColorTransparencyPropertyEditorItem(PropertyEditorItemContext editorContext) : base(editorContext)
        {}

        public override Object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // A BindingValue is previewed through its fallback: a binding whose fallback is 50
                // writes 50 to every object, while the commit below still sends the binding
                // itself. Values that don't convert to int skip the preview but are still
                // committed.
                if (PrimitiveValueConverter.TryConvert(value is BindingValue val ? val.FallbackValue : value, out int transparencyValue))
                {
                    SetValueInternally(transparencyValue);
                }

                _transparencyValueChangeInvoker.InvokeDelayed(delegate
                {
                    // Restoring the recorded values first lets the command apply the change
                    // against the pre-edit values instead of the previewed ones.
                    if (_oldTransparencyValues != null)
                    {
                        foreach (var propertyObject in Context.PropertyObjects)
                        {
                            if (_oldTransparencyValues.TryGetValue(propertyObject.UniqueId, out int oldTransparencyValue))
                            {
                                propertyObject.SetValue(Context.FullName, oldTransparencyValue);
                            }
                        }
                        _oldTransparencyValues = null;
                    }
                    PropertyItemCommands.SetValueAsync(this, Context.FullName, value);
                });
            }
        }

        private void SetValueInternally(int transparencyValue)
        {
            PreviousValue = Context.Value;
            Context.Value = transparencyValue;
            var oldValues = new Dictionary<Guid, int>(Context.PropertyObjects.Count);
            foreach (var propertyObject in Context.PropertyObjects)
            {
                if (_oldTransparencyValues == null)
                {
                    // Values that don't convert to int are recorded as 0.
                    var oldValue = PrimitiveValueConverter.TryConvert(propertyObject.GetValue(Context.FullName), out int val) ? val : 0;
                    oldValues.Add(propertyObject.UniqueId, oldValue);
                }

                propertyObject.SetValue(Context.FullName, transparencyValue);
            }
            if (_oldTransparencyValues == null)
            {
                _oldTransparencyValues = oldValues;
            }
            RefreshValue();
        }

        public override void RefreshValue()
        {
            base.RefreshValue();
            Refresh();
            Parent?.RefreshValue();
        }

        public void Refresh()
        {
            OnPropertyChanged(nameof(OverlayColor));
        }

        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);
            Refresh();
            Parent?.RefreshValue();
        }
    }
}
