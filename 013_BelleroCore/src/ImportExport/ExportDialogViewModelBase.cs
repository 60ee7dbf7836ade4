/*
 * Base view model for export dialogs that offers a delimiter choice (tab, plus comma when the
 * subclass allows it) and a file-type choice (.csv or .txt). Both choices are held as key/value
 * pairs: the key is the raw delimiter or extension and the value is the localized label. When OK
 * runs, the current selections and Destination are copied into a fresh ExportDialogContext before
 * the base dialog logic continues. Subclasses supply Browse and UpdateFileExtension, and they can
 * use the path helpers, which return an empty string instead of throwing.
 */
namespace Bellero.Core.ImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ApplicationServices;
    using Localization;

    public abstract class ExportDialogViewModelBase : DialogViewModelBase
    {
        /// <summary>
        /// Maps each extension, including its leading dot, to its display text; SelectedExtension
        /// holds one of these pairs.
        /// </summary>
        public Dictionary<string, string> Extensions { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Maps each delimiter character to its display text; the key is what reaches
        /// ExportDialogContext.Delimiter.
        /// </summary>
        public Dictionary<string, string> Delimiters { get; set; } = new Dictionary<string, string>();
 
        /// <summary>
        /// Passing false leaves tab as the only delimiter that can be chosen.
        /// </summary>
        protected ExportDialogViewModelBase(bool isCommaDelimiterSupported)
        {
            
            Delimiters.Add("\t", GetToLocalizedText("DLG_IMPORT_EXPORT_TAB"));
            if (isCommaDelimiterSupported)
            {
                Delimiters.Add(",", GetToLocalizedText("DLG_IMPORT_EXPORT_COMMA"));
            }
            Extensions.Add(".csv", GetToLocalizedText("DLG_IMPORT_EXPORT_CSV"));
            Extensions.Add(".txt", GetToLocalizedText("DLG_IMPORT_EXPORT_TXT"));
            // Each selection starts at the first entry its dictionary enumerates.
            SelectedDelimiter = Delimiters.First();
            // Assigns the field rather than the property, so the virtual UpdateFileExtension hook
            // is not run from the constructor.
            _selectedExtension = Extensions.First();
            BrowseCommand = new DelegateCommand(Browse);
            DialogContext = new ExportDialogContext();
        }

        #region Commands

        public DelegateCommand BrowseCommand { get; }

        #endregion

        #region Property

        private KeyValuePair<string, string> _selectedExtension;

        public KeyValuePair<string, string> SelectedExtension
        {
            get
            {
                return _selectedExtension;
            }
            set
            {
                _selectedExtension = value;
                // Lets a subclass change the extension on Destination whenever the user picks
                // another file type.
                UpdateFileExtension();
            }
        }

        public sealed override DialogContext DialogContext { get; protected set; }
        #endregion
        private string _destination;
        public string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                SetProperty(ref _destination, value);
                // OK availability depends on Destination, so the command is asked to check it
                // again after every change.
                OkCommand.InvalidateCanExecute();
            }
        }

        public KeyValuePair<string, string> SelectedDelimiter { get; set; }

        protected virtual void Browse(object obj)
        {
        }

        /// <summary>
        /// Returns the extension with its dot, for example ".csv" for "out.csv"; if the path cannot
        /// be parsed it returns an empty string.
        /// </summary>
        protected static string Extension(string path)
        {
            try
            {
                return System.IO.Path.GetExtension(path);
            }
            catch (Exception)
            {
                return "";
            }
        }       

        public virtual void UpdateFileExtension()
        {
          
        }

        private string GetToLocalizedText(string name)
        {
            return LocalizationTextProvider.Default.GetLocalizedText(
                    "Bellero.Main.Localization", name);
        }

        #region Helpers

        protected string GetDirectoryName(string path)
        {
            try
            {
                var dir = System.IO.Path.GetDirectoryName(path);
                // A bare root separator, such as the one returned for "\out.csv", is treated as
                // having no folder.
                if (dir == "\\")
                {
                    dir = "";
                }
                return dir;
            }
            catch (Exception)
            {
                return "";
            }
        }

        protected static string GetFileName(string path)
        {
            try
            {
                return System.IO.Path.GetFileName(path);
            }
            catch (Exception)
            {
                return "";
            }
        }

        protected override async Task<bool> ExecuteOkAsync(object obj)
        {
            // Stores the keys, not the display texts, so the caller receives for example "\t" and
            // ".csv".
            DialogContext = new ExportDialogContext
            {
                Delimiter = SelectedDelimiter.Key,
                Destination = Destination,
                Extension = SelectedExtension.Key
            };
            return await base.ExecuteOkAsync(obj);
        }

        #endregion
    }
}
