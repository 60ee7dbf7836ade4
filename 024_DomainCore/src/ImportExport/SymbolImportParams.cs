/*
 * Import settings for symbols that add an equipment name, filter index, scan rate, container
 * selection, password and format details to the base import settings.
 * SelectSymbolContainerCallback takes a list of strings and returns one string. The selected
 * equipment is kept in a private field that is reached only through the internal set and get
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.ImportExport
{
    public class SymbolImportParams : ImportParams
	{
		private Equipment _selectedEquipment;

		public SymbolImportParams(string filePath, ImportFileType fileType, Common.StoreInfo storeInfo, ProgressReporter progressReporter)
			: base(filePath, fileType, storeInfo, progressReporter)
		{

		}

		public string EquipmentName { get; set; }

		public int FilterIndex { get; set; }

		public string ScanRate { get; set; }

		public Func<IList<string>, string> SelectSymbolContainerCallback { get; set; }

		public string SelectedContainer { get; set; }

		public SecureString Password { get; set; }

		public string SystemModeInfo { get; set; }

		public string FileFormat { get; set; }

		public bool IsSymbolUpdate { get; set; }

		internal void SetSelectedEquipment(Equipment equipment)
		{
			_selectedEquipment = equipment;
		}

		internal Equipment GetSelectedEquipment()
		{
			return _selectedEquipment;
		}
	}
}
