/*
 * Rewrites the raw dictionary tree of an older target file into the current property schema.
 * InitializeObjectOverride walks the top-level property list. It fills or validates the TargetInfo
 * struct from the TargetId series, model and baseboard id, or from the ITargetProvider service,
 * reshapes OPC security-policy lists in place and writes OPC defaults onto the property object.
 * TrySetPropertyValueOverride then catches single properties by full name, writes them directly
 * and returns Ignore, or hands the rest to the base converter.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.Common.Compatibility
{
	/// <summary>
	/// Class to convert the target properties data to new schema.
	/// </summary>
	internal class TargetSchemaConverter : ConventionalModelSchemaConverter
	{
		/// <summary>
		/// Kept to reach the ITargetProvider service for TargetInfo lookups and the resource
		/// provider that turns font ids into resource values.
		/// </summary>
		private readonly MigrationContext _migrationContext;

		#region TargetInfo

		/// <summary>
		/// Short name and full name of the two String entries that make up the TargetInfo struct;
		/// GetListItem finds them by the short name.
		/// </summary>
		private const string RuntimeSeries = "RuntimeSeries";
		private const string RuntimeModel = "RuntimeModel";
		private const string TargetInfoRuntimeSeries = "TargetInfo.RuntimeSeries";
		private const string TargetInfoRuntimeModel = "TargetInfo.RuntimeModel";

		#endregion

		/// <summary>
		/// Keys inside the TargetId dictionary that SplitTargetId reads.
		/// </summary>
		private const string TargetId = "TargetId";
		private const string Series = "Series";
		private const string Model = "Model";
		private const string BaseboardId = "BaseboardId";

		/// <summary>
		/// Full property names that TrySetPropertyValueOverride matches exactly before redirecting
		/// or reshaping their values.
		/// </summary>
		private const string PreferencesDebugMessageFontType = "Preferences.DebugMessageFontType";

		private const string ExportTimeFormat = "Export.TimeFormat";
		private const string ExportDateFormat = "Export.DateFormat";
		private const string ExportFilename = "Export.FileName";

		private const string TransferIpAddress = "Transfer.IPAddress";
		private const string TransferConnect = "Transfer.Connect";

		public TargetSchemaConverter(MigrationContext migrationContext)
			: base(migrationContext)
		{
			_migrationContext = migrationContext;
		}

		/// <inheritdoc/>
		protected override void InitializeObjectOverride(PropertyObject propertyObject, IDictionary<string, object> properties)
		{
			(string series, string model, string baseboardId) = SplitTargetId(properties);

			// Set as soon as any TargetInfo entry is seen, even one without a usable value list,
			// so a fresh TargetInfo is built only when the file has none.
			var isExistingTargetInfoFound = false;
			// The cast expects the top-level Properties entry to be a List<object>; any other type
			// throws InvalidCastException.
			var targetProperties = (List<object>)properties[Constants.Properties];
			// The OPCSettings node is remembered here and removed after the loop, because removing
			// from a List<T> while foreach enumerates it would throw.
			IDictionary<string, object>? opcNodeProperty = null;
			var isOpcSettingsEnabled = false;
			// Entries that are not dictionaries, or that carry no Name, are skipped.
			foreach (var targetProperty in targetProperties.OfType<Dictionary<string, object>>())
			{
				if (targetProperty.TryGetValue(Constants.Name, out string propertyName))
				{
					switch (propertyName)
					{
						case "TargetInfo":
							isExistingTargetInfoFound = true;
							if (!targetProperty.TryGetValue(Constants.Value, out List<object> targetValueInfo))
							{
								// continue moves on to the next property, so a TargetInfo without
								// a value list is left untouched.
								continue;
							}

							UpdateTargetInfo(targetValueInfo, series, model, baseboardId);
							break;
						case "OPCSettings":
							opcNodeProperty = targetProperty;
							// UpdateOpcSettings runs first because it reports whether OPC is
							// enabled, which decides the removal below; the naming behaviour is
							// written whatever that flag is.
							UpdateOpcSettings(propertyObject, targetProperty, out isOpcSettingsEnabled);
							SetNodeNamingBehavior(targetProperty, propertyObject);
							break;
					}
				}
			}

			// The node is removed only when an OPCSettings entry existed and its EnableOPCSetting
			// was false, missing or not convertible.
			if (opcNodeProperty != null && !isOpcSettingsEnabled)
			{
				// If OPC setting is not enabled, Then Remove the node, as we are setting the value in OPCSettings node.
				targetProperties.Remove(opcNodeProperty);
			}

			if (isExistingTargetInfoFound)
			{
				return;
			}

			// With no TargetInfo in the file, a new Struct entry is built whose series and model
			// come only from the provider's device info for the baseboard id.
			var targetInfoValue = new List<object>();

			var targetInfoProperty = new Dictionary<string, object>
			{
				[Constants.Name] = "TargetInfo",
				[Constants.Type] = "Struct",
				[Constants.Value] = targetInfoValue,
			};

			var deviceProvider = _migrationContext.ServiceDependencies.ServiceFactory.GetService<ITargetProvider>();
			var baseBoardInfo = deviceProvider.GetTargetDeviceInfo(baseboardId);
			targetInfoValue.Add(GetSeriesDict(baseBoardInfo.SeriesName));
			targetInfoValue.Add(GetModelDict(baseBoardInfo.Model));
			// Appended after the loop, so the new node never enters the enumeration above.
			targetProperties.Add(targetInfoProperty);
		}

		/// <summary>
		/// Writes "Compatible" to OPCSettings.NodeIdNamingBehavior on the property object; the hard
		/// casts throw if those properties have other types.
		/// </summary>
		private static void SetNodeNamingBehavior(
			Dictionary<string, object> targetProperty,
			PropertyObject propertyObject)
		{
			// Every time we set the default NodeIdNamingBehavior is "Compatible", so we just writing it in TargetMigration.
			// since NodeIdNamingBehavior is not available in opcNodesItem, So we set the value explicitly in targetMigration.
			if (targetProperty.TryGetValue(Constants.Name, out string propertyName) && propertyName == "OPCSettings")
			{
				((ISingleValueProperty)((PropertyCollection)propertyObject.Properties.GetValue("OPCSettings"))
					.GetProperty("NodeIdNamingBehavior")).SetValue("Compatible");
			}
		}

		/// <summary>
		/// Reads EnableOPCSetting and reshapes the SecurityPolicy child list. Only when OPC is
		/// enabled does it force both AES policies off and turn Basic256Sha256 on, unless the old
		/// list already held an entry for it.
		/// </summary>
		private static void UpdateOpcSettings(
			PropertyObject propertyObject,
			Dictionary<string, object> targetProperty,
			out bool isOpcSettingsEnabled)
		{
			// Starts false, so a missing value list or an unconvertible EnableOPCSetting counts as
			// disabled.
			isOpcSettingsEnabled = false;
			if (!targetProperty.TryGetValue(Constants.Value, out IList<object> targetOpcValues))
			{
				return;
			}

			var hasBasic256Sha256SecurityPolicyCurrently = false;
			foreach (var childProperty in targetOpcValues.OfType<Dictionary<string, object>>())
			{
				// A child is used only when it has both a Name and a Value; basic256Sha256Values
				// holds the value of whichever child is being read.
				if (childProperty.TryGetValue(Constants.Name, out string propertyName) && childProperty.TryGetValue(Constants.Value, out object basic256Sha256Values))
				{
					switch (propertyName)
					{
						case "EnableOPCSetting":
							if (PrimitiveValueConverter.TryConvert(basic256Sha256Values, out bool isOpcSettingsEnabledTemp))
							{
								isOpcSettingsEnabled = isOpcSettingsEnabledTemp;
							}

							break;
						case "SecurityPolicy":

							// This is for migrating the old securityPolicy flat list to current dictionary structure.
							// before: 
							// {
							// 	  "Name": "Basic256Sha256SignAndEncrypt",
							//    "Path": "OpcSettings.SecurityPolicy",
							//    "Type": "Bool",
							//    "Value": false,
							//    "VisibilityExpression": "true"
							// }
							//
							// after:
							// {
							//    "Name": "Basic256Sha256SignAndEncrypt",
							//    "Type": "Bool",
							//    "Value": false
							// }

							if (basic256Sha256Values is List<object> securityPolicyValues)
							{
								// Checked before reshaping: if any dictionary in the old list
								// holds the string "Basic256Sha256SignAndEncrypt" as one of its
								// values, the policy already exists and its migrated value is
								// kept.
								hasBasic256Sha256SecurityPolicyCurrently = securityPolicyValues.OfType<Dictionary<string, object>>().ToArray().Any(x => x.ContainsValue("Basic256Sha256SignAndEncrypt"));
								UpdateSecurityPolicyToNewFormat(securityPolicyValues);
							}

							break;
					}
				}
			}

			// A disabled OPC section gets no security-policy writes, and its raw node is later
			// removed by the caller.
			if (!isOpcSettingsEnabled)
			{
				return;
			}

			propertyObject.SetValue("OPCSettings.SecurityPolicy.Aes128Sha256RsaOaepSignAndEncrypt", false);
			propertyObject.SetValue("OPCSettings.SecurityPolicy.Aes256Sha256RsaPssSignAndEncrypt", false);
			if (!hasBasic256Sha256SecurityPolicyCurrently)
			{
				propertyObject.SetValue("OPCSettings.SecurityPolicy.Basic256Sha256SignAndEncrypt", true);
			}
		}

		/// <summary>
		/// Replaces each TrustedCertificates or IssuersCertificates entry in place with a two-level
		/// form: the same Name and a Value list holding one flattened item per named sub-entry.
		/// Other entries, and entries without a Name or a list Value, stay as they are.
		/// </summary>
		private static void UpdateSecurityPolicyToNewFormat(List<object> securityPolicyValues)
		{
			for (var i = 0; i < securityPolicyValues.Count; i++)
			{
				if (securityPolicyValues[i] is Dictionary<string, object> value &&
					value.TryGetValue(Constants.Name, out var name) &&
					value.TryGetValue(Constants.Value, out List<object> oneLevelDownChild))
				{
					if (!object.Equals(name.ToString(), "TrustedCertificates") &&
					   !object.Equals(name.ToString(), "IssuersCertificates"))
					{
						continue;
					}

					var child = new Dictionary<string, object>
					{
						{ Constants.Name, name },
					};

					// Removing and then inserting at the same index keeps the list order and
					// Count, so the loop index stays valid.
					securityPolicyValues.RemoveAt(i);
					var flatList = new List<object>();
					foreach (var subChild in oneLevelDownChild.OfType<Dictionary<string, object>>())
					{
						UpdateFlatListForTrustedCertificates(subChild, flatList);
					}

					child[Constants.Value] = flatList;
					securityPolicyValues.Insert(i, child);
				}
			}
		}

		/// <summary>
		/// Adds one item for a sub-entry that has a Name and a list Value: the same Name, plus the
		/// leaf dictionaries collected by GetLastLevelValue. Sub-entries whose Value is missing or
		/// not a list are left out of the new list.
		/// </summary>
		private static void UpdateFlatListForTrustedCertificates(Dictionary<string, object> subChild, List<object> flatList)
		{
			if (!subChild.TryGetValue(Constants.Name, out var name))
			{
				return;
			}

			if (subChild.TryGetValue(Constants.Value, out var value))
			{
				if (value is List<object> twoLevelsDownChild)
				{
					var flatItem = new Dictionary<string, object>
					{
						{ Constants.Name, name },
						{ Constants.Value, GetLastLevelValue(twoLevelsDownChild)?.ToList() },
					};

					flatList.Add(flatItem);
				}
			}
		}

		/// <summary>
		/// Depth-first walk that yields each dictionary whose Value is not an IList&lt;object&gt;
		/// and descends into those whose Value is; dictionaries with no Value are skipped. Example:
		/// [{Name:A, Value:[{Name:B, Value:"x"}]}, {Name:C, Value:1}] yields the B dictionary, then
		/// C.
		/// </summary>
		private static IEnumerable<Dictionary<string, object>>? GetLastLevelValue(IList<object> items)
		{
			foreach (var value in items.OfType<Dictionary<string, object>>())
			{
				if (value.TryGetValue(Constants.Value, out var childValue))
				{
					if (childValue is IList<object> threLevelsDownChild)
					{
						var lastLevelValue = GetLastLevelValue(threLevelsDownChild);
						foreach (var item in lastLevelValue)
						{
							yield return item;
						}
					}
					else
					{
						yield return value;
					}
				}
			}
		}

		/// <summary>
		/// Handles an existing TargetInfo list in ranked cases. If RuntimeSeries and RuntimeModel
		/// are both present, they are checked against the provider. Otherwise, if TargetId gives a
		/// series and a model, present entries are overwritten and missing ones appended. With none
		/// of these inputs the list is left as is.
		/// </summary>
		private void UpdateTargetInfo(List<object> targetValueInfo, string? series, string? model, string? baseboardId)
		{
			var seriesDict = GetListItem(targetValueInfo, RuntimeSeries);
			var modelDict = GetListItem(targetValueInfo, RuntimeModel);
			if (seriesDict != null && modelDict != null)
			{
				CheckForInValidSeriesAndModel(seriesDict, modelDict);
				return;
			}

			// IsNullOrEmpty covers both outcomes of SplitTargetId: empty strings when TargetId is
			// absent, and null when a key inside it is missing.
			if (!string.IsNullOrEmpty(series) && !string.IsNullOrEmpty(model))
			{
				if (seriesDict != null)
				{
					seriesDict[Constants.Value] = series;
				}

				if (modelDict != null)
				{
					modelDict[Constants.Value] = model;
				}

				if (seriesDict == null)
				{
					targetValueInfo.Add(GetSeriesDict(series));
				}

				if (modelDict == null)
				{
					targetValueInfo.Add(GetModelDict(model));
				}
			}
			// When TargetId gives no series and model, a non-empty baseboard id appends
			// provider-derived entries.
			else if (!string.IsNullOrEmpty(baseboardId))
			{
				var deviceProvider = _migrationContext.ServiceDependencies.ServiceFactory.GetService<ITargetProvider>();
				var baseBoardInfo = deviceProvider.GetTargetDeviceInfo(baseboardId);
				targetValueInfo.Add(GetSeriesDict(baseBoardInfo.SeriesName));

				// Series intially uses same range as a base board id for backward compatibility
				// So we use the model name from base board id and add that as series name in the new targetInfo
				targetValueInfo.Add(GetModelDict(baseBoardInfo.Model));
			}
		}

		/// <summary>
		/// Leaves both entries untouched if either lacks a Value. An unknown series is replaced
		/// with the first series the provider lists, and the model is then checked against that
		/// series's models. Example: series "X" with provider series [A, B] becomes A, and a model
		/// not among A's models becomes A's first model. An empty provider list yields null.
		/// </summary>
		private void CheckForInValidSeriesAndModel(Dictionary<string, object> seriesDict, Dictionary<string, object> modelDict)
		{
			if (!seriesDict.TryGetValue(Constants.Value, out var seriesName))
			{
				return;
			}

			if (!modelDict.TryGetValue(Constants.Value, out var modelName))
			{
				return;
			}

			var seriesList = _migrationContext.ServiceDependencies.ServiceFactory.GetService<ITargetProvider>();
			var seriesValue = PrimitiveValueConverter.ConvertToString(seriesName);
			var series = seriesList.GetSeries().ToList();

			// if series name not is not equal to serie name in list , set default.
			if (!series.Exists(s => s.Name == seriesValue))
			{
				seriesValue = series.FirstOrDefault()?.Name;
				seriesDict[Constants.Value] = seriesValue;
			}

			var modelValue = PrimitiveValueConverter.ConvertToString(modelName);
			var seriesOperatingRange = seriesList.GetTargetModels(seriesValue!).ToList();
			if (!seriesOperatingRange.Exists(m => m.Name == modelValue))
			{
				modelDict[Constants.Value] = seriesOperatingRange.FirstOrDefault()?.Name;
			}
		}

		/// <summary>
		/// Builds the RuntimeModel String entry in the same Name, FullName, Type, Value shape as
		/// the TargetInfo children; GetSeriesDict mirrors it for RuntimeSeries.
		/// </summary>
		private static Dictionary<string, object> GetModelDict(string model)
		{
			return new Dictionary<string, object>
			{
				{ Constants.Name, RuntimeModel },
				{ Constants.FullName, TargetInfoRuntimeModel },
				{ Constants.Type, "String" },
				{ Constants.Value, model },
			};
		}

		private static Dictionary<string, object> GetSeriesDict(string series)
		{
			return new Dictionary<string, object>
			{
				{ Constants.Name, RuntimeSeries },
				{ Constants.FullName, TargetInfoRuntimeSeries },
				{ Constants.Type, "String" },
				{ Constants.Value, series },
			};
		}

		/// <summary>
		/// Returns the first dictionary whose Name equals propertyName, or null; items that are not
		/// dictionaries, or that have no string Name, are ignored.
		/// </summary>
		private static Dictionary<string, object>? GetListItem(List<object> targetValueInfo, string propertyName)
		{
			foreach (var listValue in targetValueInfo.OfType<Dictionary<string, object>>())
			{
				if (listValue.TryGetValue(Constants.Name, out string name) && name == propertyName)
				{
					return listValue;
				}
			}

			return null;
		}

		/// <inheritdoc/>
		protected override SetValueResult TrySetPropertyValueOverride(
			PropertyObject propertyObject, string? fullName, IDictionary<string, object> originalValue)
		{
			// Each handled case writes the property itself and returns Ignore. An Ethernet1 value
			// that does not match falls through the break into the later checks and ends at the
			// base converter.
			switch (fullName)
			{
				case "Ethernet1":
					// Only the first dictionary in the Ethernet1 value list is examined, and it
					// must be named "Ethernet" (ordinal) before its items are searched.
					var ethernetValues = originalValue.TryGetValue(Constants.Value, out List<object> values) ?
										 values?.OfType<Dictionary<string, object>>().FirstOrDefault() : null;
					if (ethernetValues != null &&
						ethernetValues.TryGetValue(Constants.Name, out var ethernetPropertyName) &&
						string.Equals(ethernetPropertyName.ToString(), "Ethernet", StringComparison.Ordinal) &&
						ethernetValues.TryGetValue(Constants.Value, out List<object> ethernetItems) &&
						TrySetEthernetPropertyValue(propertyObject, ethernetItems))
					{
						return SetValueResult.Ignore;
					}

					break;

				case ExportTimeFormat:
					return UpdateExportFileNameProps(propertyObject, originalValue, "TimeFormat");

				case ExportDateFormat:
					return UpdateExportFileNameProps(propertyObject, originalValue, "DateFormat");
			}

			// The suffix match catches every property ending in NoOfCertification or NoOfCrl,
			// whatever its parent path.
			if (fullName != null &&
				(fullName.EndsWith("NoOfCertification", StringComparison.Ordinal) ||
				fullName.EndsWith("NoOfCrl", StringComparison.Ordinal)))
			{
				return UpdateNoOfCertificationsOrCrls(propertyObject, fullName, originalValue);
			}

			if (fullName == PreferencesDebugMessageFontType)
			{
				var target = propertyObject.GetProperty(fullName);
				// The stored value is an integer font id; Convert.ToInt32 with the invariant
				// culture also accepts numeric strings and other numeric types.
				var fontType = Convert.ToInt32(originalValue[Constants.Value], CultureInfo.InvariantCulture);

				// Despite add method name, it returns existing ResourceValue instead of new object if it exists
				var resourceValue = _migrationContext.ResourceProviderService.AddFont(fontType);
				((IPropertyInternal)target)?.SetValueInternal(resourceValue);
				return SetValueResult.Ignore;
			}

			if (fullName == TransferIpAddress)
			{
				if (!originalValue.TryGetValue(Constants.Value, out string? ipAddress))
				{
					return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
				}

				// New Ip address control doesn't allow spaces
				var ipAddr = ipAddress?.Replace(" ", "");
				((ISingleValueProperty)propertyObject.GetProperty(fullName))?.SetValue(ipAddr);
				return SetValueResult.Ignore;
			}

			if (fullName == TransferConnect)
			{
				// The old Transfer.Connect flag is moved to SecureConnect.Enable instead of being
				// written under its own name.
				if (!originalValue.TryGetValue(Constants.Value, out object? isConnected))
				{
					return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
				}

				((ISingleValueProperty)propertyObject.GetProperty("SecureConnect.Enable"))?.SetValue(isConnected);
				return SetValueResult.Ignore;
			}

			return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
		}

		/// <summary>
		/// Returns true at the first DHCPEnable item (case-insensitive) whose Value converts to
		/// true, after setting DownloadEthernetSettings and DHCPEnable on Ethernet1. A false or
		/// missing DHCPEnable returns false, so the caller falls back.
		/// </summary>
		private static bool TrySetEthernetPropertyValue(PropertyObject propertyObject, List<object> ethernetValues)
		{
			foreach (var ethernetDetails in ethernetValues.OfType<Dictionary<string, object>>())
			{
				if (!ethernetDetails.TryGetValue(Constants.Name, out string name) ||
					!string.Equals(name, "DHCPEnable", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				if (!ethernetDetails.TryGetValue(Constants.Value, out object dhcpValue) ||
					!Convert.ToBoolean(dhcpValue, CultureInfo.InvariantCulture))
				{
					continue;
				}

				// If Ethernet1 is absent, both writes are skipped but true is still returned.
				var ethernet = (StructProperty)propertyObject.GetProperty("Ethernet1");
				ethernet?.SetValue("DownloadEthernetSettings", true);
				ethernet?.SetValue("DHCPEnable", true);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds a certificate or CRL list property from the old entries. The list is cleared
		/// and Add is called with the entry count. Each entry's Value path is then registered as a
		/// file resource and stored at the next index. Entries without a Value are skipped and do
		/// not advance the index, so the stored paths stay contiguous.
		/// </summary>
		private SetValueResult UpdateNoOfCertificationsOrCrls(
			PropertyObject propertyObject,
			string fullName,
			IDictionary<string, object> originalValue)
		{
			// This code will not execute already upgraded mtharz file. i.e : 3.4.0 and 3.4.1
			if (!originalValue.TryGetValue(Constants.Value, out List<Dictionary<string, object>> certificationValues))
			{
				return SetValueResult.Ignore;
			}

			var propertyValue = (IListProperty)propertyObject.GetProperty(fullName);
			// An empty old list leaves the property's default content in place.
			if (certificationValues.Count > 0 &&
				propertyValue != null)
			{
				// default value is 1 . so before need to remove one existing element
				propertyValue.RemoveRange(0, propertyValue.Count);
				propertyValue.Add(certificationValues.Count);
			}

			var index = 0;
			foreach (var certificationValue in certificationValues)
			{
				if (!certificationValue.TryGetValue(Constants.Value, out var certificatePath))
				{
					continue;
				}

				var target = (ISingleValueProperty)propertyValue?[index];
				// The certificate path is passed as both arguments of AddFile.
				var resourceValue = MigrationContext.ResourceProviderService
					.AddFile(certificatePath.ToString()!, certificatePath.ToString()!);
				((IPropertyInternal)target)?.SetValueInternal(resourceValue);
				index++;
			}

			return SetValueResult.Ignore;
		}

		/// <summary>
		/// Writes an export time or date format into the property named by appending propertyName
		/// to Export.FileName with AppendObjectName. A missing value returns Continue instead of
		/// Ignore, and a failed write throws InvalidOperationException.
		/// </summary>
		private static SetValueResult UpdateExportFileNameProps(PropertyObject propertyObject, IDictionary<string, object> originalValue, string propertyName)
		{
			if (!originalValue.TryGetValue(Constants.Value, out string? value))
			{
				return SetValueResult.Continue;
			}

			var fullName = ExportFilename.AppendObjectName(propertyName);
			if (!propertyObject.SetValue(fullName, value))
			{
				throw new InvalidOperationException($"Unable to set property {fullName}");
			}

			return SetValueResult.Ignore;
		}

		/// <summary>
		/// Reads Series, Model and BaseboardId from the TargetId dictionary. With no TargetId, all
		/// three are empty strings; a key missing inside TargetId comes back as null.
		/// </summary>
		private static (string series, string model, string baseboardId) SplitTargetId(IDictionary<string, object> properties)
		{
			if (!properties.TryGetValue(TargetId, out Dictionary<string, object> targetId))
			{
				return (string.Empty, string.Empty, string.Empty);
			}

			targetId.TryGetValue(Series, out string? series);
			targetId.TryGetValue(Model, out string? model);
			targetId.TryGetValue(BaseboardId, out string? baseboardId);
			return (series, model, baseboardId);
		}
	}
}
