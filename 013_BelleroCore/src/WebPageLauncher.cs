using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace Bellero.Core
{
	/// <summary>
	///   Helper class to launch a HTML file with the default application of the current user.
	/// </summary>
	public static class WebPageLauncher
	{
		/// <summary>
		///   Launches the specified file with the same application
		///   which is used to display HTML pages by the current Windows user.
		/// </summary>
		/// <param name="filePath">Full path to the file which should be opened.</param>
		/// <returns>
		///   <see langword="true" /> if the operation is probably successful;
		///   <see langword="false" /> if the necessary application could not be found or failed to start.
		/// </returns>
		public static bool LaunchWithDefaultApp(string filePath)
		{
			if (filePath == null) {
				throw new ArgumentNullException(nameof(filePath));
			}
			// The browser registered for http is tried first; the shell association of the file is
			// only the fallback.
			if (FindAndLaunchWithDefaultApp(filePath)) {
				return true;
			}
			try {
				// go to fallback mode
				Process.Start(filePath);
				return true;
			}
			catch (Exception) {
				// Operation failed
				return false;
			}
		}

		private static bool FindAndLaunchWithDefaultApp(string filePath)
		{
			var cmdRecord = GetBrowserAppPathWithArgs();
			if (cmdRecord == null) {
				return false;
			}
			// A registry command such as "C:\app.exe" -- "%1" splits on quotes into ["",
			// C:\app.exe, " -- ", %1, ""]; index 1 is the executable and the rest become
			// arguments.
			var pathBuilder = cmdRecord.Split('"');
			if (pathBuilder.Length > 1) {
				var exePath = pathBuilder[1];
				// Each %1 placeholder is replaced with the file path; pieces are joined with
				// the quotes put back, so quoted arguments stay whole.
				var args = string.Join("\"", pathBuilder.Skip(2).Select(arg => arg.Replace("%1", filePath)));
				return TryLaunchWithPath(exePath, args);
			}
			// Without quotes the whole command is taken as the executable and the file path is the
			// only argument.
			return TryLaunchWithPath(pathBuilder[0], filePath);
		}

		private static string GetBrowserAppPathWithArgs()
		{
			var progId = GetProgId();
			if (progId == null) {
				return null;
			}
			// The ProgId from the user's choice is looked up under HKEY_CLASSES_ROOT to get its
			// open command; the default value is read by passing null.
			using (var cmdKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command")) {
				return cmdKey?.GetValue(null)?.ToString();
			}
		}

		private static string GetProgId()
		{
			using (var progIdKey = Registry.CurrentUser.OpenSubKey(
				@"Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice")) {
				// Returns null when the user has never chosen an http handler, which sends the
				// caller to the fallback.
				return progIdKey?.GetValue("Progid")?.ToString();
			}
		}

		private static bool TryLaunchWithPath(string exePath, string args)
		{
			try {
				// UseShellExecute is false so the path is started as an executable rather than
				// resolved through file associations.
				Process.Start(new ProcessStartInfo {
					UseShellExecute = false,
					FileName = exePath,
					Arguments = args
				});
				return true;
			}
			catch (Exception) { }
			return false;
		}
	}
}
