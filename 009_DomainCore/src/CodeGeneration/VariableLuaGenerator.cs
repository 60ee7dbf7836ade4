// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using Domain.Core.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Produces Variables.lua by copying a template file into the output directory and registering it
/// for compilation, without building LuaData.
/// </summary>
internal class VariableLuaGenerator : LuaCodeGenerator
{
    #region Constructors

    public VariableLuaGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
    {
    }

    #endregion Constructors

    #region Methods

    protected override Task<LuaData> GenerateLuaDataAsync()
    {
        throw new System.NotSupportedException();
    }

    private string GetTemplatePath(string templateFileName)
    {
        // The template directory comes from the shared CodeGenerationContext, so all templates
        // resolve against the same location.
        return Path.Combine(CodeGenerationContext.TemplatePath, templateFileName);
    }

    private const string VariableLuaFileName = "Variables.lua";

    /// <summary>
    /// Steps run in order: report progress, check that the template exists, create the output
    /// directory and path, copy the file, register it, then return success.
    /// </summary>
    public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
    {
        CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_VARIABLES"));


        var templatePath = GetTemplatePath(VariableLuaFileName);
        // A missing template throws before CreateDirectoryAndGetOutputFilePath runs, so no output
        // file is written.
        if (!File.Exists(templatePath))
        {
            throw new FileNotFoundException("Input lua file not found ");
        }
        var generatedFile = CreateDirectoryAndGetOutputFilePath(VariableLuaFileName);

        // The overwrite flag lets a rerun replace an earlier Variables.lua instead of failing
        // because the file already exists.
        File.Copy(templatePath, generatedFile, true);
        // Registration follows the copy, so the path handed to AddForCompilation already exists on
        // disk.
        AddForCompilation(generatedFile);

        // No asynchronous work happens here; the result is wrapped in an already-completed task.
        return await Task.FromResult(GenerationOutput.Success).ConfigureAwait(false);
    }
    #endregion Methods
}
