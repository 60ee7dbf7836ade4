using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a property item associated with the Transparency property of an object.
    /// </summary>
    public class ObjectTransparencyPropertyEditorItem : NumericSingleValuePropertyEditorItem
    {
        /// <summary>
        /// Calls that come within the binding delay replace each other, so only the last one runs
        /// at Loaded priority.
        /// </summary>
        private readonly DelayedMethodInvoker _transparencyValueChangeInvoker = new DelayedMethodInvoker( PropertyEditorItem.BindingDelay, DispatcherPriority.Loaded );
        /// <summary>
        /// Holds each object's value from before the first change of a drag; null when no drag is
        /// pending.
        /// </summary>
        private Dictionary<Guid, int> _oldTransparencyValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTransparencyPropertyEditorItem"/> class.
        /// </summary>
        /// <param name="editorContext">The property item context.</param>
        public ObjectTransparencyPropertyEditorItem( PropertyEditorItemContext editorContext )
            : base( editorContext, false )
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override object Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                var bindingValue = value as BindingValue;
                var internalValue = bindingValue != null ? bindingValue.FallbackValue : value;
                // The value is previewed on the objects at once; a value that is not an int is not
                // previewed.
                if ( !internalValue.TryConvert( out int transparencyValue ) )
                {
                    return;
                }

                SetValueInternally( transparencyValue );
                // The setter is called repeatedly while the slider is dragged or the up/down buttons are held.
                // In order to report only the final value, value changes are sent to the model once the user stopped moving the slider.

                _transparencyValueChangeInvoker.InvokeDelayed( () =>
                {
                    // Old values are restored before the command so the model records the change
                    // from the original value, not from the last preview.
                    if ( _oldTransparencyValues != null )
                    {
                        foreach ( var propertyObject in Context.PropertyObjects )
                        {
                            if ( _oldTransparencyValues.TryGetValue( propertyObject.UniqueId, out var oldTransparencyValue ) )
                            {
                                propertyObject.SetValue( Context.FullName, oldTransparencyValue );
                            }
                        }

                        _oldTransparencyValues = null;
                    }

                    // Only values that converted to an int reach this point; a bound value is sent
                    // to the model as given, any other as that int.
                    PropertyItemCommands.SetValueAsync( this, Context.FullName, (object)bindingValue ?? transparencyValue );
                } );
            }
        }

        private void SetValueInternally( int transparencyValue )
        {
            // Recorded so the base item can refer to the value before this change.
            PreviousValue = Context.Value;
            Context.Value = transparencyValue;

            var oldTransparencyValues = new Dictionary<Guid, int>( Context.PropertyObjects.Count );

            foreach ( var propertyObject in Context.PropertyObjects )
            {
                // Old values are captured only on the first change of a drag, so later previews do
                // not overwrite the originals.
                if ( _oldTransparencyValues == null )
                {
                    // A value that cannot convert counts as 0 when it is restored.
                    int oldTransparencyValue = propertyObject.GetValue( Context.FullName ).TryConvert( out int tmp ) ? tmp : 0;
                    oldTransparencyValues.Add( propertyObject.UniqueId, oldTransparencyValue );
                }

                propertyObject.SetValue( Context.FullName, transparencyValue );
            }

            if ( _oldTransparencyValues == null )
            {
                _oldTransparencyValues = oldTransparencyValues;
            }

            // Refreshes the editor so it shows the previewed value at once.
            RefreshValue();
        }
    }
}
