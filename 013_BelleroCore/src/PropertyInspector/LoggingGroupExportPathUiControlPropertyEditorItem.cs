using System.Threading.Tasks;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a property item that will be displayed as the logging group export parh ui control.
    /// </summary>
    public class LoggingGroupExportPathUiControlPropertyEditorItem : SingleValuePropertyEditorItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingGroupExportPathUiControlPropertyEditorItem"/> class.
        /// </summary>
        /// <param name="editorContext">The property item context.</param>
        public LoggingGroupExportPathUiControlPropertyEditorItem( PropertyEditorItemContext editorContext )
            : base( editorContext )
        {
        }

        /// <summary>
        /// Gets a value indicating whether the value of the <see cref="T:PropertyEditorItem" /> is the default one.
        /// </summary>
        /// <value>
        /// <c>true</c> if the value of the <see cref="T:PropertyEditorItem" /> is the default one; otherwise <c>false</c>.
        /// </value>
        public override bool IsValueDefault
        {
            get
            {
                // A default is only defined for a single selected object, so a multi-selection
                // never counts as default.
                return Context.PropertyObjects.Count == 1 && Equals( this.Value, GetExportDataFolderOrFileName( Context.PropertyObjects[0] ) );
            }
        }

        /// <summary>
        /// Resets the value to default.
        /// </summary>
        protected override Task ResetToDefaultOverrideAsync()
        {
            // Each object is reset to its own name, so several objects get different values.
            return ResetAsync( obj => ResetValueCallbackResult.ValueResult( GetExportDataFolderOrFileName( obj ) ) );
        }

        private string GetExportDataFolderOrFileName( PropertyObject propertyObject )
        {
            // Only the folder name gets a leading backslash, for example object "Log1" gives
            // "\Log1".
            if ( Equals( this.FullName, "ExportData.FolderName" ) )
            {
                return "\\" + propertyObject.Name;
            }

            return propertyObject.Name;
        }

        /// <summary>
        /// Copies the required properties from the specified source to this instance.
        /// </summary>
        /// <param name="sourcePropertyItem">The source.</param>
        /// <param name="oldContext">The old context.</param>
        protected override void CopyPropertiesFromOverride( PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext )
        {
            base.CopyPropertiesFromOverride( sourcePropertyItem, oldContext );

            OnPropertyChanged( nameof( LoggingGroupExportPathUiControlPropertyEditorItem.IsValueDefault ) );
        }
    }
}
