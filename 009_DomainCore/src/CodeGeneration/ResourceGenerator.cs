/*
 * Rebuilds the application's image, picture display and font output folders from the store's
 * resources. GenerateAsync collects the used font ids, always adding font 0, and reads the
 * provider's resources. It keeps the first image resource for each key and adds each font
 * resource's id. It then rebuilds three folders in turn: PictureDisplay from each image resource's
 * source folder, converted and renumbered; image from the top level of the source resources
 * folder; and fonts from the font provider's paths. Each folder is deleted first, so files left
 * from earlier runs are removed. The helper methods return completed tasks, so all the copying
 * runs synchronously on the calling thread.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Bellero.Shared;

    using Domain.Core.Common;
    using Domain.Core.LanguageManagement;

    internal class ResourceGenerator : ComponentCodeGenerator
    {
        /// <summary>
        /// Folder name under the application output for plain image copies; it is internal, so it
        /// is visible outside this class.
        /// </summary>
        internal static readonly string Image = "image";
        private const string Fonts = "fonts";
        private const string PictureDisplay = "PictureDisplay";
        private const int DefaultFontId = 0;
        /// <summary>
        /// Extensions include the leading dot, and the comparer ignores case, so ".png" and ".Jpg"
        /// both match.
        /// </summary>
        private static readonly ICollection<string> SupportedImageFormats
            = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".BMP", ".GIF", ".JPEG", ".JPG", ".PNG", ".TIFF"
            };

        /// <summary>
        /// Every converted picture display image gets this upper-case extension, whatever its
        /// source format.
        /// </summary>
        private const string PngExtension = ".PNG";

        private readonly IFontInfoProvider _fontInfoProvider;
        private readonly IImageConverter _imageConverter;
        private readonly IResourceProviderFactory _resourceProviderFactory;
        private readonly IServiceFactory _serviceFactory;
        private readonly CodeGenerationContext _codeGenerationContext;

        public ResourceGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        {
            this._serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            this._codeGenerationContext = context ?? throw new ArgumentNullException(nameof(context));
            // Each service is resolved once here, and a null result throws
            // InvalidOperationException at construction instead of during generation.
            this._resourceProviderFactory = serviceFactory.GetService<IResourceProviderFactory>() ??
                                            throw Exceptions.InvalidOperation("ResourceProviderFactory is not initialized");
            this._fontInfoProvider = this._serviceFactory.GetService<IFontInfoProvider>() ??
                                     throw Exceptions.InvalidOperation("FontInfoProvider is not initialized");
            this._imageConverter = this._serviceFactory.GetService<IImageConverter>() ??
                                   throw Exceptions.InvalidOperation("ImageConverter is not initialized");
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            this._codeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_RESOURCES"));

            string applicationPath = Path.Combine(this._codeGenerationContext.OutputPath, "application");

            var fontIds = await this._serviceFactory
                .GetService<ILanguageService>(this._codeGenerationContext.StoreInfo)
                .GetUsedFontsAsync(cancellationToken)
                .ConfigureAwait(false);
            // Font 0 is always included, even when the language service reports no used fonts.
            fontIds.Add(DefaultFontId);

            // The cast throws InvalidCastException if the store's provider does not implement the
            // internal service interface.
            var provider = (IResourceProviderInternalService)this._resourceProviderFactory.GetProvider(this._codeGenerationContext.StoreInfo);

            // Clear destination folder
            string pictureDisplayOutputFolder = Path.Combine(applicationPath, PictureDisplay);
            if (Directory.Exists(pictureDisplayOutputFolder))
            {
                // Deleted before the resources are read, so the folder is rebuilt from scratch.
                Directory.Delete(pictureDisplayOutputFolder, recursive: true);
            }

            var folders = new Dictionary<string, ResourceValue>();

            foreach (ResourceValue resource in provider.GetResources())
            {
                switch (resource.Type)
                {
                    case ResourceType.Image:
                        string key = provider.GetAssociatedKey(resource);
                        // When several image resources share a key, only the first one enumerated
                        // is kept and the rest are ignored.
                        if (!folders.ContainsKey(key))
                        {
                            folders.Add(key, resource);
                        }

                        break;

                    case ResourceType.Font:
                        // The font resource's value must be an integer in text form; anything else
                        // makes int.Parse throw FormatException and ends the run.
                        fontIds.Add(int.Parse(resource.Value.ToString(), CultureInfo.InvariantCulture));
                        break;
                }
            }

            string sourceResourcesFolderPath = Path.Combine(this._codeGenerationContext.SourceRootPath, ResourceProviderService.ResourcesFolderName);

            // The three outputs are written in sequence, and an exception in any of them stops the
            // rest.
            await this.GenerateImagesFolderOutput(pictureDisplayOutputFolder, folders).ConfigureAwait(false);
            await GenerateImagesOutput(applicationPath, sourceResourcesFolderPath).ConfigureAwait(false);
            await this.GenerateFontsOutput(fontIds, applicationPath).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        private Task GenerateImagesFolderOutput(string pictureDisplayPath, IDictionary<string, ResourceValue> foldersInfo)
        {
            foreach (var info in foldersInfo)
            {
                // The resource's DisplayValue is used as the source folder path, and the key
                // becomes the subfolder name under PictureDisplay.
                GenerateImageFoldersOutput(info.Value.DisplayValue, Path.Combine(pictureDisplayPath, info.Key));
            }

            return Task.CompletedTask;
        }

        private Task GenerateFontsOutput(IEnumerable<int> usedFonts, string outputFolderPath)
        {
            string fontsFolderPath = Path.Combine(outputFolderPath, Fonts);

            if (Directory.Exists(fontsFolderPath))
            {
                Directory.Delete(fontsFolderPath, recursive: true);
            }

            // The same font id may appear more than once; copying it again just overwrites the
            // same files.
            foreach (int usedFont in usedFonts)
            {
                foreach (string sourceFile in this._fontInfoProvider.GetFontPaths(usedFont))
                {
                    // Files are placed flat in the fonts folder by file name, so two fonts with
                    // the same file name overwrite each other.
                    CopyFile(sourceFile, fontsFolderPath);
                }
            }

            return Task.CompletedTask;
        }

        private static Task GenerateImagesOutput(string outputFolderPath, string sourceResourcesFolderPath)
        {
            string imagesFolderPath = Path.Combine(outputFolderPath, Image);

            if (Directory.Exists(imagesFolderPath))
            {
                Directory.Delete(imagesFolderPath, recursive: true);
            }

            // If the source resources folder does not exist, nothing is copied and the image
            // folder stays deleted.
            CopyImagesInDirectory(sourceResourcesFolderPath, imagesFolderPath);

            return Task.CompletedTask;
        }

        private void GenerateImageFoldersOutput(string source, string dest)
        {
            // Any exception ends this folder's processing without a report, but the caller's loop
            // continues with its next subfolder.
            try
            {
                var sourceImagesFolder = new DirectoryInfo(source);
                if (!sourceImagesFolder.Exists)
                {
                    return;
                }

                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }

                int i = 1;
                foreach (var fileInfo in sourceImagesFolder.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly))
                {
                    if (SupportedImageFormats.Contains(fileInfo.Extension))
                    {
                        // Names count only supported files in the order they are enumerated: the
                        // first becomes 0000001.PNG and the twelfth 0000012.PNG; PadLeft never
                        // truncates, so numbers past seven digits get longer names.
                        string imageFileName = i.ToString(NumberFormatInfo.InvariantInfo).PadLeft(7, '0');
                        this._imageConverter.ConvertToBitmap(fileInfo.FullName, Path.Combine(dest, imageFileName + PngExtension));
                        i++;
                    }
                }

                int j = 1;
                foreach (var subFolderInfo in sourceImagesFolder.EnumerateDirectories())
                {
                    // Subfolders are numbered the same way, starting at 0000001, separately from
                    // the image numbers, and keep their nesting in the output.
                    string destinationFolderName = j.ToString(NumberFormatInfo.InvariantInfo).PadLeft(7, '0');
                    string destinationFolderPath = Path.Combine(dest, destinationFolderName);
                    this.GenerateImageFoldersOutput(subFolderInfo.FullName, destinationFolderPath);
                    j++;
                }
            }
            catch (Exception)
            {
            }
        }

        private static void CopyFile(string sourceFilePath, string destinationFolder)
        {
            // An invalid or missing source throws, and since nothing here catches it, one bad font
            // path stops the whole generation.
            if (!PathUtils.TryGetValidatedFilePath(sourceFilePath, out FileInfo source))
            {
                throw new ArgumentException("Invalid source file path");
            }

            if (!source.Exists)
            {
                throw new FileNotFoundException("Source file not found");
            }

            if (!PathUtils.TryGetValidatedFilePath(Path.Combine(destinationFolder, source.Name), out FileInfo destination))
            {
                throw new FormatException("Destination file path is not in correct format");
            }

            // The folder is created on each copy, so the fonts folder exists only if at least one
            // font file was copied.
            Directory.CreateDirectory(destination.DirectoryName!);
            File.Copy(source.FullName, destination.FullName, overwrite: true);
        }

        /// <summary>
        /// Takes 2 paths <paramref name="srcFolderPath"/> and <paramref name="destFolderPath"/> and copies all the images from the <paramref name="srcFolderPath"/>
        /// to destination path <paramref name="destFolderPath"/>.
        /// </summary>
        private static void CopyImagesInDirectory(string srcFolderPath, string destFolderPath)
        {
            if (!Directory.Exists(srcFolderPath))
            {
                return;
            }

            if (!Directory.Exists(destFolderPath))
            {
                Directory.CreateDirectory(destFolderPath);
            }

            // Only the top level of the folder is scanned, and file names are kept as they are,
            // unlike the renumbered picture display output.
            foreach (var file in new DirectoryInfo(srcFolderPath).EnumerateFiles())
            {
                if (SupportedImageFormats.Contains(file.Extension))
                {
                    File.Copy(file.FullName, Path.Combine(destFolderPath, file.Name), overwrite: true); 
                }
            }
        }
    }
}
