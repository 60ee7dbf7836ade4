/*
 * Prepares a project's simulation output folder in a fixed order. It first runs the inherited code
 * generation with GenerationType.Simulation, then copies runtime support content into the output
 * root, then deletes two files from it. The output root is the current build files path plus
 * "Simulation", and every copy and delete step resolves against it. A failed generation result is
 * returned before any file is touched.
 */
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.SimulationManagement
{
    internal class SimulationService : ProjectCodeGenerationServiceBase, ISimulationService
    {
        #region Constants

        private const string Core = "Core";
        private const string CommonScripts = "CommonScripts";
        private const string InitLua = "INIT.lua";
        private const string InitLuac = "INIT.luac";
        private const string StopSramInit = "__stop_sram_init__";
        private const string TargetConfigDataLuac = "TargetConfigData.luac";
        private const string SimulationFolderName = "Simulation";
        private const string ApplicationFolderName = "application";
        #endregion Constants

        public SimulationService(
            IAppEnvService appEnvService,
            IDomainServiceProvider domainServiceProvider)
            : base(appEnvService, domainServiceProvider)
        {
        }

        #region ISimulationService Members

        public async Task<GenerationResult> Simulate(ProgressReporter progressReporter, CancellationToken cancellationToken = default)
        {
            var result = await this.GenerateAsync(GenerationType.Simulation, progressReporter, cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                // Returning here skips the copy and delete steps, so the folder keeps whatever
                // generation left in it.
                return result;
            }

            progressReporter.ReportProgress(ProgressEventArgs.CreateIndeterminate("MSG_GENERATE_OTHER_INFORMATION"));

            this.CopyDependentFiles(GetOutputRootDirectory());

            // The two removed paths are <build files>/Simulation/application/__stop_sram_init__
            // and then <build files>/Simulation/TargetConfigData.luac.
            this.DeleteStopSramInit();

            this.DeleteTargetConfigDataLuac();
            return result;
        }

        #endregion ISimulationService Members

        #region ICodeGenerationServiceBase Members

        protected override string GetOutputRootDirectory()
        {
            return Path.Combine(this.AppEnvService.CurrentBuildFilesPath, SimulationFolderName);
        }

        #endregion ICodeGenerationServiceBase Members

        #region Private Methods

        private void CopyDependentFiles(string outputPath)
        {
            // Sources come from the runtime path. Core and CommonScripts are copied as folders and
            // INIT.lua and INIT.luac as single files, each placed directly under the output root.
            this.CopyDirectory(Core, outputPath, isOverwrite: true);
            this.CopyDirectory(CommonScripts, outputPath, isOverwrite: true);
            this.CopyFile(InitLua, outputPath, isOverwrite: true);
            this.CopyFile(InitLuac, outputPath, isOverwrite: true);
        }

        private void CopyDirectory(string fileName, string outputPath, bool isOverwrite)
        {
            var sourcePath = Path.Combine(this.AppEnvService.RunTimePath, fileName);
            var destPath = Path.Combine(outputPath, fileName);
            // An existing destination folder is left as it is with nothing copied into it, so the
            // isOverwrite flag cannot refresh a folder that is already there.
            if (!Directory.Exists(destPath))
            {
                PathUtils.CopyDirectory(new DirectoryInfo(sourcePath), new DirectoryInfo(destPath), isOverwrite);
            }
        }

        private void CopyFile(string fileName, string outputPath, bool isOverwrite)
        {
            var sourcePath = Path.Combine(this.AppEnvService.RunTimePath, fileName);
            var destPath = Path.Combine(outputPath, fileName);
            // An existing destination file is kept, and a missing source file is skipped without
            // an error, so isOverwrite never replaces a file that existed at this check.
            if (File.Exists(destPath))
            {
                return;
            }

            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, destPath, isOverwrite);
            }
        }

        private void DeleteStopSramInit()
        {
            PathUtils.DeleteFileIfExists(Path.Combine(Path.Combine(this.GetOutputRootDirectory(), ApplicationFolderName), StopSramInit));
        }

        private void DeleteTargetConfigDataLuac()
        {
            PathUtils.DeleteFileIfExists(Path.Combine(this.GetOutputRootDirectory(), TargetConfigDataLuac));
        }

        #endregion Private Methods
    }
}
