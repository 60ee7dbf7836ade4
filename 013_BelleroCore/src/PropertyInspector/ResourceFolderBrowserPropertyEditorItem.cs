using System;
using Bellero.Core.ApplicationServices;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a property item associated with a resource and asking for a folder path.
    /// Ex.: Epaper project location.
    /// </summary>
    public class ResourceFolderBrowserPropertyEditorItem : FolderBrowserPropertyEditorItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceFolderBrowserPropertyEditorItem"/> class.
        /// </summary>
        /// <param name="openFileDialogOptions">The dialog options.</param>
        /// <param name="editorContext">The property item context.</param>
        /// <exception cref="ArgumentNullException"><paramref name="openFileDialogOptions"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="editorContext"/> is <see langword="null" />.</exception>
        public ResourceFolderBrowserPropertyEditorItem( OpenFileDialogOptions openFileDialogOptions, PropertyEditorItemContext editorContext )
			: base( openFileDialogOptions, editorContext )
		{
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
				// Stored values are wrapped in a ResourceValue; the editor shows only its display
				// text, and anything else passes through unchanged.
				var resourceValue = base.Value as ResourceValue;
				return resourceValue != null ? resourceValue.DisplayValue : base.Value;
			}

			set
			{
				string newValue;
				// The result of the conversion is ignored; a value that cannot become a string
				// leaves newValue null or empty.
				PrimitiveValueConverter.TryConvertToString( value, out newValue );

				// Only a non-empty path is wrapped as a folder resource, so null, empty or
				// non-string input is stored as given.
				base.Value = string.IsNullOrEmpty( newValue ) ? value : new ResourceValue( newValue, null, ResourceType.Folder );
			}
		}

		#endregion Properties
	}
}
