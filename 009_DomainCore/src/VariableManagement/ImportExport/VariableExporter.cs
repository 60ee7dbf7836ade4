/*
 * Exports variables as CSV by plugging a VariableExportGenerator into the CsvExporterBase
 * pipeline. EnumerateData streams each RawData row from the generator as it is produced, passing
 * along the base class's progress reporter and the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal class VariableExporter : CsvExporterBase
    {
        /// <summary>
        /// Version 2.0 release is required to make Symbol Library export compatible with Symbol 4.0/4.1.
        /// </summary>
        protected override string FileVersion { get; set; } = "2.0";
        private readonly VariableExportGenerator _variableExportGenerator;
        internal VariableExporter(IVariableService variableService, IDomainServiceProvider domainServiceProvider)
        {
            _variableExportGenerator = new VariableExportGenerator(variableService, domainServiceProvider);
            // Turns on the base class's separator keyword option for this exporter.
            IncludeSeparatorKeyword = true;
        }

        protected override async IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams
            , [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // exportParams is not used here; the generator alone decides which rows are produced.
            await foreach (var rawData in _variableExportGenerator.EnumerateData(ProgressReporter, cancellationToken).ConfigureAwait(false))
            {
                yield return rawData;
            }
        }
    }
}
