/*
 * Dimension editor whose watermark shows the actual size shared by all edited objects, taken from
 * its DimensionPropertyEditorItemContext. Value changes, refreshes and copies all raise
 * CurrentValue and Watermark, so the hint stays in step with the edited value.
 */
using Bellero.Shared.Extensions;
using System;

namespace Bellero.Core.PropertyInspector
{
    public class DimensionPropertyEditorItem : SingleValuePropertyEditorItem
    {
        public DimensionPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {}

        public int? CurrentValue => Context.Cast<DimensionPropertyEditorItemContext>().ActualSize;

        public override Object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                OnPropertyChanged(nameof(CurrentValue));
                OnPropertyChanged(nameof(Watermark));
            }
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // A change announced by the base as "Value" also refreshes the watermark; other
            // property names pass straight through.
            if (e.PropertyName == "Value")
            {
                OnPropertyChanged(nameof(Watermark));
            }
            base.OnPropertyChanged(e);
        }

        public override Object DefaultValue
        {
            get
            {
                // The default is the smallest actual size among the edited objects.
                return Context.Cast<DimensionPropertyEditorItemContext>().MinActualSize;
            }
        }

        /// <summary>
        /// A shared actual size of 120 shows "(120)"; differing sizes give null and no watermark.
        /// </summary>
        public object Watermark => CurrentValue.HasValue ? $"({CurrentValue})" : null;

        public override void RefreshValue()
        {
            OnPropertyChanged(nameof(CurrentValue));
            OnPropertyChanged(nameof(Watermark));
            base.RefreshValue();
        }

        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);
            OnPropertyChanged(nameof(CurrentValue));
            OnPropertyChanged(nameof(Watermark));
        }
    }
}
