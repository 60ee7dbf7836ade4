/*
 * Export settings for users, adding an optional SecureString password to the export path.
 */
using System.Security;

namespace Domain.Core.ImportExport
{
	public class UserExportParams : ExportParams
	{
		public UserExportParams(string filePath)
			: base(filePath)
		{

		}

		public SecureString Password { get; set; }
	}
}
