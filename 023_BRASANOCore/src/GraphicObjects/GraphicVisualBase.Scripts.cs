using Bellero.ScriptServices;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using System;

namespace BRASANO.Core.GraphicObjects
{
	public abstract partial class GraphicVisualBase
	{
		/// <summary>
		/// Merge script from <paramref name="fileName"/> and <paramref name="type"/> with '.lua' as extension 
		/// into <paramref name="table"/> by overriding existing values. Script is searched throughout the folders
		/// </summary>
		protected static void MergeScript(string fileName, string type, IScriptTable table, params string[] dirs)
		{
			if (table == null) throw new ArgumentNullException(nameof(table));

			// The relative path is "{type}\{fileName}.lua", searched across dirs.
			string filePath = FilePaths.GetAnyFilePath(FormattableString.Invariant($"{type}\\{fileName}.lua"), dirs);
			if (filePath == null)
				return;

			var scriptTable = ScriptProvider.Instance.Get(filePath, false, true);
			if (scriptTable == null)
				return;
			
			// Tables are stored as wrapped tables and other results as plain values, so callers
			// can read both by member name.
			table.SetMemberValue(fileName, scriptTable.IsTable() ? (object)scriptTable.GetWrappedTable() : scriptTable.ToValue());
		}

		/// <summary>
		/// Get the view model table from the script table
		/// </summary>
		protected IScriptTable GetViewModelScript(IScriptTable script)
		{
			if (script == null) throw new ArgumentNullException(nameof(script));
			var viewModelScript = script["BTViewModel"];
			// A missing or non-table entry gives an empty table, so callers never receive null.
			return viewModelScript != null && viewModelScript.IsTable()
												? viewModelScript
												: NeoLuaHelper.CreateTable();
		}

		/// <summary>
		/// Get the private properties table from the script table
		/// </summary>
		protected IScriptTable GetPrivatePropertiesScript(IScriptTable script)
		{
			if (script == null) throw new ArgumentNullException(nameof(script));
			var privateProperties = script["PrivatePropertyValues"];
			return privateProperties != null && privateProperties.IsTable()
												? privateProperties
												: NeoLuaHelper.CreateTable();
		}

		/// <summary>
		/// Merge base, type and styles script from BelleRo folder with Default as parent into <paramref name="script"/>
		/// </summary>
		/// <param name="type">Type of building block</param>
		/// <param name="script">Script to merge</param>
		protected void MergeBelleRoScript(string type, IScriptTable script)
		{
			if (script == null) throw new ArgumentNullException(nameof(script));

			string filePath = FilePaths.GetBelleroScriptFilePath(FormattableString.Invariant($"{type}.lua"), GetBelleRoScriptFolders());
			if (filePath == null)
				return;

			var scriptTable = ScriptProvider.Instance.Get(filePath, false, true);
			if (scriptTable == null) return;
			
			script.Merge(scriptTable);
		}

		/// <summary>
		/// Get folders applyable to this object and ordered to find specific files, especially styles
		/// </summary>
		protected virtual string[] GetBelleRoScriptFolders()
		{
			// Order matters for the file search; Type is the most specific folder.
			return new[] { "Theme", "Default", Type };//Type is the lowest level to search in
		}


		private IScriptTable GetFunction(string functionName, params object[] args)
		{
			var scriptTable = Script;
			if (scriptTable == null)
				return null;

			// Checking the key first avoids invoking a missing member.
			if (!scriptTable.ContainsKey(functionName)) //The key does not exist
				return null;

			//Access to functionName only once - it might raise proxy event or throw exception
			var function = scriptTable.Invoke(functionName, args);
			// Non-function values are treated as absent, so a script can define a same-named plain
			// value without it being called.
			if (function == null || function.Type() != "function")
				return null;

			return function;
		}

		private IScriptTable GetStateFunction(string propertyName)
		{
			return GetFunction(nameof(State), this, propertyName);
		}

		private IScriptTable GetValidationFunction(string propertyName)
		{
			return GetFunction("PropertyValidationFunction", propertyName);
		}

		private void InitializeScript()
		{
			// Without scripts only an empty view model is created, and it is kept across calls;
			// PrivateProperties stays null.
			if (!RequireScript)
			{
				if (_viewModelScript == null)
				{
					_viewModelScript = NeoLuaHelper.CreateTable().GetWrappedTable();
				}
				return;
			}

			if (_script != null)
			{
				return;
			}

			// Guarded by _script, so CreateScript runs once per theme until ResetTheme clears it.
			_script = CreateScript(Type);
			_viewModelScript = GetViewModelScript(_script).GetWrappedTable();
			_privatePropertiesScript = GetPrivatePropertiesScript(_script).GetWrappedTable();
		}
	}
}
