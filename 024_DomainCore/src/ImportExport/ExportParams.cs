/*
 * Export settings: a required, non-null export path and an optional separator that may stay null.
 */
using System;

namespace Domain.Core.ImportExport
{
	public class ExportParams
	{
		public ExportParams(string exportPath)
		{
			ExportPath = exportPath ?? throw new ArgumentNullException(nameof(exportPath));
		}

		public string ExportPath { get; }

		public string Separator { get; set; }
	}
}
