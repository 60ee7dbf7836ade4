using System;
using Bellero.Core.TabManagement;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Represents a property item associated with a list where the list count is shown at design time.
	/// </summary>
	public class ListPropertyEditorItem : PropertyEditorItemWithChildren
	{
		/// <summary>
		/// The minimum number of items that can be added to the list.
		/// </summary>
		private const int MinItems = 1;

		/// <summary>
		/// The maximum number of items that can be added to the list.
		/// </summary>
		private const int MaxItems = 256;

		/// <summary>
		/// Holds the count before the last change so RevertValue can restore it; null when there is
		/// nothing to revert.
		/// </summary>
		private int? _previousValue;

		/// <summary>
		/// Gets or sets a value indicating whether the source is a single element struct host
		/// </summary>
		public bool IsSingleStructElementHost { get; set; }

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>
		/// The count.
		/// </value>
		public virtual int? Count
		{
			get
			{
				var value = Context.Value;
				// A non-int value, such as a mixed selection or binding, shows no count.
				if ( !( value is int count ) )
				{
					return null;
				}

				return count;
			}

			set
			{
				// Nothing changes when the current value is not an int, so a count cannot be set
				// over a mixed selection.
				if ( !value.HasValue || !( Context.Value is int currentValue ) )
				{
					return;
				}

				var newValue = value.Value;
				if ( newValue == currentValue )
				{
					return;
				}

				// Out-of-range counts are dropped silently; the finally below is not reached, so
				// the editor is not refreshed either.
				if ( newValue < Min || newValue > Max )
				{
					return;
				}

				if ( !IsValidCount( newValue ) )
				{
					return;
				}

				try
				{
					// Recorded before the write so a failed command can be undone with
					// RevertValue.
					_previousValue = currentValue;

					// The context is updated before the command so the editor shows the new count
					// while the patch is applied.
					Context.Value = value;

					var applyPatchParams = ApplyPatchParamsBase.CreateListCountChangeParams( Context.PropertyObjects, Context.FullName, newValue );
					PropertyItemCommands.ChangeListCountCommand.Execute( applyPatchParams );
				}
				finally
				{
					// Raised even when the command throws, so the editor re-reads the count in the
					// context.
					OnPropertyChanged( nameof( this.Count ) );
				}
			}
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
				return Count;
			}

			set
			{
				if ( value is int count )
				{
					Count = count;
				}
			}
		}

		/// <summary>
		/// Gets the minimum numerical value.
		/// </summary>
		/// <value>
		/// The minimum value.
		/// </value>
		public virtual int Min => MinItems;

		/// <summary>
		/// Gets the maximum numerical value.
		/// </summary>
		/// <value>
		/// The maximum value.
		/// </value>
		public virtual int Max => MaxItems;

		/// <summary>
		/// Init new instance of the <see cref="ListPropertyEditorItem"/> class.
		/// </summary>
		/// <param name="editorContext">The property item context.</param>
		public ListPropertyEditorItem( PropertyEditorItemContext editorContext )
			: base( editorContext )
		{
		}

		/// <summary>
		/// Determines whether the specified item count is valid.
		/// </summary>
		/// <param name="newCount">The new count.</param>
		/// <returns>true if the count is valid, false otherwise</returns>
		protected virtual bool IsValidCount( int newCount )
		{
			return true;
		}

		#region Methods

		/// <summary>
		/// Copies the required properties from the specified source to this instance.
		/// </summary>
		/// <param name="sourcePropertyItem">The source.</param>
		/// <param name="oldContext">The old context.</param>
		protected override void CopyPropertiesFromOverride( PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext )
		{
			oldContext.ThrowIfNull( nameof( oldContext ) );

			base.CopyPropertiesFromOverride( sourcePropertyItem, oldContext );

			// A new context makes the old revert value meaningless, so it is discarded.
			_previousValue = null;

			// Notifications are only raised when the copied count differs from the old one.
			if ( Equals( oldContext.Value, Count ) )
			{
				return;
			}

			OnPropertyChanged( nameof( ListPropertyEditorItem.Count ) );
			OnPropertyChanged( nameof( PropertyEditorItem.Value ) );
		}

		/// <summary>
		/// Revert the value
		/// </summary>
		public override void RevertValue()
		{
			// Restores only when the value really changed; with no recorded value this writes null
			// back.
			if ( !Equals( _previousValue, Context.Value ) )
			{
				Context.Value = _previousValue;
				RefreshValue();
			}

			_previousValue = null;
		}

		#endregion Methods
	}
}
