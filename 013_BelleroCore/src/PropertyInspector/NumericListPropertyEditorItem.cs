using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a property item associated with a numeric list.
    /// The list count is shown at design time and the value can be adjusted between certain limits.
    /// </summary>
    public class NumericListPropertyEditorItem : ListPropertyEditorItem
    {
        /// <summary>
        /// Init new instance of the <see cref="NumericListPropertyEditorItem"/> class.
        /// </summary>
        /// <param name="editorContext">The property item context.</param>
        public NumericListPropertyEditorItem( PropertyEditorItemContext editorContext )
            : base( editorContext )
        {
            (int min, int max) = GetRange( editorContext );

            // The range is fixed at construction, so later changes to the validators do not apply
            // to this item.
            Min = min;
            Max = max;
        }

        #region Properties

        /// <summary>
        /// Gets the minimum numerical value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public override int Min { get; }

        /// <summary>
        /// Gets the maximum numerical value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public override int Max { get; }

        private (int, int) GetRange( PropertyEditorItemContext context )
        {
            int? min = null;
            int? max = null;
            var validators = context.GetPrimaryPropertyDefinition().ValidationInfo;
            // Only the first Range validator is used; any others are ignored.
            var parameters = validators.Where( v => string.Equals( v.Type, nameof( Validator.Range ) ) ).Select( v => v.Parameters ).FirstOrDefault();

            if ( parameters == null )
            {
                // Without a Range validator the list keeps the base range of 1 to 256.
                return (base.Min, base.Max);
            }

            // Only constant bounds are read; a bound given in any other form falls back to the
            // base limit.
            if ( parameters.TryGetValue( "Min", out var valueMin ) && valueMin?.Type == ValueInfoType.Constant )
            {
                min = PrimitiveValueConverter.TryConvertToNumber<int>( valueMin.Value );
            }

            if ( parameters.TryGetValue( "Max", out var valueMax ) && valueMax?.Type == ValueInfoType.Constant )
            {
                max = PrimitiveValueConverter.TryConvertToNumber<int>( valueMax.Value );
            }

            min = min ?? base.Min;
            max = max ?? base.Max;

            // Negative bounds are raised to 0, for example a range of -5 to 10 becomes 0 to 10.
            return (Math.Max(min.Value, 0), Math.Max(0, max.Value));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the property names that needs to be refreshed on changed.
        /// </summary>
        /// <param name="sourcePropertyItem">The source property item.</param>
        /// <returns>The property names that needs to be refreshed on changed.</returns>
        protected override IList<string> PreparePropertiesToRefreshOnChange( PropertyEditorItem sourcePropertyItem )
        {
            var propertyNames = base.PreparePropertiesToRefreshOnChange( sourcePropertyItem );
            var listItem = sourcePropertyItem.Cast<NumericListPropertyEditorItem>();

            if ( this.Min != listItem.Min )
            {
                // The range is per item, so the spin control must re-read it when the source item
                // has different limits.
                propertyNames.Add( "Min" );
            }

            if ( this.Max != listItem.Max )
            {
                propertyNames.Add( "Max" );
            }

            return propertyNames;
        }

        #endregion  Private Method
    }
}
