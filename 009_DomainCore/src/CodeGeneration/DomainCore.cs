/*
 * Generates a project's runtime output and compiles the Lua part of it. Generators derived from
 * LuaCodeGenerator build LuaData, write it as .lua files under the context's OutputPath, and
 * register each written file with the CodeGenerationContext for compilation. Table generators
 * instead build entity lists and bulk-insert them through a database context. LuaCompilerService
 * takes file paths under a root directory, checks the signature of the platform's compiler
 * executable, and runs it once per file to emit .luac files, stopping at the first failure.
 * ProjectCodeGenerationServiceBase runs a generator for the currently opened project and, only
 * when that run succeeds, discards the project's pending driver change tracking.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using Internals;
    using Microsoft.EntityFrameworkCore;
    using Scripting;
    using EfCore.Extensions;

    /// <summary>
    /// Writes a fixed Lua script named DriverConfig.lua into the application output folder; the
    /// script requires the communications support module and calls its setProjectPath and
    /// setupDevices with paths built from LuaRootDir and ProjectPath.
    /// </summary>
    internal class DriverConfigLuaCodeGenerator : LuaCodeGenerator
    {
        public DriverConfigLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        private const string DriverConfigLuaFileName = "DriverConfig.lua";

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_DRIVERINFO"));

            // The helper creates OutputPath/application if it is missing, so the result is
            // OutputPath/application/DriverConfig.lua, whose .lua name passes the extension check
            // in GenerateAsyncInternal.
            var outputOutputPath = CreateDirectoryAndGetOutputFilePath(DriverConfigLuaFileName);

            await GenerateAsyncInternal(outputOutputPath).ConfigureAwait(false);

            // Success is returned unconditionally; a failed write surfaces as an exception, not as
            // a failed GenerationOutput.
            return GenerationOutput.Success;
        }

        protected override async Task<LuaData?> GenerateLuaDataAsync()
        {
            // The script text is constant, so Task.FromResult only wraps a synchronous value;
            // ExcludeReturnStatement sets ExcludeReturn on this data's writer options.
            return await Task.FromResult(LuaData.Create(new LuaString("require 'core/communications/CommunicationsSupport'\nCommunications:setProjectPath(LuaRootDir..ProjectPath)\nCommunications:setupDevices(LuaRootDir..ProjectPath..'DriverConfig.db', true)", false)).ExcludeReturnStatement()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Supplies the driver generators in a fixed order, the DriverConfig.lua writer first and
    /// DriverCodeGenerator second; each call builds new instances that share the aggregator's
    /// service factory and context.
    /// </summary>
    internal class DriverGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        internal DriverGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
        {
            return Task.FromResult((IList<IComponentCodeGenerator>)new List<IComponentCodeGenerator>
                           {
                               new DriverConfigLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
                               new DriverCodeGenerator(ServiceFactory, CodeGenerationContext)
                           });
        }
    }

    public class GenerationOutput
    {
        public bool IsSuccess { get; }
        public GenerationOutput(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        /// <summary>
        /// A single shared instance, so every generator returning Success hands back the same
        /// object; a failure needs new GenerationOutput(false).
        /// </summary>
        public static readonly GenerationOutput Success = new GenerationOutput(true);
    }

    /// <summary>
    /// Subclasses build the complete entity list in GenerateOverrideAsync and supply a database
    /// context from GetDbContext; GenerateAsync then inserts the whole list in one bulk operation.
    /// </summary>
    internal abstract class TableCodeGeneratorBase<TEntity> : ITableCodeGenerator
        where TEntity : class
    {
        protected abstract Task<IList<TEntity>> GenerateOverrideAsync(CancellationToken cancellationToken);
        protected abstract DbContextBase GetDbContext();

        protected IServiceFactory ServiceFactory { get; }
        protected CodeGenerationContext CodeGenerationContext { get; }

        public string DbFullName { get; }

        protected TableCodeGeneratorBase(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, string dbFullPath)
        {
            ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            CodeGenerationContext = codeGenerationContext ?? throw new ArgumentNullException(nameof(codeGenerationContext));
            // DbFullName keeps the dbFullPath argument as given; it is only checked for null here.
            DbFullName = dbFullPath ?? throw new ArgumentNullException(nameof(dbFullPath));
        }

        public async Task GenerateAsync(CancellationToken cancellationToken)
        {
            var entities = await GenerateOverrideAsync(cancellationToken).ConfigureAwait(false);

            // Runs only after the full list is built, so nothing is inserted when building throws
            // or is cancelled; the token does not reach the insert itself.
            await BulkInsertData(entities).ConfigureAwait(false);
        }

        protected async Task BulkInsertData(IList<TEntity> entities)
        {
            var dbContext = GetDbContext();
            // The context is disposed asynchronously when this method ends, so GetDbContext must
            // return a context this method may own, not one shared with other code.
            await using var disposableContext = dbContext.ConfigureAwait(false);

            await InsertBulkOverride(dbContext, entities).ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Override to configure the bulk insert differently; the returned operation does nothing
        /// until BulkInsertData calls ExecuteAsync on it.
        /// </summary>
        protected virtual InsertOperation<TEntity> InsertBulkOverride(DbContextBase dbContext, IList<TEntity> entities)
        {
            return dbContext.InsertBulk(entities);
        }

        /// <summary>
        /// Turns a missing property into a KeyNotFoundException naming it, e.g. a missing "Name"
        /// gives "Could not find the key: Name".
        /// </summary>
        protected static T GetPropertyValue<T>(PropertyInfoCollection propertyInfo, string propertyName)
        {
            if (!propertyInfo.TryGetPropertyValue<T>(propertyName, out var value))
            {
                throw new KeyNotFoundException("Could not find the key: " + propertyName);
            }

            return value;
        }
    }
}

namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using LanguageManagement;

    /// <summary>
    /// Writes one folder per language table, OutputPath/application/Languages/Language{Id}, holding
    /// Settings.lua with the font type and Texts.lua with the table's texts; GenerateAsync writes
    /// these files directly instead of going through GenerateAsyncInternal.
    /// </summary>
    internal class LanguageTableLuaGenerator : LuaCodeGenerator
    {
        public LanguageTableLuaGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_LANGUAGES"));

            // Checked before the root folder is deleted, so a cancel at this point leaves the
            // previous language output in place.
            cancellationToken.ThrowIfCancellationRequested();

            // Recreates the Languages folder empty, so a language no longer in the store leaves no
            // stale folder behind.
            var languageRootFolderPath = CreateLanguageRootDirectory();

            await foreach (var languageTable in GetLanguageTablesAndTextsAsync(cancellationToken).ConfigureAwait(false))
            {
                // A table with id 3 lands in Languages/Language3.
                var languageDirectory = CreateSpecificLanguageDirectory(languageRootFolderPath, languageTable.Id);

                WriteSettingsData(languageTable, languageDirectory);

                WriteLanguageTextsData(languageTable.LanguageTexts, languageDirectory);
            }

            return GenerationOutput.Success;
        }

        protected override Task<LuaData?> GenerateLuaDataAsync()
        {
            // Yields null, which would make GenerateAsyncInternal skip writing; the files are
            // produced by GenerateAsync itself.
            return Task.FromResult<LuaData?>(null);
        }

        private IAsyncEnumerable<LanguageTable> GetLanguageTablesAndTextsAsync(CancellationToken token)
        {
            var languageService = ServiceFactory.GetService<ILanguageService>(CodeGenerationContext.StoreInfo);

            // IncludeChildren makes each table arrive with its LanguageTexts, which
            // WriteLanguageTextsData reads.
            var getOptions = new GetOptions { IncludeChildren = true };

            return languageService.GetByIdsAsync<LanguageTable>(null, getOptions, token);
        }

        private string CreateLanguageRootDirectory()
        {
            var directoryPath = Path.Combine(CodeGenerationContext.OutputPath, "application", "Languages");

            if (Directory.Exists(directoryPath))
            {
                // The delete is recursive; a file or folder in use inside the tree makes it throw
                // an IOException and stops the generation.
                Directory.Delete(directoryPath, true);
            }

            Directory.CreateDirectory(directoryPath);

            return directoryPath;
        }

        private static string CreateSpecificLanguageDirectory(string languageRootFolderPath, long languageTableId)
        {
            // The id is formatted with the invariant culture, e.g. 12 gives "Language12".
            var languageDirectory = Path.Combine(languageRootFolderPath, FormattableString.Invariant($"Language{languageTableId}"));

            Directory.CreateDirectory(languageDirectory);

            return languageDirectory;
        }

        private void WriteSettingsData(LanguageTable languageTable, string languageDirectory)
        {
            var data = new[]
                       {
                           new LanguageSettingOutput
                           {
                               // The font type becomes an uppercase hexadecimal literal text, e.g.
                               // 255 gives "0xFF", and is cast to LuaString for the writer.
                               FontType = (LuaString)string.Format("0x{0:X}", languageTable.FontType)
                           }
                       };

            // The one-element array is the whole payload of Settings.lua.
            WriteDataToLuaFile(data, languageDirectory, "Settings.lua");
        }

        private void WriteLanguageTextsData(IEnumerable<LanguageTextValue> tableTexts, string languageDirectory)
        {
            // The projection is lazy and is enumerated when the writer serializes it, one Id and
            // Text entry per language text.
            var data = tableTexts.Select(x => new TableTextOutput { Id = x.Id, Text = x.Value });

            WriteDataToLuaFile(data, languageDirectory, "Texts.lua");
        }

        private void WriteDataToLuaFile(object data, string languageDirectory, string luaFileName)
        {
            var path = Path.Combine(languageDirectory, luaFileName);

            // WriteLuaFile also registers each Settings.lua and Texts.lua for compilation.
            WriteLuaFile(LuaData.Create(data), path);
        }

        private sealed class LanguageSettingOutput
        {
            public LuaString FontType { get; set; }
        }

        private sealed class TableTextOutput
        {
            public long Id { get; set; }
            public string Text { get; set; }
        }
    }
}

namespace Domain.Core.CodeGeneration
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Bellero.Shared;
    using Common;
    using Scripting;

    /// <summary>
    /// Subclasses supply LuaData, GenerateAsyncInternal checks the target file name and writes the
    /// data, and WriteLuaFile registers every file it writes with the context for compilation; the
    /// constructor rejects a context lacking any of six required members.
    /// </summary>
    internal abstract class LuaCodeGenerator : ComponentCodeGenerator
    {
        protected abstract Task<LuaData?> GenerateLuaDataAsync();

        protected IServiceFactory ServiceFactory { get; }
        protected CodeGenerationContext CodeGenerationContext { get; }

        protected LuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        {
            ServiceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            CodeGenerationContext = context ?? throw Exceptions.ArgumentNull(nameof(context));

            // Runs after both properties are set because it reads CodeGenerationContext, and
            // throws at construction so an incomplete context never reaches generation.
            ValidateCodeGenerationContextParameter();
        }

        protected async Task GenerateAsyncInternal(string outputFile)
        {
            var extension = Path.GetExtension(outputFile);

            // The comparison ignores case, so "Out.LUA" passes while "Out.txt" or a name without
            // an extension fails with a not-supported exception.
            if (extension is null || !extension.Equals(Extension, StringComparison.OrdinalIgnoreCase))
            {
                throw Exceptions.NotSupported($"{extension} is not supported extension");
            }

            var luaData = await GenerateLuaDataAsync().ConfigureAwait(false);

            // Null LuaData or null Data returns without creating the file or registering it for
            // compilation.
            if (luaData?.Data is null)
            {
                return;
            }

            WriteLuaFile(luaData, outputFile);
        }

        protected void WriteLuaFile(LuaData luaData, string outputFile)
        {
            // File.CreateText overwrites any existing file; the using declarations dispose the Lua
            // writer before the stream writer.
            using var streamWriter = File.CreateText(outputFile);

            // Options can be set to null on LuaData, in which case default writer options are
            // used.
            var options = luaData.Options ?? new LuaWriterOptions();

            using var luaWriter = new LuaWriter(streamWriter, options);

            // MultiLuaData writes each of its objects in order into the same file; plain LuaData
            // writes Data as a single object.
            if (luaData is MultiLuaData multiLuaData)
            {
                foreach (var luaResult in multiLuaData.Objects)
                {
                    luaWriter.WriteObject(luaResult);
                }
            }
            else
            {
                luaWriter.WriteObject(luaData.Data);
            }

            // Registration happens before the writers are disposed; an exception while writing
            // skips it, so a partial file is never registered.
            AddForCompilation(outputFile);
        }

        protected void AddForCompilation(string filePath)
        {
            CodeGenerationContext.AddFileToCompile(filePath);
        }

        /// <summary>
        /// Virtual so a subclass can place its file elsewhere; the default path is
        /// OutputPath/application/fileName, with the folder created when missing.
        /// </summary>
        protected virtual string CreateDirectoryAndGetOutputFilePath(string fileName)
        {
            var directoryPath = Path.Combine(CodeGenerationContext.OutputPath, "application");

            Directory.CreateDirectory(directoryPath);

            return Path.Combine(directoryPath, fileName);
        }

        private void ValidateCodeGenerationContextParameter()
        {
            if (CodeGenerationContext.OutputPath == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.OutputPath));
            }

            if (CodeGenerationContext.PropertyValueCache == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.PropertyValueCache));
            }

            if (CodeGenerationContext.SourceRootPath == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.SourceRootPath));
            }

            if (CodeGenerationContext.StoreInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.StoreInfo));
            }

            if (CodeGenerationContext.TemplatePath == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.TemplatePath));
            }

            if (CodeGenerationContext.BindingGenerator == null)
            {
                throw Exceptions.ArgumentNull(nameof(CodeGenerationContext.BindingGenerator));
            }
        }

        protected static readonly string Extension = ".lua";

        /// <summary>
        /// Holds the object to serialize and its writer options; IncludeDefaults and
        /// ExcludeReturnStatement change the options in place and return the same instance, so they
        /// chain after Create.
        /// </summary>
        public class LuaData
        {
            /// <summary>
            /// Starts with fresh options; if set to null, the fluent methods and WriteLuaFile fall
            /// back to new defaults.
            /// </summary>
            public LuaWriterOptions? Options { get; set; } = new LuaWriterOptions();

            public LuaData(object data)
            {
                Data = data;
            }

            public object Data { get; }

            public static LuaData Create(object data)
            {
                return new LuaData(data);
            }

            public static LuaData CreateMultiData(params object[] data)
            {
                // The params array becomes Data, which MultiLuaData.Objects casts back;
                // CreateMultiData(a, b) writes a, then b.
                return new MultiLuaData(data);
            }

            public LuaData IncludeDefaults()
            {
                Options ??= new LuaWriterOptions();

                // Clears IgnoreDefault on this data's writer options.
                Options.IgnoreDefault = false;

                return this;
            }

            public LuaData ExcludeReturnStatement()
            {
                Options ??= new LuaWriterOptions();

                Options.ExcludeReturn = true;

                return this;
            }
        }

        public class MultiLuaData : LuaData
        {
            /// <summary>
            /// The cast holds because the only constructor takes an object array.
            /// </summary>
            public object[] Objects => (object[])Data;

            public MultiLuaData(object[] data) : base(data)
            {
            }
        }
    }
}

namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Bellero.Shared;
    using Common;

    public class LuaCompilerService : ILuaCompilerService
    {
        private readonly ISignatureValidator _signatureValidator;

        public LuaCompilerService(ISignatureValidator signatureValidator)
        {
            _signatureValidator = signatureValidator ?? throw new ArgumentNullException(nameof(signatureValidator));
        }

        /// <summary>
        /// The Lua 5.1 compilers come from the app settings LuaCompiler32BitPath and
        /// LuaCompiler64BitPath, relative to the program's folder or absolute; a missing setting
        /// leaves the folder itself, which Compile reports as a compiler not found.
        /// </summary>
        internal static readonly string Lua32BitCompilerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["LuaCompiler32BitPath"] ?? string.Empty);
        internal static readonly string Lua64BitCompilerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["LuaCompiler64BitPath"] ?? string.Empty);

        /// <summary>
        /// Character budget for one batch of '|'-joined relative paths, reduced by the root
        /// directory's length before use.
        /// </summary>
        private const int MaxParamsLength = 3200;

        public void Compile(IEnumerable<string> files, CompilationOptions compilationOptions)
        {
            if (files == null)
            {
                throw new ArgumentNullException(nameof(files));
            }

            if (compilationOptions == null)
            {
                throw new ArgumentNullException(nameof(compilationOptions));
            }

            CompileInBatches(files, compilationOptions);
        }

        private void CompileInBatches(IEnumerable<string> files, CompilationOptions compilationOptions)
        {
            // Any platform other than X86, compared ignoring case, selects the 64-bit compiler.
            var compilerPath = compilationOptions.Platform.Equals(Platforms.X86, StringComparison.OrdinalIgnoreCase)
                                   ? Lua32BitCompilerPath
                                   : Lua64BitCompilerPath;

            // Checked before the signature, so an unconfigured or missing path fails with
            // "Compiler not found.".
            if (!File.Exists(compilerPath))
            {
                throw new InvalidOperationException("Compiler not found.");
            }

            // The executable must pass the signature validator before any process starts; a
            // failure throws SignatureValidationFailedException and compiles nothing.
            if (!_signatureValidator.VerifySignature(compilerPath))
            {
                throw new SignatureValidationFailedException($"Signature validation failed for {compilerPath}");
            }

            PrepareCommandAndCompile(compilerPath, files, compilationOptions);
        }

        internal static void PrepareCommandAndCompile(string compilerPath, IEnumerable<string> files, CompilationOptions compilationOptions)
        {
            var stringBuilder = new StringBuilder(MaxParamsLength);

            // Root "C:\proj\out" of 11 characters gives a budget of 3200 - 11 = 3189.
            var effectiveMaxParamsLength = MaxParamsLength - compilationOptions.RootDirectory.Length;

            var rootDirectoryLength = GetRootDirectoryLength(compilationOptions.RootDirectory);

            foreach (var file in files)
            {
                // Every file path must begin with the root directory: only its length is removed,
                // without checking the prefix, and a shorter path throws
                // ArgumentOutOfRangeException. With root "C:\out", "C:\out\application\A.lua"
                // becomes "application\A.lua", which resolves against the working directory set in
                // CompileFile.
                var updatedFilePath = file.Substring(rootDirectoryLength);

                // When adding the path would reach the budget, the batch so far is compiled and a
                // new batch starts with this path; the '|' separators are not counted in the sum.
                if (stringBuilder.Length + updatedFilePath.Length >= effectiveMaxParamsLength)
                {
                    CompileCore(stringBuilder.ToString(), compilerPath, compilationOptions);

                    stringBuilder = new StringBuilder(MaxParamsLength).Append(updatedFilePath);
                }
                else
                {
                    // A '|' goes only between paths, never before the first one.
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder = stringBuilder.Append('|');
                    }

                    stringBuilder.Append(updatedFilePath);
                }
            }

            // Compiles the last partial batch; an empty file list compiles nothing.
            if (stringBuilder.Length > 0)
            {
                CompileCore(stringBuilder.ToString(), compilerPath, compilationOptions);
            }
        }

        /// <summary>
        /// Adds one to the length when the root lacks a trailing separator, so the separator after
        /// it is stripped too: "C:\out" and "C:\out\" both give 7. An empty root throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static int GetRootDirectoryLength(string directory)
        {
            var lastCharacter = directory[directory.Length - 1];

            var length = directory.Length;

            if (lastCharacter != Path.DirectorySeparatorChar && lastCharacter != Path.AltDirectorySeparatorChar)
            {
                ++length;
            }

            return length;
        }

        /// <summary>
        /// The Lua 5.1 compiler (luac) joins the files it is given into one chunk, so each file of
        /// the '|'-separated batch is compiled on its own; an empty batch starts no compiler.
        /// </summary>
        private static void CompileCore(string delimitedFiles, string compilerPath, CompilationOptions compilationOptions)
        {
            foreach (var file in delimitedFiles.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                CompileFile(file, compilerPath, compilationOptions);
            }
        }

        private static void CompileFile(string file, string compilerPath, CompilationOptions compilationOptions)
        {
            // The file is compiled stripped of debug information (-s) into a .luac file beside it
            // (-o), e.g. "application/Alarm.lua" into "application/Alarm.luac". Quotes are removed
            // so a path cannot close its quoted argument early.
            file = file.Replace("\"", string.Empty);
            var arguments = "-s -o \"" + Path.ChangeExtension(file, ".luac") + "\" \"" + file + "\"";

            // The compiler runs without a window in the root directory, so the relative input and
            // output paths resolve there.
            var process = new Process
                          {
                              StartInfo =
                              {
                                  FileName = compilerPath,
                                  Arguments = arguments,
                                  UseShellExecute = false,
                                  RedirectStandardOutput = true,
                                  RedirectStandardError = true,
                                  CreateNoWindow = true,
                                  WorkingDirectory = compilationOptions.RootDirectory
                              }
                          };

            process.Start();

            // Both output streams are redirected and drained while the process runs, before the
            // wait for exit.
            var errorTask = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            // The exit has already been awaited, so reading Result does not wait for further
            // output.
            var error = errorTask.Result;

            // A nonzero exit code stops the whole compile, so files and batches after the failing
            // one are never compiled.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"Compilation failed. Output: {output}. Error: {error}");
            }
        }
    }
}

namespace Domain.Core.CodeGeneration
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;

    /// <summary>
    /// Subclasses provide the output root; GenerateAsync needs an opened project, runs the
    /// generator chosen for the project store, and clears change tracking only after success.
    /// </summary>
    internal abstract class ProjectCodeGenerationServiceBase
    {
        protected abstract string GetOutputRootDirectory();

        protected IAppEnvService AppEnvService { get; }
        protected IDomainServiceProvider DomainServiceProvider { get; }

        protected ProjectCodeGenerationServiceBase(IAppEnvService appEnvService, IDomainServiceProvider domainServiceProvider)
        {
            AppEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            DomainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));
        }

        protected async Task<GenerationResult> GenerateAsync(GenerationType generationType, ProgressReporter progressReporter, CancellationToken cancellationToken)
        {
            var projectId = AppEnvService.CurrentProjectId;

            if (progressReporter == null)
            {
                throw new ArgumentNullException(nameof(progressReporter));
            }

            // The argument check comes first, so a null reporter throws ArgumentNullException even
            // when no project is open.
            if (projectId is null)
            {
                throw new InvalidOperationException("Project not opened.");
            }

            var storeInfo = new StoreInfo
            {
                StoreType = StoreType.Project, StoreId = projectId.Value
            };

            var codeGeneratorManager = DomainServiceProvider.GetService<ICodeGeneratorFactory>();

            // The factory chooses the generator by store type, here always Project, and the output
            // root comes from the subclass.
            var result = await codeGeneratorManager.CreateGenerator(DomainServiceProvider, storeInfo.StoreType).GenerateAsync(generationType, storeInfo, GetOutputRootDirectory(), progressReporter, cancellationToken).ConfigureAwait(false);

            // A failed result returns at once, so pending change tracking survives for the next
            // run.
            if (!result.IsSuccess)
            {
                return result;
            }

            // Call at last
            var dataChangeTracker = DomainServiceProvider.GetService<IDataChangeTracker>();

            // Code generation discards DrvCodeChanges; any other generation type discards
            // DrvConfigChanges.
            dataChangeTracker.DiscardChangeTracking(storeInfo, generationType == GenerationType.Code ? ChangeTrackingType.DrvCodeChanges : ChangeTrackingType.DrvConfigChanges);

            return result;
        }
    }
}
