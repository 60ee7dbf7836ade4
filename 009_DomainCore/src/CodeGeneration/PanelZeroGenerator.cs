/*
 * Creates a new Blank master screen through the repository, renames it, and generates it into
 * folder 0 with MasterScreenGenerator, without reading any stored design.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Domain.Core.Common;
    using Domain.Core.ScreenDesign;
    using Domain.Core.ScreenDesign.Internals;

    /// <summary>
    /// Builds a default Blank master screen named "MasterScreen" and generates it into folder id 0.
    /// </summary>
    internal class PanelZeroGenerator : ComponentCodeGenerator
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly CodeGenerationContext _codeGenerationContext;
        /// <summary>
        /// Holds the text "MasterScreen" and is used both in the progress label and as the
        /// generated screen's name.
        /// </summary>
        private const string MasterScreen = nameof(MasterScreen);
        private readonly string _screensOutputPath;

        public PanelZeroGenerator(IServiceFactory serviceFactory, CodeGenerationContext context, string screensOutputPath)
        {
            this._serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            this._codeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));
            // Unlike the other arguments, the path is not checked and may be stored as null.
            this._screensOutputPath = screensOutputPath;
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // The label passed here is "[0] MasterScreen", where 0 matches the folder id used for
            // generation below.
            this._codeGenerationContext.ProgressReporter.ReportProgress(
                ProgressEventArgs.CreateFromParameters("MSG_GENERATE_SCREEN_ARG", new object[] { $"[0] {MasterScreen}" }));

            MasterScreen masterScreen = await this.GetMasterScreenAsync().ConfigureAwait(false);
            // The name is set after creation, replacing whatever name the repository gave the new
            // screen.
            masterScreen.Name = MasterScreen;

            var context = new MasterScreenGenerator(masterScreen, 0, this._screensOutputPath, this._serviceFactory, this._codeGenerationContext);
            // The inner generator's result is returned as it is, so its failures show up in this
            // generator's output.
            return await context.GenerateAsync(cancellationToken).ConfigureAwait(false);
        }

        private Task<MasterScreen> GetMasterScreenAsync()
        {
            // The repository is resolved on every call, and the resolved service is not checked
            // for null before use.
            var repository = this._serviceFactory.GetService<IScreenDesignRepository>();

            return repository.CreateMasterScreenAsync(NavigationType.Blank);
        }
    }
}
