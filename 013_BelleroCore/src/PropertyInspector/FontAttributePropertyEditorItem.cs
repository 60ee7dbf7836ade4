using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Represents a constant font attribute property editor item.
	/// </summary>
	public class FontAttributePropertyEditorItem : StructPropertyEditorItem
	{
		#region Constants

		/// <summary>
		/// The Bold property's name
		/// </summary>
		public const string BoldPropertyPath = "Bold";
		/// <summary>
		/// The Italic property's name
		/// </summary>
		public const string ItalicPropertyPath = "Italic";
		/// <summary>
		/// The Underline property's name
		/// </summary>
		public const string UnderlinePropertyPath = "Underline";
		/// <summary>
		/// The Shadow property's name
		/// </summary>
		public const string ShadowPropertyPath = "Shadow";
		/// <summary>
		/// The ShadowEnabled property's name
		/// </summary>
		public const string ShadowEnabledPropertyPath = "Enabled";

		#endregion Constants


		/// <summary>
		/// Initializes a new instance of the <see cref="FontAttributePropertyEditorItem" /> class.
		/// </summary>
		/// <param name="editorContext">The property item context.</param>
		public FontAttributePropertyEditorItem( FontAttributePropertyEditorItemContext editorContext )
			: base( editorContext )
		{
		}


		#region Properties

		/// <summary>
		/// The constructor only accepts a FontAttributePropertyEditorItemContext, so this cast
		/// matches the context passed in.
		/// </summary>
		private FontAttributePropertyEditorItemContext FontContext => Context.Cast<FontAttributePropertyEditorItemContext>();

		/// <summary>
		/// Gets or sets a value indicating whether the value of the property is equal with the bold property.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value of the property is equal with the bold property otherwise, <c>false</c>.
		/// </value>
		public bool IsBold
		{
			get
			{
				return FontContext.IsBold;
			}

			set
			{
				// The context is updated first so the getter reflects the new state before the
				// asynchronous model write completes.
				FontContext.IsBold = value;

				// The write targets the Bold sub-property, for example "Font" becomes the path of
				// Font plus Bold, not the whole font struct.
				var propertyFullName = PropertyExtensions.AppendPropertyName( FullName, BoldPropertyPath );
				// The returned task is not awaited; the notifications below fire before the model
				// has applied the value.
				SetValueLocalAsync( propertyFullName, value );
				OnPropertyChanged( nameof( IsBold ) );
				// Changing any attribute can change whether the whole font equals its default, so
				// IsValueDefault is re-raised each time.
				OnPropertyChanged( nameof( IsValueDefault ) );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value of the property is equal with the italic property.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value of the property is equal with the italic property otherwise, <c>false</c>.
		/// </value>
		public bool IsItalic
		{
			get
			{
				return FontContext.IsItalic;
			}

			set
			{
				FontContext.IsItalic = value;

				var propertyFullName = PropertyExtensions.AppendPropertyName( FullName, ItalicPropertyPath );
				SetValueLocalAsync( propertyFullName, value );
				OnPropertyChanged( nameof( IsItalic ) );
				OnPropertyChanged( nameof( IsValueDefault ) );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value of the property is equal with the underline property.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value of the property is equal with the underline property otherwise, <c>false</c>.
		/// </value>
		public bool IsUnderlined
		{
			get
			{
				return FontContext.IsUnderlined;
			}

			set
			{
				FontContext.IsUnderlined = value;

				var propertyFullName = PropertyExtensions.AppendPropertyName( FullName, UnderlinePropertyPath );
				SetValueLocalAsync( propertyFullName, value );
				OnPropertyChanged( nameof( IsUnderlined ) );
				OnPropertyChanged( nameof( IsValueDefault ) );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value of the property has a drop shadow effect.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value of the property has a drop shadow effect otherwise, <c>false</c>.
		/// </value>
		public bool HasShadow
		{
			get
			{
				return FontContext.IsShadowEnabled;
			}

			set
			{
				FontContext.IsShadowEnabled = value;

				// Shadow is a nested struct, so the path has three parts: full name, Shadow, then
				// Enabled.
				var propertyFullName = new[] { FullName, ShadowPropertyPath, ShadowEnabledPropertyPath }.CombinePropertyNames();
				SetValueLocalAsync( propertyFullName, value );
				OnPropertyChanged( nameof( HasShadow ) );
				OnPropertyChanged( nameof( IsValueDefault ) );
			}
		}

		/// <summary>
		/// Gets a value indicating whether the ellipsis is shown.
		/// </summary>
		/// <value>
		/// <c>true</c> if the ellipsis is shown; otherwise, <c>false</c>.
		/// </value>
		public override bool CanShowResetToDefault
		{
			get
			{
				// The reset entry is always offered; whether it is enabled is decided by
				// CanResetToDefault.
				return true;
			}
		}

		#endregion Properties


		#region Protected Methods

		/// <summary>
		/// Determines whether this structure can be reset to the default value.
		/// </summary>
		/// <returns><c>true</c> if the selected object can be reset to the default value; otherwise, <c>false</c>.</returns>
		public override bool CanResetToDefault()
		{
			return !IsValueDefault;
		}

		#endregion Protected Methods


		#region Private Methods

		private Task SetValueLocalAsync( string propertyFullName, object value )
		{
			return PropertyItemCommands.SetValueAsync( this, propertyFullName, value );
		}

		#endregion  Private Methods


		#region Private Method

		/// <summary>
		/// Copies the required properties from the specified source to this instance.
		/// </summary>
		/// <param name="sourcePropertyItem">The source.</param>
		/// <param name="oldContext">The old context.</param>
		protected override void CopyPropertiesFromOverride( PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext )
		{
			base.CopyPropertiesFromOverride( sourcePropertyItem, oldContext );

			// The source must be the same item type; the cast is expected to fail otherwise.
			var source =  sourcePropertyItem.Cast<FontAttributePropertyEditorItem>();

			// Flags are copied into the context without writing to the model, since the source
			// already reflects the model state.
			FontContext.IsBold = source.IsBold;
			FontContext.IsItalic = source.IsItalic;
			FontContext.IsUnderlined = source.IsUnderlined;
			FontContext.IsShadowEnabled = source.HasShadow;
		}

		/// <summary>
		/// Gets the property names that needs to be refreshed on changed.
		/// </summary>
		/// <param name="sourcePropertyItem">The source property item.</param>
		/// <returns>The property names that needs to be refreshed on changed.</returns>
		protected override IList<string> PreparePropertiesToRefreshOnChange( PropertyEditorItem sourcePropertyItem )
		{
			var propertyNames = base.PreparePropertiesToRefreshOnChange( sourcePropertyItem );
			var fontItem = sourcePropertyItem.Cast<FontAttributePropertyEditorItem>();

			// Only attributes that differ from the source are queued, so unchanged checkboxes are
			// not refreshed.
			if ( IsBold != fontItem.IsBold )
			{
				propertyNames.Add( "IsBold" );
			}

			if ( IsItalic != fontItem.IsItalic )
			{
				propertyNames.Add( "IsItalic" );
			}

			if ( IsUnderlined != fontItem.IsUnderlined )
			{
				propertyNames.Add( "IsUnderlined" );
			}

			if ( HasShadow != fontItem.HasShadow )
			{
				propertyNames.Add( "HasShadow" );
			}

			return propertyNames;
		}

		#endregion  Private Method


		#region Public Methods

		/// <summary>
		/// Refresh the value information in 'lazy' mode.
		/// </summary>
		public override void RefreshValue()
		{
			base.RefreshValue();
			// The base refresh does not notify the attribute properties, so they are raised here
			// so the checkboxes follow the model.
			RefreshProperties();
		}

		/// <summary>
		/// Resets the value to default.
        /// </summary>
        protected override Task ResetToDefaultOverrideAsync()
		{
			// Writing null to the whole font property resets every attribute at once rather than
			// one sub-property at a time.
			return PropertyItemCommands.SetValueAsync( this, null );
		}

		private void RefreshProperties()
		{
			OnPropertyChanged( nameof( IsBold ) );
			OnPropertyChanged( nameof( IsItalic ) );
			OnPropertyChanged( nameof( IsUnderlined ) );
			OnPropertyChanged( nameof( HasShadow ) );
			OnPropertyChanged( nameof( IsExpanded ) );
			OnPropertyChanged( nameof( CanExpand ) );
		}

		#endregion Public Methods
	}
}
