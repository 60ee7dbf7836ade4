/*
 * Generates master screens for parents whose folders hold nested master screens. For each parent
 * entry, GenerateAsync loads the parent, clones it, collects the master screens one folder level
 * below the parent's folder, and passes them to GenerateMasterScreensAsync. That method loads and
 * clones each child. It merges the child into the parent when both are Icon or both are Left, and
 * passes Slide children to the slide helper alone. It then generates the child into its own
 * folder. The recorded matches become one trigger on the parent, and the parent is generated last
 * so its output includes those changes.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Bellero.Shared;

    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.ScreenDesign;

    internal class MasterScreensGenerator : ComponentCodeGenerator
    {
        /// <summary>
        /// Parent entries to process; each needs a Parent folder, because its Children are walked
        /// to find nested master screens.
        /// </summary>
        private readonly IList<ScreenObjectInfoBase> _parentMasterScreenCollection;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly IScreenDesignService _screenDesignService;
        /// <summary>
        /// May be null; it is passed unchanged to every MasterScreenGenerator this class creates.
        /// </summary>
        private readonly string _screensOutputPath;
        private readonly IServiceFactory _serviceFactory;
        private readonly CodeGenerationContext _codeGenerationContext;

        public MasterScreensGenerator(
            IList<ScreenObjectInfoBase> parentMasterScreenCollection,
            string screensOutputPath,
            IScreenDesignService screenDesignService,
            IPropertyObjectFactory propertyObjectFactory,
            IServiceFactory serviceFactory,
            CodeGenerationContext context)
        {
            this._parentMasterScreenCollection = parentMasterScreenCollection ?? throw new ArgumentNullException(nameof(parentMasterScreenCollection));
            // A null path is accepted and leaves the field at its default null, while the other
            // dependencies throw ArgumentNullException.
            if (screensOutputPath != null)
            {
                this._screensOutputPath = screensOutputPath;
            }

            this._screenDesignService = screenDesignService ?? throw new ArgumentNullException(nameof(screenDesignService));
            this._propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            this._serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            this._codeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // Progress is reported once for the whole collection, not once per parent screen.
            this._codeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_MASTERSCREENS"));

            foreach (var screenInfo in this._parentMasterScreenCollection)
            {
                // Parents are loaded and generated one at a time, since each await finishes before
                // the next entry starts.
                PropertyObject screen = await this.GetMasterScreenAsync(screenInfo.UniqueId, cancellationToken).ConfigureAwait(false);
                // Throws InvalidOperationException when the loaded object is not a MasterScreen,
                // which stops the whole run.
                MasterScreen screenCopy = this.GetClonedMasterScreen(screen, screenInfo);

                // Only folders directly under the parent folder are searched, one level deep, and
                // only their master screens are kept; folders are taken in Order, and items outside
                // folders are ignored.
                IEnumerable<ScreenObjectInfoBase> viewInfos = screenInfo.Parent.Children.OrderBy(x => x.Order)
                    .OfType<ScreenFolderInfo>().SelectMany(x => x.Children).Where(x => x.ObjectType == ObjectType.MasterScreen);

                // The parent is generated into its own folder's Id, while each child uses the Id
                // of the folder that holds it.
                await this.GenerateMasterScreensAsync(screenCopy, screenInfo.Parent.Id, viewInfos, cancellationToken).ConfigureAwait(false);
            }

            // Success is returned without condition, so any failure reaches the caller only as an
            // exception.
            return GenerationOutput.Success;
        }

        private MasterScreen GetClonedMasterScreen(PropertyObject screen, ScreenObjectInfoBase screenInfo)
        {
            // The type pattern is also false for null, so a screen the service cannot find raises
            // the same exception.
            if (!(screen is MasterScreen masterScreen))
            {
                throw Exceptions.InvalidOperation($"MasterScreen not found with {screenInfo.UniqueId} id ");
            }

            // Later steps merge into, add triggers to, and generate the screen returned here, not
            // the one the service returned.
            return NavigationGeneratorHelper.GetClonedMasterScreenWithSystemOperationAndExpression(this._propertyObjectFactory, masterScreen);
        }

        private Task<PropertyObject> GetMasterScreenAsync(Guid uniqueId, CancellationToken token)
        {
            return this._screenDesignService.GetScreenAsync(uniqueId, token);
        }

        private async Task GenerateMasterScreensAsync(
            MasterScreen parentMasterScreen,
            int parentFolderId,
            IEnumerable<ScreenObjectInfoBase> childMasterScreenInfo,
            CancellationToken cancellationToken)
        {
            // Maps each merged child's UniqueId to its folder Id; Add throws ArgumentException if
            // the same child id is matched twice.
            var idsWithCommonType = new Dictionary<Guid, int>();
            foreach (ScreenObjectInfoBase child in childMasterScreenInfo)
            {
                PropertyObject masterScreen = await this.GetMasterScreenAsync(child.UniqueId, cancellationToken).ConfigureAwait(false);
                MasterScreen childScreenCopy = this.GetClonedMasterScreen(masterScreen, child);

                // A child is merged with its parent only when both use the same navigation type;
                // any other pairing, and Blank parents, generate the child unchanged.
                switch (parentMasterScreen.MasterScreenType)
                {
                    case NavigationType.Icon:

                        if (childScreenCopy.MasterScreenType == NavigationType.Icon)
                        {
                            // Only Icon and Left matches are recorded; Slide matches are never
                            // added, so no parent trigger is built for them.
                            idsWithCommonType.Add(child.UniqueId, child.Parent.Id);
                            IconNavigationHelper.CreateIconIconScreens(parentMasterScreen, childScreenCopy, child.Parent.Id);
                        }

                        break;

                    case NavigationType.Left:

                        if (childScreenCopy.MasterScreenType == NavigationType.Left)
                        {
                            idsWithCommonType.Add(child.UniqueId, child.Parent.Id);
                            LeftNavigationHelper.CreateLeftLeftScreens(parentMasterScreen, childScreenCopy, child.Parent.Id);
                        }

                        break;

                    case NavigationType.Slide:

                        if (childScreenCopy.MasterScreenType == NavigationType.Slide)
                        {
                            SlideNavigationHelper.CreateSlideSlideScreens(childScreenCopy);
                        }

                        break;
                }

                // Every child is generated, matched or not, and only after the merge step, so its
                // output reflects what the helpers did.
                await this.GenerateScreenAsync(childScreenCopy, child.Parent.Id, cancellationToken).ConfigureAwait(false);
            }

            // Example: an Icon parent with children A (Icon), B (Left) and C (Icon) records A and
            // C, so one S_Home Click trigger is built with statements for those two, and B is
            // ignored here.
            AddConditionalOperations(idsWithCommonType, parentMasterScreen);

            // Generated after the loop and the trigger step, so the parent's output includes
            // everything added to it above.
            await this.GenerateScreenAsync(parentMasterScreen, parentFolderId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds one trigger to the parent that runs statements for each matched child; Left hooks
        /// the toggle switch's Checked event and Icon hooks the home button's Click. With no
        /// matches, or another type, the parent is left untouched.
        /// </summary>
        private static void AddConditionalOperations(Dictionary<Guid, int> commonTypeIds, MasterScreen parentScreen)
        {
            // With no recorded matches, no trigger is added, even for a Left or Icon parent.
            if (!commonTypeIds.Any())
            {
                return;
            }

            switch (parentScreen.MasterScreenType)
            {
                case NavigationType.Left:

                    // The trigger's statements come from all recorded child ids and their folder
                    // ids together, so one trigger covers every matched child.
                    var leftTrigger = new TriggerOperation(NavigationGeneratorHelper.GetEventTrigger("_ToggleSwitch", "Checked"), NavigationGeneratorHelper.GetStatementsOperations(commonTypeIds, NavigationType.Left));
                    parentScreen.SystemOperation.Add(leftTrigger);

                    break;

                case NavigationType.Icon:

                    Trigger iconTrigger = NavigationGeneratorHelper.GetEventTrigger("S_Home", "Click");
                    OperationGroup statements = NavigationGeneratorHelper.GetStatementsOperations(commonTypeIds, NavigationType.Icon);

                    var iconOperations = new TriggerOperation(iconTrigger, statements);
                    parentScreen.SystemOperation.Add(iconOperations);

                    break;
            }
        }

        private Task GenerateScreenAsync(MasterScreen masterScreen, int folderId, CancellationToken token)
        {
            // A new MasterScreenGenerator is built for each screen; the output path and context
            // are shared by all of them.
            var context = new MasterScreenGenerator(masterScreen, folderId, this._screensOutputPath, this._serviceFactory, this._codeGenerationContext);

            return context.GenerateAsync(token);
        }
    }
}
