/*
 * Holds the settings and services that one generation run shares, and collects the paths of files
 * to compile. Callers fill the properties, then call ValidateContext so that a missing required
 * setting fails early instead of deep inside generation. The concurrent bag lets several threads
 * add file paths at the same time.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CodeGeneration
{
    internal class CodeGenerationContext
    {
        /// <summary>
        /// ConcurrentBag keeps no order and keeps duplicates, so readers of FilesToCompile must not
        /// rely on the order in which paths were added.
        /// </summary>
        private readonly ConcurrentBag<string> _filesToCompile = new ConcurrentBag<string>();

        public StoreInfo StoreInfo { get; set; }

        public BindingGenerator BindingGenerator { get; set; }

        public string OutputPath { get; set; }

        public IPropertyValueCache PropertyValueCache { get; set; }

        public IVariableTypeCache VariableTypeCache { get; set; }

        public string SourceRootPath { get; set; }

        public string TemplatePath { get; set; }

        public GenerationType GenerationType { get; set; }

        public IDataChangeTracker ChangeTracker { get; set; }

        public ProgressReporter ProgressReporter { get; set; }

        /// <summary>
        /// This returns the bag itself behind a read-only interface, so paths added later still
        /// show through a reference taken earlier.
        /// </summary>
        public IReadOnlyCollection<string> FilesToCompile => _filesToCompile;

        /// <summary>
        /// Checks six properties in a fixed order and throws for the first null one found. Empty
        /// strings pass. VariableTypeCache, ChangeTracker, ProgressReporter and GenerationType are
        /// not checked.
        /// </summary>
        public void ValidateContext()
        {
            if (OutputPath == null)
            {
                throw Exceptions.ArgumentNull(nameof(OutputPath));
            }

            if (PropertyValueCache == null)
            {
                throw Exceptions.ArgumentNull(nameof(PropertyValueCache));
            }

            if (SourceRootPath == null)
            {
                throw Exceptions.ArgumentNull(nameof(SourceRootPath));
            }

            if (StoreInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(StoreInfo));
            }

            if (TemplatePath == null)
            {
                throw Exceptions.ArgumentNull(nameof(TemplatePath));
            }

            if (BindingGenerator == null)
            {
                throw Exceptions.ArgumentNull(nameof(BindingGenerator));
            }
        }

        /// <summary>
        /// The path is stored as given, including null or a repeated path.
        /// </summary>
        public void AddFileToCompile(string filePath)
        {
            _filesToCompile.Add(filePath);
        }
    }
}
