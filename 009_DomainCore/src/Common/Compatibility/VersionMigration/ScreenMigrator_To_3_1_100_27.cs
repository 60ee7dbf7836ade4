/*
 * Migrates a project's cached screen, content and script files to a newer layout. It reads each
 * legacy .dat file into nested dictionaries and lists with LegacyFileMigrator, edits those
 * structures in place, and writes them back. MigrateAsync runs the passes in a fixed order: delete
 * binding files that have no matching panel file, turn script tokens into binding entries while
 * retyping constants, move font numbers into resource entries, rename alarm summary columns, stamp
 * FullName on properties, and renumber channels behind a gate. The passes share no state except
 * the cache path, and each one rereads the files from disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.ProjectManagement;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
	internal class ScreenMigrator_To_3_1_100_27 : LegacyMigrationItemBase
	{
		/// <summary>
		/// Matches validation IDs that begin with ConditionTrigger_, digits, an underscore and more
		/// digits, such as ConditionTrigger_4_17. The match is anchored only at the start, so any
		/// trailing text is allowed. UpdateTriggerInfo uses it to choose which trigger blocks to
		/// inspect.
		/// </summary>
		private static readonly Regex ConditionTriggerRegex = new Regex("^(ConditionTrigger_)(\\d{1,})(_)(\\d{1,})", RegexOptions.Compiled);

		/// <summary>
		/// Option_ block IDs, such as Option_2_5. UpdateConstantType treats them the same as
		/// Constant_ IDs.
		/// </summary>
		private static readonly Regex ConstantOptionRegex = new Regex("^(Option_)(\\d{1,})(_)(\\d{1,})", RegexOptions.Compiled);

		/// <summary>
		/// Constant_ block IDs. These, together with Option_ IDs, are the only blocks whose Type is
		/// retyped from Int/Float to Long/Double.
		/// </summary>
		private static readonly Regex ConstantRegex = new Regex("^(Constant_)(\\d{1,})(_)(\\d{1,})", RegexOptions.Compiled);

		/// <summary>
		/// DataLoggingVariable_ block IDs. These are the only blocks whose Property text has
		/// OutputFileName renamed to FileName.
		/// </summary>
		private static readonly Regex DataLoggingRegex = new Regex("^(DataLoggingVariable_)(\\d{1,})(_)(\\d{1,})", RegexOptions.Compiled);

		/// <summary>
		/// The root of the project cache. The Screens, Contents and Scripts folder paths are all
		/// built from it.
		/// </summary>
		private readonly string _currentProjectCachePath;

		/// <summary>
		/// Maps a screen object Type to where its numeric font lives. Item1 selects the lookup
		/// style: Type means a "Type" entry inside the object's "Font" property, and FontType means
		/// a "FontType" entry directly in the property list. Item2 is null when the object's own
		/// property list is searched. Otherwise it names the properties whose Value lists are
		/// searched one by one, for example the "on" and "off" lists of a ToggleSwitch. For
		/// N-StateLamp, each state inside "States" is searched.
		/// </summary>
		private readonly IDictionary<string, Tuple<FontTypeEnumName, string[]>> _fontSupportedDict = new Dictionary<string, Tuple<FontTypeEnumName, string[]>>
		{
			{
				"TextBox",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, null)
			},
			{
				"WebBrowser",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.FontType, null)
			},
			{
				"ToggleSwitch",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, new[]
				{
					"on",
					"off"
				})
			},
			{
				"Switch",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, new[]
				{
					"press",
					"release"
				})
			},
			{
				"StringDisplay",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, null)
			},
			{
				"NumericDisplay",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, null)
			},
			{
				"RecipeDropdownList",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, null)
			},
			{
				"N-StateLamp",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, new[] { "States" })
			},
			{
				"IngredientViewer",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.FontType, null)
			},
			{
				"FileManager",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.FontType, null)
			},
			{
				"DropdownList",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.Type, null)
			},
			{
				"AlarmSummary",
				new Tuple<FontTypeEnumName, string[]>(FontTypeEnumName.FontType, null)
			}
		};

		/// <summary>
		/// The member names are the property Names looked up through ToString() in
		/// ExtractFontTypeAndUpdate, so renaming a member changes which property is matched.
		/// </summary>
		private enum FontTypeEnumName
		{
			Type,
			FontType
		}

		/// <summary>
		/// The progress message key the base class shows while this step runs.
		/// </summary>
		public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_SCREEN";

		public override ObjectType ObjectType => ObjectType.Screen;

		private const int IndexValue = 2;

		/// <summary>
		/// These constants hold the same text that UpdateSortColumnName and ChangeDateToActiveDate
		/// compare and write as literals, so a change to one must be matched in the other.
		/// </summary>
		public const string ActiveDate = "Active Date";

		public const string Date = "Date";

		public const string Title = "Title";

		/// <summary>
		/// Only the cache path is kept from the dependency. Everything else the base class needs
		/// comes from the base constructor.
		/// </summary>
		public ScreenMigrator_To_3_1_100_27(IMigrationDependency migrationDependency)
			: base(migrationDependency)
		{
			_currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
		}

		/// <summary>
		/// All the work is synchronous file I/O, so the method returns an already completed task.
		/// Each pass reopens the files that earlier passes wrote, which makes this order the order
		/// in which the edits pile up.
		/// </summary>
		protected override Task MigrateAsync()
		{
			// Runs first so that binding files left behind by deleted panels are gone before the
			// token pass appends to the binding file of every remaining panel.
			RemoveOrphanBindingFiles();
			WriteScriptTokenBindings();
			// Runs after the token pass, so it sees any binding files that pass created or
			// rewrote. UpdateBinding adds fonts only where Screen.Resource holds a Children list.
			WriteFontBindings();
			UpdateAlarmSummarySortColumns();
			// Rewrites every readable panel file in Screens and Contents, even when nothing in it
			// changed.
			AddFullNamesToScreenObjects();
			// Channel indexes are shifted by one only when CanUpdateChannelsIndex allows it.
			UpdateChannelNumbers();
			return Task.CompletedTask;
		}

		private void RemoveOrphanBindingFiles()
		{
			// Scripts is not scanned here. Orphans are looked for only beside screen and content
			// panels.
			CorrectProjectCorruptedPanelFile(GetScreenPath());
			CorrectProjectCorruptedPanelFile(GetContentsPath());
		}

		private void WriteScriptTokenBindings()
		{
			WriteScriptTokenBindingsInFolder(GetScreenPath());
			WriteScriptTokenBindingsInFolder(GetContentsPath());
			// Scripts is included here, so script files also feed the panel-id parsing and
			// binding-file logic in WriteScriptTokenBindingsInFolder.
			WriteScriptTokenBindingsInFolder(GetScriptsPath());
		}

		private void UpdateChannelNumbers()
		{
			// CanUpdateChannelsIndex returns a constant false, so MigrateAsync leaves channel
			// numbers as they are and the calls below do not run.
			if (!CanUpdateChannelsIndex())
			{
				return;
			}
			// Screen-binding files are processed before the script files in each folder. The two
			// passes touch different files, so their results do not depend on each other.
			UpdateChannelsNoInScreenBinding(GetScreenPath());
			UpdateChannelsNoInScreenBinding(GetContentsPath());
			UpdateChannelsNoInScriptBinding(GetScreenPath());
			UpdateChannelsNoInScriptBinding(GetContentsPath());
		}

		private void WriteFontBindings()
		{
			WriteFontBindingsInFolder(GetScreenPath());
			WriteFontBindingsInFolder(GetContentsPath());
		}

		private void UpdateAlarmSummarySortColumns()
		{
			UpdateAlarmSummarySortColumnName(GetScreenPath());
			UpdateAlarmSummarySortColumnName(GetContentsPath());
		}

		private void AddFullNamesToScreenObjects()
		{
			AddFullNameScreenObjectProperties(GetScreenPath());
			AddFullNameScreenObjectProperties(GetContentsPath());
		}

		private string GetScreenPath()
		{
			// The C# literal holds two backslash characters, so a cache path ending in cache
			// becomes cache\\Screens. The other two folder getters follow the same pattern.
			return _currentProjectCachePath + "\\\\Screens";
		}

		private string GetContentsPath()
		{
			return _currentProjectCachePath + "\\\\Contents";
		}

		private string GetScriptsPath()
		{
			return _currentProjectCachePath + "\\\\Scripts";
		}

		/// <summary>
		/// Deletes each *.binding.dat file whose panel file is absent. GetFileNameWithoutExtension
		/// strips only the final .dat, so panel3.binding.dat gives panel3.binding, and the first
		/// dot-separated part, panel3, is checked as panel3.dat in the same folder.
		/// </summary>
		private static void CorrectProjectCorruptedPanelFile(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] bindingFiles = Directory.GetFiles(directory, "*.binding.dat").ToArray();
			if (!bindingFiles.Any())
			{
				return;
			}
			foreach (string bindingFile in bindingFiles)
			{
				// Directory.GetFiles already returns paths that include the directory. When that
				// path is rooted, Path.Combine hands it back unchanged.
				string bindingFilePath = Path.Combine(directory, bindingFile);
				string[] nameParts = Path.GetFileNameWithoutExtension(bindingFilePath).Split('.');
				if (nameParts.Length == 0)
				{
					break;
				}
				if (!File.Exists(Path.Combine(directory, nameParts[0] + ".dat")))
				{
					File.Delete(bindingFilePath);
				}
			}
		}

		/// <summary>
		/// For each non-binding .dat file, it collects script tokens and retypes constants in the
		/// panel data, then appends binding entries to that panel's binding file, creating the file
		/// if it is absent. The filter looks for "binding" anywhere in the full path.
		/// </summary>
		private void WriteScriptTokenBindingsInFolder(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] files = (from f in Directory.GetFiles(directory, "*.dat")
				where !f.Contains("binding")
				select f).ToArray();
			foreach (string file in files)
			{
				IDictionary<string, object> tokenSavedData = LegacyFileMigrator.Read(file);
				string fileNameWithoutMultipleExtension = CompatibilityHelper.GetFileNameWithoutMultipleExtension(file);
				// The id is the text after the first case-insensitive "panel". For Panel12 the
				// start index is 0 + 5 = 5 and the id is 12. A name without "panel" gives -1 + 5 =
				// 4. A remainder that is not numeric makes Convert.ToInt32 throw and stops the
				// pass.
				int panelIdStart = fileNameWithoutMultipleExtension.IndexOf("panel", StringComparison.OrdinalIgnoreCase) + "panel".Length;
				int panelId = Convert.ToInt32(fileNameWithoutMultipleExtension.Substring(panelIdStart), CultureInfo.InvariantCulture);
				// The binding path is rebuilt from the parsed number with a lowercase "panel"
				// prefix, so Panel012.dat is paired with panel12.binding.dat.
				string bindingFilePath = directory + "\\panel" + panelId + ".binding.dat";
				bool isModified;
				string panelType;
				// GetTokenInfo both gathers tokens and edits tokenSavedData in place by retyping
				// constants and renaming data-logging properties. The panel file is therefore
				// written back whenever isModified is set, whether or not any tokens were found.
				List<TokenInfo> tokenInfo = GetTokenInfo(tokenSavedData, panelId, out panelType, out isModified);
				if (isModified)
				{
					LegacyFileMigrator.Write(file, tokenSavedData, IsLastStep);
				}
				// Null means the panel has no Type, Name or ListOperations entry. An empty list
				// still continues, so it rewrites an existing binding file or creates one with an
				// empty Bindings list.
				if (tokenInfo == null)
				{
					continue;
				}
				if (File.Exists(bindingFilePath))
				{
					IDictionary<string, object> collections = null;
					IDictionary<string, object> deserializeBindingFile = LegacyFileMigrator.Read(bindingFilePath);
					if (deserializeBindingFile != null)
					{
						// AddBindingToCollection returns the same dictionary it was given, so
						// collections is null only when the binding file could not be read.
						collections = AddBindingToCollection(tokenInfo, ref deserializeBindingFile);
					}
					if (collections != null)
					{
						LegacyFileMigrator.Write(bindingFilePath, collections, IsLastStep);
					}
					continue;
				}
				// The skeleton for a new binding file records the panel id and its Type text, with
				// a null Resource and an empty Bindings list for the tokens to be appended to.
				List<object> bindings = new List<object>();
				Dictionary<string, object> screen = new Dictionary<string, object>
				{
					{
						"ScreenId",
						panelId
					},
					{
						"ScreenType",
						panelType
					},
					{ "Resource", null },
					{ "Bindings", bindings }
				};
				IDictionary<string, object> newBindingFile = new Dictionary<string, object>
				{
					{ "Screen", screen }
				};
				IDictionary<string, object> newCollections = AddBindingToCollection(tokenInfo, ref newBindingFile);
				if (newCollections != null)
				{
					LegacyFileMigrator.Write(bindingFilePath, newCollections, IsLastStep);
				}
			}
		}

		/// <summary>
		/// Appends one binding entry per token to Screen.Bindings. It works only when Screen is a
		/// dictionary and Bindings is exactly a List&lt;object&gt;, and otherwise returns the input
		/// untouched. No existing entry is checked, so running it again on the same file appends
		/// duplicates. Operation-log tokens carry BindingType Alarm and SourceType OperationLog, so
		/// they reach OperationLogBindingDataToAdd through the Alarm branch.
		/// </summary>
		private IDictionary<string, object> AddBindingToCollection(IList<TokenInfo> tokenInfos, ref IDictionary<string, object> deserializeBindingFile)
		{
			object screenValue;
			if (deserializeBindingFile.TryGetValue("Screen", out screenValue) && screenValue is IDictionary<string, object> screen)
			{
				object bindingsValue;
				if (screen.TryGetValue("Bindings", out bindingsValue) && bindingsValue is List<object> bindings)
				{
					foreach (TokenInfo tokenInfo in tokenInfos)
					{
						if (tokenInfo.BindingType == "GraphicObject")
						{
							GraphicObjectBindingDataToAdd(tokenInfo, bindings);
						}
						if (tokenInfo.BindingType == "Alarm")
						{
							if (tokenInfo.SourceType == "Alarm")
							{
								AlarmBindingDataToAdd(tokenInfo, bindings);
							}
							else if (tokenInfo.SourceType == "OperationLog")
							{
								OperationLogBindingDataToAdd(tokenInfo, bindings);
							}
						}
						if (tokenInfo.BindingType == "Recipe")
						{
							RecipeBindingDataToAdd(tokenInfo, bindings);
						}
						if (tokenInfo.BindingType == "OperationLog")
						{
							OperationLogBindingDataToAdd(tokenInfo, bindings);
						}
					}
				}
			}
			return deserializeBindingFile;
		}

		/// <summary>
		/// Builds the nested binding shape used by all four builders: a binding with the token Name
		/// and a one-item Properties list whose entry carries the binding Value, the source Name,
		/// the Script flag and TokenId. The alarm source fills its group, level and variable fields
		/// with empty strings and uses -1 for AlarmGroupId and Expression. The Channels text is
		/// written as AlarmBindObjectType on both the source and the value.
		/// </summary>
		private static void AlarmBindingDataToAdd(TokenInfo tokenInfo, List<object> bindings)
		{
			Dictionary<string, object> source = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.SourceName },
				{
					"AlarmGroupName",
					string.Empty
				},
				{
					"Level",
					string.Empty
				},
				{
					"VariableName",
					string.Empty
				},
				{ "AlarmGroupId", -1 },
				{ "Expression", -1 },
				{ "Property", tokenInfo.Property },
				{
					"AlarmBindObjectType",
					BindingType.Channels.ToString()
				}
			};
			Dictionary<string, object> bindingValue = new Dictionary<string, object>
			{
				{ "Type", tokenInfo.Type },
				{ "BindingType", tokenInfo.BindingType },
				{ "Source", source },
				{ "FallbackValue", tokenInfo.FallbackValue },
				{ "Mode", tokenInfo.Mode },
				{ "Converter", tokenInfo.FallbackValue },
				{
					"AlarmBindObjectType",
					BindingType.Channels.ToString()
				}
			};
			Dictionary<string, object> property = new Dictionary<string, object>
			{
				{ "Value", bindingValue },
				{ "Name", tokenInfo.SourceName },
				{ "Script", tokenInfo.PropertyScript },
				{ "TokenId", tokenInfo.PropertyTokenId }
			};
			Dictionary<string, object> binding = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.Name },
				{
					"Properties",
					new List<object> { property }
				}
			};
			bindings.Add(binding);
		}

		/// <summary>
		/// The graphic-object source keeps the panel id and panel name captured in
		/// CreateScreenObjectToken, plus the IsExpression flag. The other builders do not write
		/// these fields.
		/// </summary>
		private static void GraphicObjectBindingDataToAdd(TokenInfo tokenInfo, List<object> bindings)
		{
			Dictionary<string, object> source = new Dictionary<string, object>
			{
				{ "Type", tokenInfo.SourceType },
				{ "PanelId", tokenInfo.SourcePanelId },
				{ "PanelName", tokenInfo.SourcePanelName },
				{ "IsExpression", tokenInfo.SourceIsExpression },
				{ "Name", tokenInfo.SourceName },
				{ "Property", tokenInfo.Property }
			};
			Dictionary<string, object> bindingValue = new Dictionary<string, object>
			{
				{ "Type", tokenInfo.Type },
				{ "BindingType", tokenInfo.BindingType },
				{ "Source", source },
				{ "FallbackValue", tokenInfo.FallbackValue },
				{ "Mode", tokenInfo.Mode },
				{ "Converter", tokenInfo.FallbackValue }
			};
			Dictionary<string, object> property = new Dictionary<string, object>
			{
				{ "Value", bindingValue },
				{ "Name", tokenInfo.SourceName },
				{ "Script", tokenInfo.PropertyScript },
				{ "TokenId", tokenInfo.PropertyTokenId }
			};
			Dictionary<string, object> binding = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.Name },
				{
					"Properties",
					new List<object> { property }
				}
			};
			bindings.Add(binding);
		}

		/// <summary>
		/// The source marks itself with AlarmBindObjectType OperationLog, while the outer value
		/// carries the Channels text. Its FallbackValue, and so its Converter, is the "0.0" set by
		/// CreateOperationLogToken.
		/// </summary>
		private static void OperationLogBindingDataToAdd(TokenInfo tokenInfo, List<object> bindings)
		{
			Dictionary<string, object> source = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.SourceName },
				{ "Expression", -1 },
				{ "Property", tokenInfo.Property },
				{ "AlarmBindObjectType", "OperationLog" }
			};
			Dictionary<string, object> bindingValue = new Dictionary<string, object>
			{
				{ "Type", tokenInfo.Type },
				{ "BindingType", tokenInfo.BindingType },
				{ "Source", source },
				{ "FallbackValue", tokenInfo.FallbackValue },
				{ "Mode", tokenInfo.Mode },
				{ "Converter", tokenInfo.FallbackValue },
				{
					"AlarmBindObjectType",
					BindingType.Channels.ToString()
				}
			};
			Dictionary<string, object> property = new Dictionary<string, object>
			{
				{ "Value", bindingValue },
				{ "Name", tokenInfo.SourceName },
				{ "Script", tokenInfo.PropertyScript },
				{ "TokenId", tokenInfo.PropertyTokenId }
			};
			Dictionary<string, object> binding = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.Name },
				{
					"Properties",
					new List<object> { property }
				}
			};
			bindings.Add(binding);
		}

		/// <summary>
		/// The recipe source uses Expression 1 and a RecipeBindingIdentifier of RecipeControl. This
		/// is the only builder that writes a null Converter whatever the token holds.
		/// </summary>
		private static void RecipeBindingDataToAdd(TokenInfo tokenInfo, List<object> bindings)
		{
			Dictionary<string, object> source = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.SourceName },
				{ "Expression", 1 },
				{ "Property", tokenInfo.Property },
				{ "RecipeBindingIdentifier", "RecipeControl" }
			};
			Dictionary<string, object> bindingValue = new Dictionary<string, object>
			{
				{ "Type", tokenInfo.Type },
				{ "BindingType", tokenInfo.BindingType },
				{ "Source", source },
				{ "FallbackValue", tokenInfo.FallbackValue },
				{ "Mode", tokenInfo.Mode },
				{ "Converter", null }
			};
			Dictionary<string, object> property = new Dictionary<string, object>
			{
				{ "Value", bindingValue },
				{ "Name", tokenInfo.SourceName },
				{ "Script", tokenInfo.PropertyScript },
				{ "TokenId", tokenInfo.PropertyTokenId }
			};
			Dictionary<string, object> binding = new Dictionary<string, object>
			{
				{ "Name", tokenInfo.Name },
				{
					"Properties",
					new List<object> { property }
				}
			};
			bindings.Add(binding);
		}

		/// <summary>
		/// Adds an alarm token for an AlarmVariable_ block. Unlike the other collectors, it needs
		/// only TokenId: a missing SelectedObjectName or Property passes null, and a null property
		/// path becomes an empty Property dictionary. The (long) cast unboxes, so a TokenId stored
		/// as any other type throws InvalidCastException.
		/// </summary>
		private void AddAlarmObjectInfos(ref List<TokenInfo> tokenInfos, string validationId, IDictionary<string, object> destination)
		{
			if (Regex.IsMatch(validationId, "^(AlarmVariable_)(\\d{1,})(_)(\\d{1,})"))
			{
				destination.TryGetValue("SelectedObjectName", out var selectedObjectName);
				destination.TryGetValue("Property", out var property);
				destination.TryGetValue("TokenId", out var tokenId);
				if (tokenId != null)
				{
					tokenInfos.Add(CreateAlarmToken(validationId, selectedObjectName?.ToString(), property?.ToString(), (long)tokenId));
				}
			}
		}

		/// <summary>
		/// Adds an operation-log token only when an OperationLogVariable_ block has
		/// SelectedObjectName, Property and TokenId. Any missing entry skips the block silently.
		/// </summary>
		private void AddOperationLogObjectInfos(ref List<TokenInfo> tokenInfos, string validationId, IDictionary<string, object> destination)
		{
			if (Regex.IsMatch(validationId, "^(OperationLogVariable_)(\\d{1,})(_)(\\d{1,})"))
			{
				destination.TryGetValue("SelectedObjectName", out var selectedObjectName);
				destination.TryGetValue("Property", out var property);
				destination.TryGetValue("TokenId", out var tokenId);
				if (selectedObjectName != null && property != null && tokenId != null)
				{
					tokenInfos.Add(CreateOperationLogToken(validationId, selectedObjectName.ToString(), property.ToString(), (long)tokenId));
				}
			}
		}

		/// <summary>
		/// Same rule as the operation-log collector, but for RecipeControlVariable_ blocks.
		/// </summary>
		private void AddRecipeInfos(ref List<TokenInfo> tokenInfos, string validationId, IDictionary<string, object> destination)
		{
			if (Regex.IsMatch(validationId, "^(RecipeControlVariable_)(\\d{1,})(_)(\\d{1,})"))
			{
				destination.TryGetValue("SelectedObjectName", out var selectedObjectName);
				destination.TryGetValue("Property", out var property);
				destination.TryGetValue("TokenId", out var tokenId);
				if (selectedObjectName != null && property != null && tokenId != null)
				{
					tokenInfos.Add(CreateRecipeToken(validationId, selectedObjectName.ToString(), property.ToString(), (long)tokenId));
				}
			}
		}

		/// <summary>
		/// Same rule for ScreenObjectVariable_ blocks. The token also records the panel id and
		/// screen name of the file being scanned, because graphic-object sources point at a
		/// specific panel.
		/// </summary>
		private void AddScreenObjectInfos(ref List<TokenInfo> tokenInfos, int panelId, string validationId, IDictionary<string, object> destination, string screenName)
		{
			if (Regex.IsMatch(validationId, "^(ScreenObjectVariable_)(\\d{1,})(_)(\\d{1,})"))
			{
				destination.TryGetValue("SelectedObjectName", out var selectedObjectName);
				destination.TryGetValue("Property", out var property);
				destination.TryGetValue("TokenId", out var tokenId);
				if (selectedObjectName != null && property != null && tokenId != null)
				{
					tokenInfos.Add(CreateScreenObjectToken(validationId, panelId, screenName, selectedObjectName.ToString(), property.ToString(), (long)tokenId));
				}
			}
		}

		/// <summary>
		/// The dotted property text is split on '.' and nested by GetProperty. Alarm tokens are
		/// TwoWay with no fallback.
		/// </summary>
		private TokenInfo CreateAlarmToken(string name, string sourceName, string property, long propertyTokenId)
		{
			return new TokenInfo
			{
				Name = name,
				Type = "Binding",
				BindingType = "Alarm",
				SourceType = "Alarm",
				SourceIsExpression = true,
				SourceName = sourceName,
				Property = GetProperty(property?.Split('.')),
				FallbackValue = null,
				Mode = "TwoWay",
				Converter = null,
				PropertyTokenId = propertyTokenId,
				PropertyScript = true
			};
		}

		/// <summary>
		/// The operation-log token is typed as an Alarm binding with SourceType OperationLog. This
		/// is what routes it in AddBindingToCollection. It is OneWay with fallback "0.0".
		/// </summary>
		private TokenInfo CreateOperationLogToken(string name, string sourceName, string property, long propertyTokenId)
		{
			return new TokenInfo
			{
				Name = name,
				Type = "Binding",
				BindingType = "Alarm",
				SourceType = "OperationLog",
				SourceIsExpression = true,
				SourceName = sourceName,
				Property = GetProperty(property?.Split('.')),
				FallbackValue = "0.0",
				Mode = "OneWay",
				Converter = null,
				PropertyTokenId = propertyTokenId,
				PropertyScript = true
			};
		}

		/// <summary>
		/// The recipe token is OneWay with SourceType Screen.
		/// </summary>
		private TokenInfo CreateRecipeToken(string name, string sourceName, string property, long propertyTokenId)
		{
			return new TokenInfo
			{
				Name = name,
				Type = "Binding",
				BindingType = "Recipe",
				SourceType = "Screen",
				SourceIsExpression = true,
				SourceName = sourceName,
				Property = GetProperty(property?.Split('.')),
				FallbackValue = null,
				Mode = "OneWay",
				Converter = null,
				PropertyTokenId = propertyTokenId,
				PropertyScript = true
			};
		}

		/// <summary>
		/// This is the only factory that fills SourcePanelId and SourcePanelName.
		/// </summary>
		private TokenInfo CreateScreenObjectToken(string name, int sourcePanelId, string sourcePanelName, string sourceName, string property, long propertyTokenId)
		{
			return new TokenInfo
			{
				Name = name,
				Type = "Binding",
				BindingType = "GraphicObject",
				SourcePanelId = sourcePanelId,
				SourcePanelName = sourcePanelName,
				SourceType = "Screen",
				SourceIsExpression = true,
				SourceName = sourceName,
				Property = GetProperty(property?.Split('.')),
				FallbackValue = null,
				Mode = "OneWay",
				Converter = null,
				PropertyTokenId = propertyTokenId,
				PropertyScript = true
			};
		}

		/// <summary>
		/// Builds the nested property path from the last segment outward. ["Font","Size"] first
		/// makes {Name:Size}, then wraps it as {Name:Font, Property:{Name:Size}}. A null or empty
		/// list gives an empty dictionary, and a single "" segment gives {Name:""}.
		/// </summary>
		private IDictionary<string, object> GetProperty(IList<string> properties)
		{
			Dictionary<string, object> property = new Dictionary<string, object>();
			if (properties == null)
			{
				return property;
			}
			for (int index = properties.Count - 1; index >= 0; index--)
			{
				string segment = properties[index];
				if (property.Count == 0)
				{
					property.Add("Name", segment);
					continue;
				}
				Dictionary<string, object> innerProperty = property;
				property = new Dictionary<string, object>
				{
					{ "Name", segment },
					{ "Property", innerProperty }
				};
			}
			return property;
		}

		/// <summary>
		/// Walks ListOperations, then each operation's Children, then each child's Actions and
		/// Trigger, and collects tokens while retyping blocks in place. panelType is set before the
		/// Name check, so it holds the Type even when null is returned. A child's Trigger is
		/// examined only when that child also has Actions.
		/// </summary>
		private List<TokenInfo> GetTokenInfo(IDictionary<string, object> tokenSavedData, int panelId, out string panelType, out bool isModified)
		{
			isModified = false;
			List<TokenInfo> result = new List<TokenInfo>();
			panelType = "";
			if (!tokenSavedData.TryGetValue("Type", out object type))
			{
				return null;
			}
			panelType = type.ToString();
			if (!tokenSavedData.TryGetValue("Name", out object screenName))
			{
				return null;
			}
			if (!tokenSavedData.TryGetValue("ListOperations", out object listOperationsValue))
			{
				return null;
			}
			if (listOperationsValue is List<object> listOperations)
			{
				foreach (object operationItem in listOperations)
				{
					if (operationItem is IDictionary<string, object> operation && operation.TryGetValue("Children", out var childrenValue) && childrenValue is List<object> children)
					{
						foreach (object childItem in children)
						{
							if (!(childItem is IDictionary<string, object> child))
							{
								continue;
							}
							if (child.TryGetValue("Actions", out var actions) )
							{
								// The same list instance is passed down and returned, and every
								// collector adds to it in place.
								result = UpdateActionsInfo(panelId, ref isModified, actions as IDictionary<string, object>, result, screenName.ToString());
								if (child.TryGetValue("Trigger", out var trigger))
								{
									UpdateTriggerInfo(ref isModified, trigger as IDictionary<string, object>);
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Visits every value of a block dictionary. Lists go to UpdateActionsListInfo, and each
		/// nested dictionary is first treated as a block and then searched itself. Together with
		/// UpdateActionsListInfo, this recursion reaches every dictionary at any depth beneath the
		/// actions.
		/// </summary>
		private void UpdateActionsDictInfo(IDictionary<string, object> dictItems, int panelId, ref bool isModified, List<TokenInfo> tokenInfos, string screenName)
		{
			foreach (object entryValue in from x in dictItems
				select x.Value)
			{
				if (entryValue is List<object> scriptRows)
				{
					UpdateActionsListInfo(scriptRows, panelId, ref isModified, tokenInfos, screenName);
				}
				else
				{
					if (!(entryValue is IDictionary<string, object> subDictItem))
					{
						continue;
					}
					UpdateBlockValue(panelId, ref tokenInfos, screenName, subDictItem, ref isModified);
					UpdateActionsDictInfo(subDictItem, panelId, ref isModified, tokenInfos, screenName);
				}
			}
		}

		/// <summary>
		/// Only the Children list of the actions is walked. The list passed in is returned after
		/// being filled in place.
		/// </summary>
		private List<TokenInfo> UpdateActionsInfo(int panelId, ref bool isModified, IDictionary<string, object> actions, List<TokenInfo> tokenInfos, string screenName)
		{
			if (actions.TryGetValue("Children", out object children))
			{
				UpdateActionsListInfo(children as List<object>, panelId, ref isModified, tokenInfos, screenName);
			}
			return tokenInfos;
		}

		/// <summary>
		/// Each row is cast to a dictionary by the foreach, so a row of any other type throws
		/// InvalidCastException. Values are handled exactly as in UpdateActionsDictInfo.
		/// </summary>
		private void UpdateActionsListInfo(List<object> scriptRows, int panelId, ref bool isModified, List<TokenInfo> tokenInfos, string screenName)
		{
			foreach (IDictionary<string, object> scriptRow in scriptRows)
			{
				foreach (object entryValue in from x in scriptRow
					select x.Value)
				{
					if (entryValue is List<object> nestedScriptRows)
					{
						UpdateActionsListInfo(nestedScriptRows, panelId, ref isModified, tokenInfos, screenName);
					}
					else
					{
						if (!(entryValue is IDictionary<string, object> subDictItem))
						{
							continue;
						}
						UpdateBlockValue(panelId, ref tokenInfos, screenName, subDictItem, ref isModified);
						UpdateActionsDictInfo(subDictItem, panelId, ref isModified, tokenInfos, screenName);
					}
				}
			}
		}

		/// <summary>
		/// Blocks without a ValidationID are left alone. The four collectors test different
		/// prefixes, so at most one of them adds a token for a block.
		/// </summary>
		private void UpdateBlockValue(int panelId, ref List<TokenInfo> tokenInfos, string screenName, IDictionary<string, object> subDictItem, ref bool isModified)
		{
			if (subDictItem.TryGetValue("ValidationID", out var validationIdValue))
			{
				string validationId = PrimitiveValueConverter.ConvertToString(validationIdValue);
				AddScreenObjectInfos(ref tokenInfos, panelId, validationId, subDictItem, screenName);
				AddAlarmObjectInfos(ref tokenInfos, validationId, subDictItem);
				AddRecipeInfos(ref tokenInfos, validationId, subDictItem);
				AddOperationLogObjectInfos(ref tokenInfos, validationId, subDictItem);
				// The || short-circuits, so the data-logging rename is skipped whenever a constant
				// was retyped. Their prefixes never match the same ID, so both cannot apply
				// anyway.
				if (UpdateConstantType(validationId, subDictItem) || UpdateDataLoggingType(validationId, subDictItem))
				{
					isModified = true;
				}
			}
		}

		/// <summary>
		/// Retypes Constant_ and Option_ blocks from Int to Long and from Float to Double. It
		/// returns true only when it changed something, so already migrated blocks report no change
		/// and a rerun does not rewrite files for this reason.
		/// </summary>
		private bool UpdateConstantType(string validationId, IDictionary<string, object> destination)
		{
			if (ConstantRegex.IsMatch(validationId) || ConstantOptionRegex.IsMatch(validationId))
			{
				if (destination.TryGetValue("Type", out object type) )
				{
					if (type.Equals("Int"))
					{
						destination["Type"] = "Long";
						return true;
					}
					if (type.Equals("Float"))
					{
						destination["Type"] = "Double";
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Renames every OutputFileName in a DataLoggingVariable_ block's Property text, for
		/// example Logger.OutputFileName becomes Logger.FileName. The result no longer contains
		/// OutputFileName, so a rerun changes nothing.
		/// </summary>
		private bool UpdateDataLoggingType(string validationId, IDictionary<string, object> destination)
		{
			if (DataLoggingRegex.IsMatch(validationId) && destination.TryGetValue("Property", out var property) && property.ToString().Contains("OutputFileName"))
			{
				destination["Property"] = property.ToString().Replace("OutputFileName", "FileName");
				return true;
			}
			return false;
		}

		/// <summary>
		/// For ConditionTrigger_ blocks, it applies the constant retyping to the LeftValue and
		/// RightValue operand dictionaries. Each operand must carry its own ValidationID for the
		/// rule to match.
		/// </summary>
		private void UpdateTriggerInfo(ref bool isModified, IDictionary<string, object> trigger)
		{
			if (trigger.TryGetValue("ValidationID", out var validationId) && ConditionTriggerRegex.IsMatch(validationId.ToString()))
			{
				if (trigger.TryGetValue("LeftValue", out var leftValue) && leftValue is IDictionary<string, object> left && left.TryGetValue("ValidationID", out var leftValidationId) && UpdateConstantType(leftValidationId.ToString(), left))
				{
					isModified = true;
				}
				if (trigger.TryGetValue("RightValue", out var rightValue) && rightValue is IDictionary<string, object> right && right.TryGetValue("ValidationID", out var rightValidationId) && UpdateConstantType(rightValidationId.ToString(), right))
				{
					isModified = true;
				}
			}
		}

		/// <summary>
		/// Shifts channel indexes in binding files of two layouts: GraphicalObjects.Children,
		/// walked child by child, or Screen.Bindings, walked recursively. A file is written only
		/// when something changed. Nothing marks a file as done, so each run adds one again.
		/// </summary>
		public void UpdateChannelsNoInScreenBinding(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] bindingFiles = Directory.GetFiles(directory, "*.binding.dat").ToArray();
			foreach (string file in bindingFiles)
			{
				bool isModified = false;
				if (!File.Exists(file))
				{
					continue;
				}
				IDictionary<string, object> fileData = LegacyFileMigrator.Read(file);
				if (fileData == null)
				{
					continue;
				}
				if (fileData.TryGetValue("GraphicalObjects", out var graphicalObjectsValue) && graphicalObjectsValue is IDictionary<string, object> graphicalObjects && graphicalObjects.TryGetValue("Children", out var childrenValue) && childrenValue is List<object> children)
				{
					foreach (IDictionary<string, object> child in children)
					{
						IterateChannelsProperties(child, ref isModified);
					}
				}
				else if (fileData.TryGetValue("Screen", out var screenValue) && screenValue is IDictionary<string, object> screen && screen.TryGetValue("Bindings", out var bindingsValue) && bindingsValue is List<object> bindings)
				{
					foreach (IDictionary<string, object> binding in bindings)
					{
						IterateChannelChildrenRecursive(binding, ref isModified);
					}
				}
				if (isModified)
				{
					LegacyFileMigrator.Write(file, fileData, IsLastStep);
				}
			}
		}

		/// <summary>
		/// Shifts channel indexes inside script expressions of non-binding .dat files. Each file is
		/// written only when an index changed.
		/// </summary>
		public void UpdateChannelsNoInScriptBinding(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] files = (from f in Directory.GetFiles(directory, "*.dat")
				where !f.Contains("binding")
				select f).ToArray();
			foreach (string file in files)
			{
				bool isModified = false;
				if (!File.Exists(file))
				{
					continue;
				}
				IDictionary<string, object> fileData = LegacyFileMigrator.Read(file);
				if (fileData != null)
				{
					IterateListOperations(fileData, ref isModified);
					if (isModified)
					{
						LegacyFileMigrator.Write(file, fileData, IsLastStep);
					}
				}
			}
		}

		/// <summary>
		/// Gate for UpdateChannelNumbers. It returns a constant false.
		/// </summary>
		private bool CanUpdateChannelsIndex()
		{
			return false; 
		}

		/// <summary>
		/// For each property, it renames dotted Channels.N names, then either descends into a
		/// nested Value list or, for a GraphicObject binding value, shifts the index in its source
		/// property path. The second branch reads Value again because the first type test failed.
		/// </summary>
		private void IterateChannelsProperties(IDictionary<string, object> child, ref bool isModified)
		{
			if (!child.TryGetValue("Properties", out var propertiesValue) || !(propertiesValue is IList<object> properties))
			{
				return;
			}
			foreach (IDictionary<string, object> property in properties)
			{
				UpdateChannelPropertyName(property, ref isModified);
				if (property.TryGetValue("Value", out var value) && value is IList<object> propValue)
				{
					UpdateValueProp(propValue, ref isModified);
				}
				else if (property.TryGetValue("Value", out var bindingValue) && bindingValue is IDictionary<string, object> binding && binding.TryGetValue("BindingType", out var bindingType) && bindingType.Equals("GraphicObject") && binding.TryGetValue("Source", out var sourceValue) && sourceValue is IDictionary<string, object> source)
				{
					UpdateChannelsBindingValue(source, ref isModified);
				}
			}
		}

		/// <summary>
		/// Needs at least three segments, with the first exactly "Channels" and the second an
		/// integer: Channels.0.Value becomes Channels.1.Value. A two-part name such as Channels.0
		/// is left unchanged.
		/// </summary>
		private static void UpdateChannelPropertyName(IDictionary<string, object> prop, ref bool isModified)
		{
			if (prop.TryGetValue("Name", out var name))
			{
				string[] nameParts = name.ToString().Split('.');
				if (nameParts.Length >= 3 && nameParts[0].Equals("Channels") && nameParts[1].TryParseToInt32(out var channelNumber))
				{
					prop["Name"] = nameParts[0] + "." + (channelNumber + 1) + "." + string.Join(".", nameParts.Skip(2));
					isModified = true;
				}
			}
		}

		/// <summary>
		/// Nodes whose Children entry holds a list are walked. Any child that has a Children key is
		/// recursed into, and the rest are processed as leaves. A container's own Properties are
		/// processed only when its Children entry is not a list.
		/// </summary>
		private void IterateChannelChildrenRecursive(IDictionary<string, object> bindingValue, ref bool isModified)
		{
			if (bindingValue.TryGetValue("Children", out var childrenValue) && childrenValue is IList<object> children)
			{
				foreach (IDictionary<string, object> child in children)
				{
					if (child.TryGetValue("Children", out var _))
					{
						IterateChannelChildrenRecursive(child, ref isModified);
					}
					else
					{
						IterateChannelsProperties(child, ref isModified);
					}
				}
			}
			else
			{
				IterateChannelsProperties(bindingValue, ref isModified);
			}
		}

		/// <summary>
		/// Follows the path ListOperations → Children → Actions.Children → Statements.Expression.
		/// Operations, children and script rows are hard cast, so an entry that is not a dictionary
		/// throws.
		/// </summary>
		private void IterateListOperations(IDictionary<string, object> deserializeBindingFile, ref bool isModified)
		{
			if (!deserializeBindingFile.TryGetValue("ListOperations", out var listOperationsValue) || !(listOperationsValue is IList<object> listOperations))
			{
				return;
			}
			foreach (object operation in listOperations)
			{
				if (((IDictionary<string, object>)operation).TryGetValue("Children", out var childrenValue) && childrenValue is IList<object> children)
				{
					foreach (object child in children)
					{
						if (((IDictionary<string, object>)child).TryGetValue("Actions", out var actionsValue) && actionsValue is IDictionary<string, object> actions && actions.TryGetValue("Children", out var scriptRowsValue) && scriptRowsValue is IList<object> scriptRows)
						{
							foreach (object scriptRow in scriptRows)
							{
								if (((IDictionary<string, object>)scriptRow).TryGetValue("Statements", out var statementsValue) && statementsValue is IDictionary<string, object> statements && statements.TryGetValue("Expression", out var expressionValue) && expressionValue is IList<object> expression)
								{
									UpdateChannelsBindingValueInScript(expression, ref isModified);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shifts the bracketed index in a source property name when the text before '[' is exactly
		/// Channels. Only the single character after '[' is parsed, and the text from ']' onward is
		/// kept, so Channels[0].Value becomes Channels[1].Value.
		/// </summary>
		private static void UpdateChannelsBindingValue(IDictionary<string, object> source, ref bool isModified)
		{
			if (!source.TryGetValue("Property", out var propertyValue))
			{
				return;
			}
			if (propertyValue is IDictionary<string, object> property && property.TryGetValue("Name", out var nameValue))
			{
				string name = nameValue.ToString();
				if (name.Contains('['))
				{
					string prefix = name.Substring(0, name.IndexOf('['));
					if (prefix.Equals("Channels") && name.Substring(name.IndexOf('[') + 1, 1).TryParseToInt32(out var channelNumber))
					{
						string rest = name.Substring(name.IndexOf(']'));
						property["Name"] = prefix + "[" + (channelNumber + 1) + rest;
						isModified = true;
					}
				}
			}
		}

		/// <summary>
		/// Walks a list of expression nodes. ElementAccessExpression nodes are handed to
		/// UpdateElementAccessExpressionValue and not descended further. Any other node with an
		/// Expression list is searched recursively. Every element must be a dictionary, or Cast
		/// throws.
		/// </summary>
		private void UpdateChannelsBindingValueInScript(IList<object> expression, ref bool isModified)
		{
			foreach (IDictionary<string, object> node in expression.Cast<IDictionary<string, object>>())
			{
				if (node.TryGetValue("Type", out var type) && type.Equals("ElementAccessExpression"))
				{
					if (node.TryGetValue("Expression", out var expressionValue) && expressionValue is IList<object> exp)
					{
						UpdateElementAccessExpressionValue(exp, ref isModified);
					}
				}
				else if (node.TryGetValue("Expression", out var nestedExpressionValue) && nestedExpressionValue is IList<object> nestedExpression)
				{
					UpdateChannelsBindingValueInScript(nestedExpression, ref isModified);
				}
			}
		}

		/// <summary>
		/// Expects the first node to be a SimpleMemberAccessExpression and the last to be a
		/// BracketedArgumentList. When a member-access part's Expression equals Channels, every
		/// argument literal that converts to int is incremented and stored back as text. For
		/// example, Channels[3] gets "4", formatted with the current culture.
		/// </summary>
		private void UpdateElementAccessExpressionValue(IList<object> exp, ref bool isModified)
		{
			if (exp.Count < 2 || !(exp.FirstOrDefault() is IDictionary<string, object> memberAccess) || !memberAccess.TryGetValue("Type", out var memberAccessType) || !memberAccessType.Equals("SimpleMemberAccessExpression") || !memberAccess.TryGetValue("Expression", out var memberAccessExpressionValue) || !(memberAccessExpressionValue is IList<object> memberAccessParts))
			{
				return;
			}
			foreach (object memberAccessPart in memberAccessParts)
			{
				if (!((IDictionary<string, object>)memberAccessPart).TryGetValue("Expression", out var partExpression) || !partExpression.Equals("Channels"))
				{
					continue;
				}
				if (!(exp.LastOrDefault() is IDictionary<string, object> argumentList) || !argumentList.TryGetValue("Type", out var argumentListType) || !argumentListType.Equals("BracketedArgumentList") || !argumentList.TryGetValue("Expression", out var argumentListExpressionValue) || !(argumentListExpressionValue is IList<object> arguments))
				{
					continue;
				}
				foreach (object argument in arguments)
				{
					if (((IDictionary<string, object>)argument).TryGetValue("Expression", out var argumentExpressionValue) && argumentExpressionValue is IList<object> argumentParts)
					{
						foreach (IDictionary<string, object> argumentPart in argumentParts.Cast<IDictionary<string, object>>())
						{
							if (argumentPart.TryGetValue("Expression", out var literal) && PrimitiveValueConverter.TryConvert<int>(literal, out var result))
							{
								argumentPart["Expression"] = (result + 1).ToString(CultureInfo.CurrentCulture);
								isModified = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Descends through nested Value lists and shifts channel indexes in any GraphicObject
		/// binding sources found at any depth.
		/// </summary>
		private void UpdateValueProp(IList<object> propValue, ref bool isModified)
		{
			foreach (IDictionary<string, object> property in propValue.Cast<IDictionary<string, object>>())
			{
				if (property.TryGetValue("Value", out var value) && value is IList<object> nestedPropValue)
				{
					UpdateValueProp(nestedPropValue, ref isModified);
				}
				else if (property.TryGetValue("Value", out var bindingValue) && bindingValue is IDictionary<string, object> binding && binding.TryGetValue("BindingType", out var bindingType) && bindingType.Equals("GraphicObject") && binding.TryGetValue("Source", out var sourceValue) && sourceValue is IDictionary<string, object> source)
				{
					UpdateChannelsBindingValue(source, ref isModified);
				}
			}
		}

		/// <summary>
		/// For each panel file with GraphicalObjects.Children, it turns numeric fonts into resource
		/// entries and mirrors them into the panel's binding file. The font sequence is lazy and is
		/// enumerated only inside UpdateBinding. If the binding file is unreadable or lacks
		/// Screen.Resource.Children, the panel data is never changed and the panel is not written.
		/// </summary>
		public void WriteFontBindingsInFolder(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] files = (from f in Directory.GetFiles(directory, "*.dat")
				where !f.Contains("binding")
				select f).ToArray();
			foreach (string file in files)
			{
				IDictionary<string, object> fileData = LegacyFileMigrator.Read(file);
				if (fileData != null && fileData.TryGetValue("GraphicalObjects", out var graphicalObjectsValue))
				{
					if (graphicalObjectsValue is IDictionary<string, object> graphicalObjects && graphicalObjects.TryGetValue("Children", out var childrenValue) && childrenValue is List<object> children && UpdateBinding(CheckForEachChildrenInGraphicaObject(children), file))
					{
						LegacyFileMigrator.Write(file, fileData, IsLastStep);
					}
				}
			}
		}

		/// <summary>
		/// An iterator that yields (object name, font number) pairs. Each pair is produced only as
		/// the caller enumerates, and the panel's font value is replaced by a resource dictionary
		/// at that moment. Children of unsupported types, or without a Properties list, are
		/// skipped.
		/// </summary>
		private IEnumerable<KeyValuePair<string, int>> CheckForEachChildrenInGraphicaObject(List<object> children)
		{
			foreach (IDictionary<string, object> child in children)
			{
				if (!child.TryGetValue("Type", out var objectType) || !_fontSupportedDict.ContainsKey(objectType.ToString()) || !child.TryGetValue("Properties", out var propertiesValue) || !(propertiesValue is List<object> properties))
				{
					continue;
				}
				// The object's Name entry, or an empty string if it has none. It keys the resource
				// entry in the binding file.
				string objectName = GetPropertyNameValue(child);
				if (_fontSupportedDict[objectType.ToString()].Item2 == null)
				{
					KeyValuePair<string, int>? objectFont = ExtractFontTypeAndUpdate(_fontSupportedDict[objectType.ToString()].Item1, properties, objectName);
					if (objectFont.HasValue)
					{
						yield return objectFont.Value;
					}
					continue;
				}
				foreach (List<object> levelProperties in GeEachLevelProperties(_fontSupportedDict[objectType.ToString()].Item2, properties))
				{
					// An N-StateLamp's "States" value is a list of states. Each state's own Value
					// list is searched, so one lamp can yield one pair per state.
					if ((string)objectType == "N-StateLamp")
					{
						foreach (object state in levelProperties)
						{
							if ((state as IDictionary<string, object>).TryGetValue("Value", out var stateValue) && stateValue is List<object> stateProperties)
							{
								KeyValuePair<string, int>? stateFont = ExtractFontTypeAndUpdate(_fontSupportedDict[objectType.ToString()].Item1, stateProperties, objectName);
								if (stateFont.HasValue)
								{
									yield return stateFont.Value;
								}
							}
						}
						continue;
					}
					KeyValuePair<string, int>? levelFont = ExtractFontTypeAndUpdate(_fontSupportedDict[objectType.ToString()].Item1, levelProperties, objectName);
					if (levelFont.HasValue)
					{
						yield return levelFont.Value;
					}
				}
			}
		}

		/// <summary>
		/// Returns, in stateNames order, the Value list of the first property whose Name matches
		/// each state name, ignoring case. For a Switch with "press" and "release" it gives up to
		/// two lists. A name with no match, or whose Value is not a list, is skipped.
		/// </summary>
		private IEnumerable<List<object>> GeEachLevelProperties(string[] stateNames, List<object> properties)
		{
			List<List<object>> result = new List<List<object>>();
			foreach (string stateName in stateNames)
			{
				IDictionary<string, object> stateProperty = properties.OfType<IDictionary<string, object>>().Where(delegate(IDictionary<string, object> property)
				{
					string propertyName = GetPropertyNameValue(property);
					return string.Compare(propertyName, stateName, StringComparison.OrdinalIgnoreCase) == 0;
				}).FirstOrDefault();
				if (stateProperty != null && stateProperty.TryGetValue("Value", out var value) && value is List<object> levelProperties)
				{
					result.Add(levelProperties);
				}
			}
			return result;
		}

		/// <summary>
		/// In Type mode, it looks for the "Font" property and then for its "Type" entry. In
		/// FontType mode, it looks for "FontType" among the given properties. The font is taken
		/// only when the value is a boxed long. The value is then replaced by a resource
		/// dictionary, so a second run finds a dictionary and yields nothing.
		/// </summary>
		private KeyValuePair<string, int>? ExtractFontTypeAndUpdate(FontTypeEnumName fontStructureType, List<object> properties, string objectName)
		{
			List<object> searchedProperties = null;
			if (fontStructureType == FontTypeEnumName.Type)
			{
				IDictionary<string, object> fontProperty = properties.OfType<IDictionary<string, object>>().Where((IDictionary<string, object> property) => GetPropertyNameValue(property) == "Font").FirstOrDefault();
				if (fontProperty != null && fontProperty.TryGetValue("Value", out var fontValue) && fontValue is List<object> fontProperties)
				{
					searchedProperties = fontProperties;
				}
			}
			else
			{
				searchedProperties = properties;
			}
			IDictionary<string, object> fontTypeProperty = searchedProperties?.OfType<IDictionary<string, object>>().Where((IDictionary<string, object> property) => GetPropertyNameValue(property) == fontStructureType.ToString()).FirstOrDefault();
			if (fontTypeProperty != null && fontTypeProperty.TryGetValue("Value", out var fontTypeValue) && fontTypeValue is long font)
			{
				Dictionary<string, object> fontValuePropertyDictionary = GetFontValuePropertyDictionary(font);
				fontTypeProperty["Value"] = fontValuePropertyDictionary;
				return new KeyValuePair<string, int>(objectName, (int)font);
			}
			return null;
		}

		private bool UpdateBinding(IEnumerable<KeyValuePair<string, int>> objectAndFont, string file)
		{
			// Replaces every ".dat" in the path, so panel3.dat becomes panel3.binding.dat.
			file = file.Replace(".dat", ".binding.dat");
			bool result = false;
			IDictionary<string, object> bindingFileData = LegacyFileMigrator.Read(file);
			if (bindingFileData != null)
			{
				if (bindingFileData.TryGetValue("Screen", out var screenValue) && screenValue is IDictionary<string, object> screen && screen.TryGetValue("Resource", out var resourceValue) && resourceValue is IDictionary<string, object> resource && resource.TryGetValue("Children", out var resourceChildrenValue) && resourceChildrenValue is List<object> resourceChildren)
				{
					// Enumerating here is what runs CheckForEachChildrenInGraphicaObject and its
					// in-place panel edits. result becomes true as soon as one pair is yielded,
					// and the caller uses it to decide whether the panel file is written.
					foreach (KeyValuePair<string, int> child in objectAndFont)
					{
						result = true;
						IDictionary<string, object> resourceChild = resourceChildren.OfType<IDictionary<string, object>>().Where((IDictionary<string, object> property) => GetPropertyNameValue(property) == child.Key).FirstOrDefault();
						Dictionary<string, object> fontProperty = new Dictionary<string, object>
						{
							{ "Name", "Type" },
							{
								"Value",
								GetFontValuePropertyDictionary(child.Value)
							}
						};
						// An object with no resource child gets a new one holding just its Type
						// font property. An existing child gets the font property appended only
						// when none of its Properties has a Name equal to the object name.
						if (resourceChild == null)
						{
							Dictionary<string, object> newResourceChild = new Dictionary<string, object>
							{
								{ "Name", child.Key },
								{
									"Properties",
									new List<object> { fontProperty }
								}
							};
							resourceChildren.Add(newResourceChild);
						}
						else if (resourceChild.TryGetValue("Properties", out var propertiesValue) && propertiesValue is List<object> properties && properties.OfType<IDictionary<string, object>>().Where((IDictionary<string, object> property) => GetPropertyNameValue(property) == child.Key).FirstOrDefault() == null)
						{
							properties.Add(fontProperty);
						}
					}
				}
				if (result)
				{
					LegacyFileMigrator.Write(file, bindingFileData, IsLastStep);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an empty string, not null, when Name is absent, so name comparisons never face a
		/// missing key.
		/// </summary>
		private string GetPropertyNameValue(IDictionary<string, object> property)
		{
			if (!property.TryGetValue("Name", out var name))
			{
				return string.Empty;
			}
			return name.ToString();
		}

		/// <summary>
		/// The same resource shape is written into the panel data and the binding file:
		/// {Type:Resource, ResourceType:FontType, Source:{FontType:n, Type:FontType}}.
		/// </summary>
		private Dictionary<string, object> GetFontValuePropertyDictionary(long font)
		{
			Dictionary<string, object> property = new Dictionary<string, object>
			{
				{ "FontType", font },
				{ "Type", "FontType" }
			};
			return new Dictionary<string, object>
			{
				{ "Type", "Resource" },
				{ "ResourceType", "FontType" },
				{ "Source", property }
			};
		}

		/// <summary>
		/// Walks every panel file's GraphicalObjects tree, fixes AlarmSummary widths and Date
		/// column names, and writes a file only when something changed.
		/// </summary>
		private void UpdateAlarmSummarySortColumnName(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] files = (from f in Directory.GetFiles(directory, "*.dat")
				where !f.Contains("binding")
				select f).ToArray();
			foreach (string file in files)
			{
				bool isModified = false;
				if (!File.Exists(file))
				{
					continue;
				}
				IDictionary<string, object> fileData = LegacyFileMigrator.Read(file);
				if (fileData == null)
				{
					continue;
				}
				if (fileData.TryGetValue("GraphicalObjects", out var graphicalObjectsValue) && graphicalObjectsValue is IDictionary<string, object> graphicalObjects && graphicalObjects.TryGetValue("Children", out var childrenValue) && childrenValue is List<object> children)
				{
					foreach (IDictionary<string, object> child in children)
					{
						IterateAlarmSummaryChildrenRecursive(child, ref isModified);
					}
				}
				if (isModified)
				{
					LegacyFileMigrator.Write(file, fileData, IsLastStep);
				}
			}
		}

		/// <summary>
		/// The same container/leaf walk as the channel pass, but ending in the AlarmSummary
		/// property handler.
		/// </summary>
		private void IterateAlarmSummaryChildrenRecursive(IDictionary<string, object> alarmSummaryProp, ref bool isModified)
		{
			if (alarmSummaryProp.TryGetValue("Children", out var childrenValue) && childrenValue is IList<object> children)
			{
				foreach (IDictionary<string, object> child in children)
				{
					if (child.TryGetValue("Children", out var _))
					{
						IterateAlarmSummaryChildrenRecursive(child, ref isModified);
					}
					else
					{
						IterateAlarmSummaryProperties(child, ref isModified);
					}
				}
			}
			else
			{
				IterateAlarmSummaryProperties(alarmSummaryProp, ref isModified);
			}
		}

		/// <summary>
		/// Only objects typed AlarmSummary are changed. The flag is raised when an AlarmMode entry
		/// with value 1 is reached, so Sort and Columns entries listed before AlarmMode are not
		/// renamed. AlarmMode must be a boxed long for the cast. Width fixes apply in every mode.
		/// </summary>
		private void IterateAlarmSummaryProperties(IDictionary<string, object> childProp, ref bool isModified)
		{
			if (!childProp.TryGetValue("Type", out var type) || !type.Equals("AlarmSummary") || !childProp.TryGetValue("Properties", out var propertiesValue) || !(propertiesValue is IList<object> properties))
			{
				return;
			}
			bool isActiveAlarmMode = false;
			foreach (IDictionary<string, object> property in properties)
			{
				if (property.TryGetValue("Name", out var name) && name.Equals("AlarmMode") && property.TryGetValue("Value", out var alarmMode) && (long)alarmMode == 1L)
				{
					isActiveAlarmMode = true;
				}
				UpdateAlarmSummaryColumnWidth(property, ref isModified);
				UpdateSortColumnName(isActiveAlarmMode, property, ref isModified);
				if (isActiveAlarmMode)
				{
					ChangeDateToActiveDate(property, "Columns", ref isModified);
					ChangeDateToActiveDate(property, "ColumnsActive", ref isModified);
				}
			}
		}

		/// <summary>
		/// In each column, the first Width that cannot be converted to int and is not already "*"
		/// becomes "*". For example, "Auto" becomes "*" while 120 stays.
		/// </summary>
		private void UpdateAlarmSummaryColumnWidth(IDictionary<string, object> property, ref bool isModified)
		{
			if (property.TryGetValue("Name", out var name) && name.Equals("Columns") && property.TryGetValue("Value", out var columnsValue) && columnsValue is IList<object> columns)
			{
				foreach (IDictionary<string, object> column in columns.OfType<IDictionary<string, object>>())
				{
					if (!column.TryGetValue("Value", out var columnValue) || !(columnValue is IList<object> columnProperties))
					{
						continue;
					}
					foreach (IDictionary<string, object> columnProperty in columnProperties.OfType<IDictionary<string, object>>())
					{
						if (columnProperty.TryGetValue("Name", out var columnPropertyName) && columnPropertyName.Equals("Width") && columnProperty.TryGetValue("Value", out var width) && !PrimitiveValueConverter.TryConvert<int>(width, out var _) && !width.Equals("*"))
						{
							columnProperty["Value"] = "*";
							isModified = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// In active alarm mode, a Sort ColumnName of exactly "Date" becomes "Active Date".
		/// </summary>
		private void UpdateSortColumnName(bool isActiveAlarmMode, IDictionary<string, object> property, ref bool isModified)
		{
			if (isActiveAlarmMode && property.TryGetValue("Name", out var name) && name.Equals("Sort") && property.TryGetValue("Value", out var sortValue) && sortValue is IList<object> sortProperties)
			{
				foreach (IDictionary<string, object> sortProperty in sortProperties)
				{
					if (sortProperty.TryGetValue("Name", out var sortPropertyName) && sortPropertyName.Equals("ColumnName") && sortProperty.TryGetValue("Value", out var columnName) && columnName.Equals("Date"))
					{
						sortProperty["Value"] = "Active Date";
						isModified = true;
					}
				}
			}
		}

		/// <summary>
		/// For the Columns or ColumnsActive property, a column's Name or Title entry whose value is
		/// exactly "Date", compared ordinally, becomes "Active Date". Other values, including
		/// differently cased ones, are kept.
		/// </summary>
		private void ChangeDateToActiveDate(IDictionary<string, object> property, string propertyName, ref bool isModified)
		{
			if (!property.TryGetValue("Name", out var name) || !name.Equals(propertyName))
			{
				return;
			}
			foreach (IDictionary<string, object> column in GetValueList(property).OfType<IDictionary<string, object>>())
			{
				foreach (IDictionary<string, object> columnProperty in GetValueList(column).OfType<IDictionary<string, object>>())
				{
					if (columnProperty.TryGetValue("Name", out var nameEntryName) && nameEntryName.ToString() == "Name" && columnProperty.TryGetValue("Value", out var nameEntryValue) && string.Equals(nameEntryValue.ToString(), "Date", StringComparison.Ordinal))
					{
						columnProperty["Value"] = "Active Date";
						isModified = true;
					}
					if (columnProperty.TryGetValue("Name", out var titleEntryName) && titleEntryName.ToString() == "Title" && columnProperty.TryGetValue("Value", out var titleEntryValue) && string.Equals(titleEntryValue.ToString(), "Date", StringComparison.Ordinal))
					{
						columnProperty["Value"] = "Active Date";
						isModified = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when Value is missing or is not a list.
		/// </summary>
		private static IList<object> GetValueList(IDictionary<string, object> property)
		{
			if (property.TryGetValue("Value", out object value) && value is IList<object> result)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Sets FullName to the dotted path of Names from the top. Size under Font becomes
		/// Font.Size. It recurses only into non-empty List&lt;object&gt; values. FullName is
		/// overwritten, so a rerun gives the same text.
		/// </summary>
		private static void AddFullNameToProperty(IList<object> properties, string parentName)
		{
			foreach (IDictionary<string, object> property in properties.Cast<IDictionary<string, object>>())
			{
				string fullName = GetFullName(parentName, GetName(property));
				property["FullName"] = fullName;
				if (property.TryGetValue("Value", out var value) && value is List<object> nestedProperties && nestedProperties.Count > 0)
				{
					AddFullNameToProperty(nestedProperties, fullName);
				}
			}
		}

		/// <summary>
		/// A null or blank parent yields the name alone. string.Join treats a null name as empty,
		/// so Font with a null name gives "Font.".
		/// </summary>
		private static string GetFullName(string parentName, string name)
		{
			if (string.IsNullOrWhiteSpace(parentName))
			{
				return name;
			}
			return string.Join(".", parentName, name);
		}

		/// <summary>
		/// Returns null when Name is missing or its value is null, and GetFullName then handles it
		/// as described there.
		/// </summary>
		private static string GetName(IDictionary<string, object> property)
		{
			property.TryGetValue("Name", out var name);
			if (name == null)
			{
				return null;
			}
			return name.ToString();
		}

		/// <summary>
		/// Every readable non-binding panel file is written back, whether or not it has a
		/// GraphicalObjects tree. The root GraphicalObjects properties are stamped first, and then
		/// each child tree.
		/// </summary>
		private void AddFullNameScreenObjectProperties(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			string[] files = (from f in Directory.GetFiles(directory, "*.dat")
				where !f.Contains("binding")
				select f).ToArray();
			foreach (string file in files)
			{
				if (!File.Exists(file))
				{
					continue;
				}
				IDictionary<string, object> fileData = LegacyFileMigrator.Read(file);
				if (fileData != null)
				{
					if (fileData.TryGetValue("GraphicalObjects", out var graphicalObjectsValue) && graphicalObjectsValue is IDictionary<string, object> graphicalObjects && graphicalObjects.TryGetValue("Children", out var childrenValue) && childrenValue is List<object> children)
					{
						AddFullNameToProperties(graphicalObjects);
						foreach (IDictionary<string, object> child in children)
						{
							IterateChildrenRecursive(child);
						}
					}
					LegacyFileMigrator.Write(file, fileData, IsLastStep);
				}
			}
		}

		private void AddFullNameToProperties(IDictionary<string, object> childProp)
		{
			if (childProp.TryGetValue("Properties", out var propertiesValue) && propertiesValue is IList<object> properties)
			{
				// An empty parent makes each top-level FullName equal to its Name.
				AddFullNameToProperty(properties, string.Empty);
			}
		}

		/// <summary>
		/// As in the other tree walks, only leaf nodes, and nodes whose Children entry is not a
		/// list, get FullName on their properties. A container's own properties are left unstamped.
		/// </summary>
		private void IterateChildrenRecursive(IDictionary<string, object> prop)
		{
			if (prop.TryGetValue("Children", out var childrenValue) && childrenValue is IList<object> children)
			{
				foreach (IDictionary<string, object> child in children)
				{
					if (child.TryGetValue("Children", out var _))
					{
						IterateChildrenRecursive(child);
					}
					else
					{
						AddFullNameToProperties(child);
					}
				}
			}
			else
			{
				AddFullNameToProperties(prop);
			}
		}
	}
}
