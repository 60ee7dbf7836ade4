using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// This base class manages the construction and generation of data stores from an underlying data model.
    /// </summary>
    /// <remarks>
    /// It uses types that implement ITableWriter to write the tables of a single database file.
    /// </remarks>
    internal abstract class DbCodeGeneratorBase : ComponentCodeGenerator
    {
        private readonly string _outputDbName;
        private readonly IDbCryptoService _dbCryptoService;

        /// <summary>
        /// Gets a service of type <see cref="IServiceFactory"/> that is used to access external services.
        /// </summary>
        protected IServiceFactory ServiceFactory { get; }

        /// <summary>
        /// Gets the <see cref="CodeGenerationContext"/> that carries out the code generation process.
        /// </summary>
        protected CodeGenerationContext CodeGenerationContext { get; }

        /// <summary>
        /// Gets the name of the generated output database.
        /// </summary>
        protected string OutputDbName { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the output database is created from a template.
        /// </summary>
        protected abstract bool HasDbTemplate { get; set; }

        /// <summary>
        /// Gets a value (for localization purposes) that indicates what operation is currently being performed by the code generation process.
        /// </summary>
        protected abstract string CodeGeneratorStatusKey { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DbCodeGeneratorBase"/> with the specified service factory, code generation context and output database name.
        /// </summary>
        /// <param name="serviceFactory">The service factory to use for reading external services.</param>
        /// <param name="codeGenerationContext">The <see cref="CodeGenerationContext"/> to use to carry out the code generation process.</param>
        /// <param name="outputDbName">The name of the generated output database.</param>
        protected DbCodeGeneratorBase(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, string outputDbName)
        {
            ServiceFactory = serviceFactory ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(serviceFactory));
            CodeGenerationContext = codeGenerationContext;

            // An empty name would make the output path point at the folder itself rather than at a
            // file.
            if (string.IsNullOrEmpty(outputDbName))
            {
                throw Bellero.Shared.Exceptions.ArgumentCannotBeEmpty(nameof(outputDbName), null);
            }

            OutputDbName = outputDbName;

            _outputDbName = outputDbName;
            // The crypto service is resolved here even if no run ever encrypts, so a missing
            // service fails at construction rather than midway through generation.
            _dbCryptoService = serviceFactory.GetService<IDbCryptoService>() ?? throw Bellero.Shared.Exceptions.InvalidOperation("DbCryptoService is not initialized", null);
        }

        /// <summary>
        /// Generates data layer instance.
        /// </summary>
        /// <returns>The <see cref="GenerationOutput"/>.</returns>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows the method to be cancelled while processing input.</param>
        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // Progress is reported before the cancellation check, so a cancelled run still reports
            // that this step started.
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create(CodeGeneratorStatusKey));
            cancellationToken.ThrowIfCancellationRequested();

            // Runs before the output path is built, because GetOutputPath reads
            // context.OutputPath.
            ValidateParameter(CodeGenerationContext);

            (string dbOutputPath, bool encrypt) = await GetOutputPathAndEncryptionInfoAsync(CodeGenerationContext).ConfigureAwait(false);
            // The folder must exist before the copy or any writer creates the database file.
            CreateDirectory(dbOutputPath);

            // With a template the old output is overwritten by the copy; without one, any previous
            // file is removed so the database starts clean instead of keeping stale tables.
            if (HasDbTemplate)
            {
                CopyTemplate(GetTemplatePath(_outputDbName), dbOutputPath);
            }
            else
            {
                DeleteExistingFile(dbOutputPath);
            }

            // Writers are obtained only after the output file has been prepared, so each writer
            // sees either the copied template or no file at all, never leftovers from an earlier
            // run.
            await GetTableGenerators(dbOutputPath).ForEachAsync(g => g.WriteAsync(cancellationToken), false, cancellationToken).ConfigureAwait(false);

            // Encryption comes last so that it works on the fully written file; the base
            // implementation never requests it, and only an override of
            // GetOutputPathAndEncryptionInfoAsync can.
            if (encrypt)
            {
                EncryptDatabase(_dbCryptoService, dbOutputPath);
            }

            return GenerationOutput.Success;
        }

        /// <summary>
        /// Get the concrete version of <see cref="ITableWriter"/>.
        /// </summary>
        /// <param name="dbOutputPath">The output database (full) path.</param>
        /// <returns>Enumeration of <see cref="ITableWriter"/> instance.</returns>
        protected abstract IEnumerable<ITableWriter> GetTableGenerators(string dbOutputPath);

        private static void CopyTemplate(string templatePath, string dbOutputPath)
        {
            // The overwrite flag is required, since an earlier run may already have left a file at
            // the output path.
            File.Copy(templatePath, dbOutputPath, true);
        }

        /// <summary>
        /// Gets the output path and whether to encrypt the output database.
        /// </summary>
        /// <param name="context">The <see cref="CodeGenerationContext"/> to use to carry out the code generation process.</param>
        /// <returns>The tuple of database output path and boolean that indicates whether to encrypt the output database.</returns>
        protected virtual Task<(string OutputPath, bool Encrypt)> GetOutputPathAndEncryptionInfoAsync(CodeGenerationContext context)
        {
            // By default the path comes from GetOutputPath and encryption is off.
            return Task.FromResult((GetOutputPath(context), false));
        }

        /// <summary>
        /// Gets the source (DB) path.
        /// </summary>
        /// <param name="codeGenerationContext">The <see cref="CodeGenerationContext"/> to use to carry out the code generation process.</param>
        /// <param name="sourceDbName">The name of the source DB.</param>
        /// <returns>The DB source path.</returns>
        protected static string GetSourcePath(CodeGenerationContext codeGenerationContext, string sourceDbName)
        {
            if (codeGenerationContext == null)
            {
                throw new ArgumentNullException(nameof(codeGenerationContext));
            }

            if (string.IsNullOrEmpty(codeGenerationContext.SourceRootPath))
            {
                throw Bellero.Shared.Exceptions.ArgumentCannotBeEmpty(nameof(codeGenerationContext), nameof(CodeGenerationContext.SourceRootPath));
            }

            // The source root must be non-empty; sourceDbName is joined as given and is not
            // checked.
            return Path.Combine(codeGenerationContext.SourceRootPath, sourceDbName);
        }

        private string GetTemplatePath(string templateFileName)
        {
            return Path.Combine(CodeGenerationContext.TemplatePath, templateFileName);
        }

        /// <summary>
        /// Gets the output database path.
        /// </summary>
        /// <param name="context">The <see cref="CodeGenerationContext"/> to use to carry out the code generation process.</param>
        /// <returns>The output (DB) path.</returns>
        protected virtual string GetOutputPath(CodeGenerationContext context)
        {
            // For example, OutputPath "bin" and name "calc.db" give "bin/data/SharedBT/calc.db".
            return Path.Combine(context.OutputPath, "data", "SharedBT", _outputDbName);
        }

        private static void CreateDirectory(string outputDbPath)
        {
            string directory = Path.GetDirectoryName(outputDbPath);

            // A bare file name has no directory part, and Directory.CreateDirectory throws on an
            // empty string.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Validates the parameter.
        /// </summary>
        /// <param name="context">The <see cref="CodeGenerationContext"/> to use to carry out the code generation process.</param>
        protected virtual void ValidateParameter(CodeGenerationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.OutputPath == null)
            {
                throw new ArgumentException("Output path should not be null");
            }
        }

        private static void DeleteExistingFile(string outputDbPath)
        {
            if (File.Exists(outputDbPath))
            {
                File.Delete(outputDbPath);
            }
        }

        /// <summary>
        /// Get property value.
        /// </summary>
        /// <typeparam name="T">The target type to convert the value to.</typeparam>
        /// <param name="propertyInfo">The <see cref="PropertyInfoCollection"/> instance;</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The value casted to T.</returns>
        protected static T GetPropertyValue<T>(PropertyInfoCollection propertyInfo, string propertyName)
        {
            // Throws instead of returning default(T), so a missing mapping cannot become a silent
            // zero or null in the generated table.
            if (propertyInfo.TryGetPropertyValue(propertyName, out T mappingValue))
            {
                return mappingValue;
            }

            throw new KeyNotFoundException("Could not find the key: " + propertyName);
        }

        private static void EncryptDatabase(IDbCryptoService cryptoService, string dbPath)
        {
            // The encrypted copy goes beside the source with an "e" appended, so "out/x.db"
            // becomes "out/x.dbe"; the source must stay intact until encryption has finished.
            string dbEncryptedPath = FormattableString.Invariant($"{dbPath}e");
            cryptoService.EncryptDb(dbPath, dbEncryptedPath);
            // The plain file is deleted before the move because File.Move does not overwrite an
            // existing target; afterwards the encrypted file sits under the original name.
            File.Delete(dbPath);
            File.Move(dbEncryptedPath, dbPath);
        }
    }
}
