using System;
using Bellero.Core.ApplicationServices;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Enables to browse for an image file.
	/// </summary>
	public class ImageBrowserPropertyEditorItem : FileBrowserPropertyEditorItem
	{
		/// <summary>
		/// The image filter
		/// </summary>
		/// <remarks>
		/// For now only PNG files are supported.
		/// </remarks>
		public static readonly string ImageFilter = "Image Files (*.png)|*.png";

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageBrowserPropertyEditorItem" /> class.
		/// </summary>
		/// <param name="openFileDialogOptions">The dialog options.</param>
		/// <param name="editorContext">The property item context.</param>
		public ImageBrowserPropertyEditorItem( OpenFileDialogOptions openFileDialogOptions, PropertyEditorItemContext editorContext )
			: base( openFileDialogOptions, editorContext )
		{
			// The base constructor runs first, so this check only protects the filter assignment
			// below.
			if ( openFileDialogOptions == null )
			{
				throw new ArgumentNullException( "openFileDialogOptions" );
			}

			// The caller's options object is changed, so any filter it carried is replaced by the
			// PNG filter.
			openFileDialogOptions.Filter = ImageFilter;
		}

		#region Properties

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
				var resourceValue = base.Value as ResourceValue;
				return resourceValue != null ? resourceValue.DisplayValue : base.Value;
			}

			set
			{
				// Null is ignored, so the image cannot be cleared by setting null; an empty string
				// clears it.
				if ( value == null )
				{
					return;
				}

				PrimitiveValueConverter.TryConvertToString( value, out string newValue );
				// A non-empty path is wrapped as an image-file resource; anything else is stored
				// unchanged.
				base.Value = string.IsNullOrEmpty( newValue ) ? value : new ResourceValue( newValue, null, ResourceType.ImageFile );
			}
		}

		#endregion Properties

		#region Protected Methods

		/// <summary>
		/// Determines whether the two specified objects are equals.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <returns><c>true</c> if the two specified objects are equals; otherwise, <c>false</c>.</returns>
		protected override bool IsValueEquals( object oldValue, object newValue )
		{
			// Never reporting equality makes re-selecting the same path still apply, for example
			// after the file on disk changed.
			return false;
		}

		/// <summary>
		/// Determines whether the specified value is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		///   <c>true</c> if the specified value is valid; otherwise, <c>false</c>.
		/// </returns>
		protected override bool IsValidValue( object value )
		{
			var valueToValidate = value;
			var resourceValue = value as ResourceValue;
			if (resourceValue != null)
			{
				valueToValidate = resourceValue.DisplayValue;
			}

			var stringValue = valueToValidate?.ToString();
			if ( stringValue == null )
			{
				return false;
			}

			// An empty string is accepted so the image can be cleared; any other text must name a
			// PNG image.
			return stringValue.Length == 0 || ImageValidator.IsPngImage( stringValue );
		}

		#endregion Protected Methods
	}
}
