/*
 * Prepares and runs a project transfer for the current target. Transfer first rebuilds the boot
 * data: it deletes the kernelfiles output folder, then writes boot data with or without a
 * boot-screen image, depending on the target's BootScreen flag and on whether the image file
 * exists. It then runs the base class generation for the Download type. Finally it removes empty
 * folders under the external directory of the Transfer output. CanTransfer gates this on having a
 * current target, on the target model and on the license state.
 */
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.DownloadManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Modules.DownloadManagement
{
	internal class DownloadService : ProjectCodeGenerationServiceBase, IDownloadService
	{
		private readonly IVersionLicenseState _versionManager;
		private readonly IResourceProviderFactory _resourceProviderFactory;
		private readonly IAppEnvService _appEnvService;

		public DownloadService(IDomainServiceProvider domainServiceProvider, IAppEnvService appEnvService, IVersionLicenseState versionLicenseState) : base(appEnvService, domainServiceProvider)
		{
			_versionManager = versionLicenseState;
			_appEnvService = appEnvService;
			_resourceProviderFactory = domainServiceProvider.GetService<IResourceProviderFactory>();
		}

		/// <summary>
		/// Builds project store info from the current project id; with no open project it throws
		/// InvalidOperationException before the provider is requested.
		/// </summary>
		private IResourceProviderService GetResourceProviderService()
		{
			StoreInfo storeInfo;
			var projectId = _appEnvService.CurrentProjectId;
			storeInfo = new StoreInfo
			{
				StoreId = projectId ?? throw new System.InvalidOperationException("Project not opened."),
				StoreType = StoreType.Project
			};

			return _resourceProviderFactory.GetProvider(storeInfo);
		}

		private async Task<bool> IsCyrevanTargetAsync()
		{
			var target = await GetTargetAsync().ConfigureAwait(false);

			// True only when the target model equals one of two fixed model strings.
			return target.Model == "PS5800W_P1" || target.Model == "PS5800W_P2";
		}

		public async Task<GenerationResult> Transfer(ProgressReporter progressReporter, CancellationToken cancellationToken = default)
		{
			await CreateBootScreenAsync().ConfigureAwait(false);

			var result = await GenerateAsync(GenerationType.Download, progressReporter, cancellationToken).ConfigureAwait(false);

			DeleteEmptyDirectory(Path.Combine(GetOutputRootDirectory(), "external"));

			return result;
		}

		/// <summary>
		/// Returns false when there is no current target or when IsCyrevanTargetAsync matches the
		/// target; otherwise returns whether any license state exists for the target's type.
		/// </summary>
		public async Task<bool> CanTransfer()
		{
			var target = await GetTargetAsync().ConfigureAwait(false);

			if (target == null)
				return false;

			if (await IsCyrevanTargetAsync().ConfigureAwait(false))
				return false;

			return _versionManager.HasAnyLicenseState(target.TargetDeviceInfo.TargetType);
		}

		private string BootScreenPath(PropertyObject target)
		{
			if (target.GetValue("StartScreenFilePath") is ResourceValue resourceValue)
			{
				// Because && binds tighter than ||, this accepts any Library resource, or a Local
				// resource whose display value ends in .png in any letter case; anything else
				// gives an empty path.
				if (resourceValue.Type == ResourceType.Library ||
					resourceValue.Type == ResourceType.Local && resourceValue.DisplayValue.EndsWith(".png", System.StringComparison.InvariantCultureIgnoreCase))
				{
					// If the path was manually entered by the user, use the DisplayValue instead
					return GetResourceProviderService().GetResourcePath(resourceValue) ?? resourceValue.DisplayValue;
				}
			}

			return string.Empty;
		}

		private void CreateBootData(Target target)
		{
			var commonData = DomainServiceProvider.GetService<ICommonData>();
			var resolutionCode = commonData.Resolution(target.TargetDeviceInfo.Resolution.DisplayValue, target.TargetDeviceInfo.SeriesCode);
			var portraitOrientation = target.TargetDeviceInfo.Resolution.IsPortrait;
			var targetType = commonData.TargetType(target.TargetDeviceInfo.SeriesCode);
			var outputPath = OutputPath(AppEnvService);
			// ProgressBar defaults to false, and the target OS type defaults to an empty string,
			// when the target lacks them.
			var displayProgressBar = target.GetValueOrDefault("ProgressBar", false);
			var targetTypeStr = target.TargetDeviceInfo.TargetType.ToUpperInvariant();

			var targetOsName = target.GetValueOrDefault("TargetInfo.TargetOSType", string.Empty);

			var progressBarCode = commonData.ProgressBar(displayProgressBar, targetType, portraitOrientation, target.TargetDeviceInfo.TargetType.ToUpperInvariant(), targetOsName);
			var splashScreenDirectionFlag = commonData.GetSplashScreenDirection(portraitOrientation, targetOsName, targetTypeStr);

			CreateBootDataBasedOnTarget(target, targetType, resolutionCode, splashScreenDirectionFlag, progressBarCode, outputPath, portraitOrientation);
		}

		private void CreateBootDataBasedOnTarget(Target target, uint targetType, uint resolution,
			uint splashScreenDirection, uint progressBar, string outputPath, bool portraitOrientation)
		{
			var commonData = DomainServiceProvider.GetService<ICommonData>();

			// With the boot screen off, boot data is written with no image; the same call below
			// covers an empty image path or a missing image file.
			if (!UseBootScreen(target))
			{
				commonData.Create_BOOTDATA(targetType, resolution, null, 0, splashScreenDirection, progressBar, outputPath);

				return;
			}

			var path = BootScreenPath(target);
			if (System.String.IsNullOrEmpty(path) || !File.Exists(path))
			{
				commonData.Create_BOOTDATA(targetType, resolution, null, 0, splashScreenDirection, progressBar, outputPath);
			}
			else
			{
				commonData.CreateBootDataForImage(targetType, resolution, null, 0, splashScreenDirection, progressBar, outputPath, path, portraitOrientation, target.TargetDeviceInfo.TargetType.ToUpperInvariant());
			}
		}

		private async Task CreateBootScreenAsync()
		{
			// Old boot data is deleted before new data is written, so files from an earlier
			// transfer do not remain in the kernelfiles folder.
			DeleteBootData(AppEnvService);

			var target = await GetTargetAsync().ConfigureAwait(false);
			CreateBootData(target);
		}

		private void DeleteBootData(IAppEnvService appEnvService)
		{
			var outputPath = OutputPath(appEnvService);
			if (Directory.Exists(outputPath))
			{
				Directory.Delete(outputPath, true);
			}
		}

		private static void DeleteEmptyDirectory(string dir)
		{
			if (!Directory.Exists(dir))
				return;

			// A tree with no files at any depth is removed whole; otherwise only immediate
			// subfolders that hold no files are removed, and subfolders that no longer exist are
			// skipped.
			if (!Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Any())
			{
				PathUtils.DeleteDirectory(dir);
				return;
			}

			var externalDir = new DirectoryInfo(dir);
			foreach (var platformDir in externalDir.EnumerateDirectories())
			{
				var platformDirName = platformDir.FullName;

				if (!Directory.Exists(platformDirName))
					continue;

				if (!Directory.EnumerateFiles(platformDirName, "*", SearchOption.AllDirectories).Any())
				{
					PathUtils.DeleteDirectory(platformDirName);
					platformDir.Delete();
				}
			}
		}

		private string OutputPath(IAppEnvService appEnvService)
		{
			var brand = DomainServiceProvider.GetService<IProjectService>().GetProjectSettings().Brand;
			var appName = ConfigurationManager.AppSettings["AppName"];
			var appVersion = ConfigurationManager.AppSettings["AppVersion"];

			// For example, cache root C:/cache, brand B, app name App and version 1.0 give
			// C:/cache/B/App V1.0/kernelfiles.
			return $"{appEnvService.ProjectCacheRootPath}/{brand}/{appName} V{appVersion}/kernelfiles";
		}

		/// <summary>
		/// A missing or non-boolean BootScreen value counts as false.
		/// </summary>
		private static bool UseBootScreen(PropertyObject target) => target.Properties.GetValue("BootScreen") as bool? ?? false;

		private async Task<Target> GetTargetAsync()
		{
			var targetService = DomainServiceProvider.GetService<ITargetService>();
			return await targetService.GetCurrentTargetAsync().ConfigureAwait(false);
		}

		protected override string GetOutputRootDirectory() => Path.Combine(AppEnvService.CurrentBuildFilesPath, "Transfer");
	}
}
