/*
 * Base view model for import dialogs. The import options passed in decide which of the Add, Create
 * and Replace radio choices are shown, and the object type decides which localized label each
 * choice gets. Source holds the chosen path, and every change to it makes the OK command check
 * again whether it can run. On OK the chosen mode and Source are packed into a new
 * ImportDialogContext. Subclasses provide Browse and the OK condition, either for a single file or
 * for a folder.
 */
namespace Bellero.Core.ImportExport
{
    using System;
    using System.Collections.Generic;
    using Annotations;
    using ApplicationServices;
    using Domain.Core.Common;
    using Domain.Core.ImportExport;
    using Localization;

    public abstract class ImportDialogViewModelBase : DialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// Add is the starting mode, so an import with no other choice still resolves to
        /// ImportOption.AddToExisting.
        /// </summary>
        private bool _isAdd = true;
        private bool _isCreate;
        private bool _isReplace;
        private string _source;
        private readonly ObjectType _importObjectType;
        /// <summary>
        /// Per-type overrides of the option label keys; only RecipeGroup has entries, and any other
        /// type uses the generic key.
        /// </summary>
        private static readonly IDictionary<ObjectType, string> AddToExistingTexts = new Dictionary<ObjectType, string>
        {
            [ObjectType.RecipeGroup] = ImportExportLocalizationKeys.AddToExistingRecipes
        };
        private static readonly IDictionary<ObjectType, string> ReplaceExistingTexts = new Dictionary<ObjectType, string>
        {
            [ObjectType.RecipeGroup] = ImportExportLocalizationKeys.ReplaceExistingRecipes
        };
        private static readonly IDictionary<ObjectType, string> CreateTexts = new Dictionary<ObjectType, string>
        {
            [ObjectType.RecipeGroup] = ImportExportLocalizationKeys.CreateRecipeGroup
        };
        #endregion

        #region Constructors

        protected ImportDialogViewModelBase([NotNull] ImportInfoParams importInfo)
        {
            if (importInfo is null)
            {
                throw new ArgumentNullException(nameof(importInfo));
            }

            // ImportOption is used as flags, so any combination of the three choices can be shown
            // at once.
            IsShowAddMode = importInfo.ImportOption.HasFlag(ImportOption.AddToExisting);
            IsShowCreateMode = importInfo.ImportOption.HasFlag(ImportOption.Create);
            IsShowReplaceMode = importInfo.ImportOption.HasFlag(ImportOption.ReplaceExisting);
            _importObjectType = importInfo.ObjectType;
            BrowseCommand = new DelegateCommand(Browse);
            DialogContext = new ImportDialogContext();
            // Source starts at the remembered initial folder, so OK works at once only where the
            // subclass accepts a folder.
            Source = DefaultFolderPath.GetInitialFolderPath();
        }

        #endregion

        #region Properties

        public bool IsShowAddMode { get; set; }

        public bool IsShowCreateMode { get; set; }

        public bool IsShowReplaceMode { get; set; }

        public DelegateCommand BrowseCommand { get; }

        public bool IsAdd
        {
            get { return _isAdd; }
            set { SetProperty(ref _isAdd, value); }
        }

        public bool IsCreate
        {
            get { return _isCreate; }
            set { SetProperty(ref _isCreate, value); }
        }

        public bool IsReplace
        {
            get { return _isReplace; }
            set { SetProperty(ref _isReplace, value); }
        }

        public string Source
        {
            get { return _source; }
            set
            {
                SetProperty(ref _source, value);
                // Subclasses base CanExecuteOkCommand on Source, so the OK command must be told to
                // check it again.
                OkCommand.InvalidateCanExecute();
            }
        }

        public string AddToExistingText
        {
            get
            {
                // The label key is the type-specific one if present, otherwise the generic key;
                // for RecipeGroup this gives DLG_IMPORT_EXPORT_TEXT_ADD_RECIPE.
                return LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization",
                    AddToExistingTexts.TryGetValue(_importObjectType, out string value)
                        ? value
                        : ImportExportLocalizationKeys.AddToExisting);
            }
        }

        public string ReplaceExistingText
        {
            get
            {
                return LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization",
                    ReplaceExistingTexts.TryGetValue(_importObjectType, out string value)
                        ? value
                        : ImportExportLocalizationKeys.ReplaceExisting);
            }
        }

        public string CreateText
        {
            get
            {
                return LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization",
                    CreateTexts.TryGetValue(_importObjectType, out string value)
                        ? value
                        : ImportExportLocalizationKeys.Create);
            }
        }

        public sealed override DialogContext DialogContext { get; protected set; }
        #endregion

        #region Methods

        #region Helpers

        /// <summary>
        /// Any exception while checking is reported as false, so a malformed path simply disables
        /// OK.
        /// </summary>
        public static bool DirectoryExists(string path)
        {
            try
            {
                return System.IO.Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Overrides

        protected override async System.Threading.Tasks.Task<bool> ExecuteOkAsync(object obj)
        {
            // The flags are checked in order, so Create wins over Replace, and Replace wins over
            // Add; with both IsReplace and IsCreate set, the result is Create.
            var option = ImportOption.AddToExisting;
            if (IsReplace)
            {
                option = ImportOption.ReplaceExisting;
            }

            if (IsCreate)
            {
                option = ImportOption.Create;
            }

            DialogContext = new ImportDialogContext
            {
                Destination = Source,
                ImportOption = option
            };
            // Completes with true directly, without calling base.ExecuteOkAsync.
            return await System.Threading.Tasks.Task.FromResult(true);
        }

        #endregion

        #region Abstracts

        /// <summary>
        /// Implementations are expected to set Source from the user's pick.
        /// </summary>
        protected abstract void Browse(object obj);

        #endregion

        #endregion
    }
}
