/*
 * Converts a legacy project's screens, contents, system keypads and global scripts into a
 * per-object file layout under the project working directory. MigrateAsync first moves the Screens
 * and Contents folders to their _old names and recreates them empty. It then loads or builds the
 * root screens-folder object that CreateScreen hands to the helper when reading each panel. The
 * hierarchy and contents files are walked recursively: every folder node gets its own directory
 * with Folder.dat and metadata, every converted screen or content node gets a directory named by
 * its unique id with Screen.dat, metadata and an optional Scripts.dat, and the top-level items
 * become a saved hierarchy. Bindings, channel index changes and change info are pushed into the
 * shared MigrationContext along the way, and CleanUp finally deletes the moved folders, the
 * Resource folder and the legacy .inf files.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.Scripting;
using Domain.Core.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4;

/// <summary>
/// Runs the screen step of the migration; all paths are fixed in the constructor, and the only
/// mutable state is the root screens folder.
/// </summary>
internal class ScreenMigrator_To_3_4 : MigrationItemBase
{
    private readonly IEnumDefinitionStore _enumDefinitionStore;

    private readonly string _projectWorkingDirectory;
    private readonly MigrationContext _migrationContext;
    private readonly IPropertyObjectFactory _propertyObjectFactory;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private readonly ScreenCompatibilityHelper _compatibilityHelper;

    private readonly string _hierarchyFilePath;
    private readonly string _contentsFilePath;

    private readonly string _oldScreensfolder;
    private readonly string _screensfolder;
    private readonly string _oldcontentsFolder;
    private readonly string _contentsFolder;
    private readonly string _resourceFolder;
    private readonly string _systemKeyPadPath;
    /// <summary>
    /// Set by GetOrCreateDefaultScreenTemplateFiles and read by CreateScreen for every panel, so it
    /// must be assigned before ConvertScreensData runs.
    /// </summary>
    private PropertyObject _rootScreenFolder;

    /// <summary>
    /// Fixed output names: a later keypad of the same Type overwrites the file written by an
    /// earlier one.
    /// </summary>
    private readonly string _numericKeyPadFileName = "NumericKeypad.dat";
    private readonly string _stringPadFileName = "StringKeypad.dat";

    /// <summary>
    /// Every path is derived from the project working directory; the services are resolved once
    /// here and shared by all conversion steps.
    /// </summary>
    public ScreenMigrator_To_3_4(MigrationContext migrationContext) : base(migrationContext.ServiceDependencies)
    {
        _migrationContext = migrationContext;
        _projectWorkingDirectory = migrationContext.ProjectWorkingDirectory;
        _hierarchyFilePath = Path.Combine(_projectWorkingDirectory, "hierarchy.inf");
        _contentsFilePath = Path.Combine(_projectWorkingDirectory, "contents.inf");
        _screensfolder = Path.Combine(_projectWorkingDirectory, "Screens");
        _oldScreensfolder = Path.Combine(_projectWorkingDirectory, "Screens_old");
        _contentsFolder = Path.Combine(_projectWorkingDirectory, "Contents");
        _oldcontentsFolder = Path.Combine(_projectWorkingDirectory, "Contents_old");
        _resourceFolder = Path.Combine(_projectWorkingDirectory, "Resource");
        _systemKeyPadPath = Path.Combine(_projectWorkingDirectory, "SystemKeypad.inf");

        _propertyObjectFactory = migrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
        _propertyObjectSerializer = migrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
        _enumDefinitionStore = migrationContext.ServiceDependencies.ServiceProvider.GetService<IEnumDefinitionStore>();
        _compatibilityHelper = new ScreenCompatibilityHelper(migrationContext);
    }

    public override ObjectType ObjectType => ObjectType.Screen;
    public override string ProgressKey => "MSG_CONVERTING_SCREEN";

    /// <summary>
    /// The order matters: the folders are moved aside first because CreateScreen reads panel files
    /// from the _old folders while GetObjectPath writes into the freshly created ones. The root
    /// screens folder is prepared before any screen is read, and CleanUp runs last. An exception
    /// before CleanUp leaves the _old folders and the legacy files on disk.
    /// </summary>
    protected override async Task MigrateAsync()
    {
        CopyFolder(_screensfolder, _oldScreensfolder);
        CopyFolder(_contentsFolder, _oldcontentsFolder);

        await GetOrCreateDefaultScreenTemplateFiles().ConfigureAwait(false);

        await ConvertScreensData(_hierarchyFilePath, true).ConfigureAwait(false);
        await ConvertScreensData(_contentsFilePath, false).ConfigureAwait(false);
        await ConvertSystemKeypadData(_systemKeyPadPath).ConfigureAwait(false);
        await ConvertGlobalScripts().ConfigureAwait(false);
        CleanUp();
    }

    /// <summary>
    /// An existing ScreensFolder.dat is reused as is. Otherwise the object is built from
    /// hierarchy.inf, or from a fresh factory object when that file gives nothing usable, then
    /// given a new UniqueId and the name "Screens" and written out, so a second run finds the file
    /// and skips the conversion.
    /// </summary>
    private async Task GetOrCreateDefaultScreenTemplateFiles()
    {
        var screenObjectFile = Path.Combine(_projectWorkingDirectory, "ScreensFolder.dat");
        if (!File.Exists(screenObjectFile))
        {
            var screenData = ConvertScreensFolderData();
            if (screenData == null)
            {
                _rootScreenFolder = _propertyObjectFactory.CreatePropertyObject(ObjectType.ScreensFolder);
            }
            else
            {
                _rootScreenFolder = screenData;
            }
            _rootScreenFolder.UniqueId = Guid.NewGuid();
            _rootScreenFolder.Name = "Screens";
            await _propertyObjectSerializer.SerializeAsync(screenObjectFile, _rootScreenFolder).ConfigureAwait(false);
        }
        else
        {
            var screenData = await _propertyObjectSerializer.DeserializeAsync<PropertyObject>(screenObjectFile).ConfigureAwait(false);
            _rootScreenFolder = screenData;
        }
    }

    /// <summary>
    /// Returns null when the file does not deserialize to a dictionary, has no "Hierarchy" entry,
    /// or that entry is not a dictionary; the caller then falls back to a default object.
    /// </summary>
    private PropertyObject ConvertScreensFolderData()
    {
        if (LegacyPropertyObjectDeserializer.Deserialize(_hierarchyFilePath) is not Dictionary<string, object> hierarchyDictionary)
        {
            return null;
        }

        if (!hierarchyDictionary.TryGetValue("Hierarchy", out var hierarchyObject))
        {
            return null;
        }

        if (hierarchyObject is Dictionary<string, object> screenHierarchyDictionary)
        {
            // The converter applies the current theme to the legacy values.
            var colorSchemaConverter = new ScreenModelSchemaConverter(_migrationContext, null);
            var dictionaryPropertyObjectConverter = new LegacyDictionaryToPropertyObjectConverter(_propertyObjectFactory, _enumDefinitionStore, colorSchemaConverter);
            var themeService = _migrationContext.ServiceDependencies.ServiceProvider.GetService<IThemeService>();
            return dictionaryPropertyObjectConverter.CreatePropertyObject(screenHierarchyDictionary, themeService.CurrentTheme);
        }

        return null;
    }

    /// <summary>
    /// Global scripts come from panel0.dat and its binding file in the Scripts folder. They are
    /// saved as GlobalScripts.dat and registered under the global script id.
    /// </summary>
    private async Task ConvertGlobalScripts()
    {
        var scriptsFolder = Path.Combine(_projectWorkingDirectory, "Scripts");
        var filePath = Path.Combine(scriptsFolder, "panel0.dat");
        var bindingFilePath = Path.Combine(scriptsFolder, "panel0.binding.dat");
        var scriptData = _compatibilityHelper.MigrateGlobalScript(filePath, bindingFilePath);

        if (scriptData != null)
        {
            var globalFilePath = Path.Combine(_projectWorkingDirectory, "GlobalScripts.dat");
            await SaveBlocklyFile(globalFilePath, scriptData).ConfigureAwait(false);
            _migrationContext.Cache.PrepareBlockChangeInfo(ScriptBlockHelper.GlobalScriptId, scriptData);
        }

        // The Scripts folder is deleted whether or not any script data was produced.
        CleanupFolder(scriptsFolder);
    }

    /// <summary>
    /// Despite the name, the folder is moved, not copied, and an empty folder is recreated in its
    /// place. Directory.Move throws if the _old folder already exists.
    /// </summary>
    private static void CopyFolder(string folderName, string oldFolderName)
    {
        if (!Directory.Exists(folderName))
        {
            // fresh projects wont be there
            return;
        }
        Directory.Move(folderName, oldFolderName);
        Directory.CreateDirectory(folderName);
    }

    /// <summary>
    /// Runs only after every conversion step, because CreateScreen reads panel files from the old
    /// folders.
    /// </summary>
    private void CleanUp()
    {
        CleanupFolder(_oldScreensfolder);
        CleanupFolder(_oldcontentsFolder);
        CleanupFolder(_resourceFolder);
        CleanupFile(_contentsFilePath);
        CleanupFile(_hierarchyFilePath);
        CleanupFile(_systemKeyPadPath);
    }

    /// <summary>
    /// Null, empty or missing paths are ignored, so cleanup works for projects that never had the
    /// folder.
    /// </summary>
    private static void CleanupFolder(string folderName)
    {
        if (!string.IsNullOrEmpty(folderName) && Directory.Exists(folderName))
        {
            Directory.Delete(folderName, true);
        }
    }

    /// <summary>
    /// Same guard as CleanupFolder, so absent legacy files do not cause an error.
    /// </summary>
    private static void CleanupFile(string fileName)
    {
        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
        {
            File.Delete(fileName);
        }
    }

    /// <summary>
    /// isScreenData only picks the root under which the hierarchy is saved. Each node's own Type
    /// decides which old folder its panel is read from and where its files go. Missing files,
    /// missing "Hierarchy" or missing "Children" entries end the method without writing anything.
    /// </summary>
    private async Task ConvertScreensData(string filePath, bool isScreenData)
    {
        if (LegacyPropertyObjectDeserializer.Deserialize(filePath) is not Dictionary<string, object> screenHierarchyDictionary)
        {
            return;
        }

        if (!screenHierarchyDictionary.TryGetValue("Hierarchy", out var hierarchyObject))
        {
            return;
        }

        if (hierarchyObject is Dictionary<string, object> hierarchyDictionary)
        {
            if (!hierarchyDictionary.TryGetValue("Children", out var children))
            {
                return;
            }

            var order = 0;

            ConcurrentBag<UniqueObjectInfoBase> objectList = new ConcurrentBag<UniqueObjectInfoBase>();
            // objectList collects every converted folder and screen at any depth. A ConcurrentBag
            // does not keep insertion order, so the order of hierarchyList comes from enumerating
            // the bag.
            await ConvertScreenFolderInfo(children, order++, null, objectList).ConfigureAwait(false);

            if (objectList.Count > 0)
            {
                var hierarchyList = new List<Hierarchy>();
                // Create a list of hierarchy items from the top-level objects.
                foreach (var item in objectList)
                {
                    // Only items without a parent folder become top-level entries. Folders bring
                    // their nested hierarchy through NavigationHelper, and parentless items of
                    // other types, such as master screens, are left out.
                    if (item.GetParentFolder() == null)
                    {
                        if (item is INavigationFolderObjectInfo folder)
                        {
                            hierarchyList.Add(NavigationHelper.GetHierarchyForFolder(folder));
                        }
                        else if (item.ObjectType == ObjectType.Screen || item.ObjectType == ObjectType.Content)
                        {
                            hierarchyList.Add(new Hierarchy { ObjectId = item.UniqueId });
                        }
                    }
                }

                // Nothing is written when no object was converted.
                await NavigationHelper.SaveHierarchyAsync(_projectWorkingDirectory,
                    isScreenData ? NavigationRootFolderType.Screen : NavigationRootFolderType.Content,
                    hierarchyList).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The keypad file is optional, and each guard quietly ends the step when the expected
    /// structure is absent.
    /// </summary>
    private async Task ConvertSystemKeypadData(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        if (LegacyPropertyObjectDeserializer.Deserialize(filePath) is not Dictionary<string, object> systemKeypadDictionary)
        {
            return;
        }

        if (!systemKeypadDictionary.TryGetValue("Hierarchy", out var hierarchyObject))
        {
            return;
        }

        if (hierarchyObject is Dictionary<string, object> keypadHierarchyDictionary)
        {
            if (!keypadHierarchyDictionary.TryGetValue("Children", out var children))
            {
                return;
            }

            await ConvertSystemKeypadInfo(children).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Each child dictionary must contain a "Type" entry. Children whose Type is neither keypad
    /// type are skipped.
    /// </summary>
    private async Task ConvertSystemKeypadInfo(object children)
    {
        foreach (var child in (IEnumerable)children)
        {
            if (child is Dictionary<string, object> systemKeyPadDictionary)
            {
                if (systemKeyPadDictionary["Type"].ToString() == "SystemNumericKeypad")
                {
                   await GetNumericKeypadInfo(systemKeyPadDictionary).ConfigureAwait(false);
                }

                if (systemKeyPadDictionary["Type"].ToString() == "SystemStringKeypad")
                {
                    await GetStringKeypadInfo(systemKeyPadDictionary).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// bindingId is the GUID later assigned to the deserialized keypad object, so the registered
    /// bindings point at that object.
    /// </summary>
    private void CreateKeyPadBinding(IDictionary<string, object> systemKeyPadDictionary, Guid bindingId)
    {
        var legacyBindingParser = new LegacyBindingParser(_migrationContext);
        var itemsToRemove = new List<object>();
        // Every property whose value is a binding dictionary is converted, except FontType.
        // Other dictionary values, such as resource values, are left in place. The converted entries
        // are removed afterwards, so the deserializer does not see them as plain values.
        if (!systemKeyPadDictionary.TryGetValue("Properties", out List<object> propertiesList))
        {
            return;
        }

        // Matching items are gathered first and removed afterwards, because changing the list
        // inside List.ForEach makes it throw.
        propertiesList.ForEach(item =>
        {
            if (item is not Dictionary<string, object> dicItem)
            {
                return;
            }

            if (dicItem.TryGetValue("Name", out var columnCountname) && columnCountname.ToString() == "FontType")
            {
                return;
            }

            if (!dicItem.TryGetValue("Value", out Dictionary<string, object> valueObj))
            {
                return;
            }

            if (!valueObj.TryGetValue(Constants.Type, out var valueType)
                || !valueType.ToString().Equals(Constants.Binding, StringComparison.Ordinal))
            {
                return;
            }

            PrimitiveValueConverter.TryConvert(systemKeyPadDictionary["Type"], out ObjectType type);
            var bindingInfo = legacyBindingParser.ConvertToIntermediateBinding(
                type,
                bindingId,
                systemKeyPadDictionary["Name"].ToString(),
                dicItem["Name"].ToString(),
                valueObj,
                null);

            _migrationContext.AddBinding(bindingInfo);
            itemsToRemove.Add(item);
        });
        itemsToRemove.ForEach(item =>
        {
            propertiesList.Remove(item);
        });
    }

    /// <summary>
    /// The order is needed: bindings are stripped first so the deserializer sees plain values, and
    /// font resources are flattened before deserializing. The same GUID is then set on the object
    /// so it matches the bindings registered for it.
    /// </summary>
    private async Task GetStringKeypadInfo(Dictionary<string, object> stringKeyPadDictionary)
    {
        var stringKeyPadUniqueId = Guid.NewGuid();
        CreateKeyPadBinding(stringKeyPadDictionary, stringKeyPadUniqueId);
        UpdateFontValueProperty(stringKeyPadDictionary);
        var stringKeyPadObject = await new LegacyPropertyObjectDeserializer(_propertyObjectFactory)
            .DeserializeAsync<PropertyObject>(stringKeyPadDictionary).ConfigureAwait(false);

        stringKeyPadObject.UniqueId = stringKeyPadUniqueId;
        var path = Path.Combine(_projectWorkingDirectory, _stringPadFileName);
        await _propertyObjectSerializer.SerializeAsync(path, stringKeyPadObject).ConfigureAwait(false);
    }

    /// <summary>
    /// Same sequence as GetStringKeypadInfo, written to the numeric keypad file.
    /// </summary>
    private async Task GetNumericKeypadInfo(Dictionary<string, object> numericKeyPadDictionary)
    {
        var numericKeyPadUniqueId = Guid.NewGuid();
        CreateKeyPadBinding(numericKeyPadDictionary, numericKeyPadUniqueId);
        UpdateFontValueProperty(numericKeyPadDictionary);
        var numericKeyPadObject = await new LegacyPropertyObjectDeserializer(_propertyObjectFactory)
            .DeserializeAsync<PropertyObject>(numericKeyPadDictionary).ConfigureAwait(false);
        numericKeyPadObject.UniqueId = numericKeyPadUniqueId;
        var path = Path.Combine(_projectWorkingDirectory, _numericKeyPadFileName);
        await _propertyObjectSerializer.SerializeAsync(path, numericKeyPadObject).ConfigureAwait(false);
    }

    /// <summary>
    /// Rewrites, in place, each property value that is a FontType resource whose Source holds a
    /// "FontType" entry. The dictionary is cleared and refilled as a plain value with Type 2, and
    /// Value and DisplayValue both set to the string form of the converted integer.
    /// </summary>
    private static void UpdateFontValueProperty(Dictionary<string, object> systemKeypadDictionary)
    {
        foreach (var item in (IEnumerable)systemKeypadDictionary["Properties"])
        {
            if (item is Dictionary<string, object> dicItem)
            {
                if (dicItem.TryGetValue(Constants.Value, out var valueObj))
                {
                    if (valueObj is Dictionary<string, object> value)
                    {
                        if (value.TryGetValue(Constants.Type, out var val) &&
                            val.ToString() == Constants.Resource &&
                            value.TryGetValue(Constants.ResourceType, out var type) &&
                            type.ToString() == "FontType" &&
                            value.TryGetValue(Constants.Source, out var sourceVal) &&
                            sourceVal is Dictionary<string, object> dicSource &&
                            dicSource.TryGetValue("FontType", out var fontType))
                        {
                            // A FontType value that does not convert to an int stops the whole
                            // method, so later properties are left untouched.
                            if (!PrimitiveValueConverter.TryConvert(fontType, out int fontTypeValue))
                            {
                                return;
                            }
                            value.Clear();
                            var fontValue = PrimitiveValueConverter.ConvertToString(fontTypeValue);
                            value.Add(Constants.Type, 2);
                            value.Add(Constants.Value, fontValue);
                            value.Add(Constants.DisplayValue, fontValue);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recurses through the legacy tree. order counts the folder and screen nodes at one level, and
    /// a nested list starts from the current value. For example, with order 0 and children [FolderA
    /// with children [S1], S2], FolderA gets 0, S1 gets 1 with parent FolderA, and S2 gets 1 with
    /// the incoming parent. Every child dictionary must have a "Folder" entry, compared against the
    /// strings "True" and "False".
    /// </summary>
    private async Task ConvertScreenFolderInfo(object children, int order,
        ScreenFolderInfo parentFolderInfo,
        ConcurrentBag<UniqueObjectInfoBase> objectList)
    {
        ScreenFolderInfo currentLevelParentFolderInfo = null;
        foreach (var child in (IEnumerable<object>)children)
        {
            if (child is not Dictionary<string, object> screenDict)
            {
                continue;
            }

            if (screenDict["Folder"].ToString() == bool.TrueString)
            {
                currentLevelParentFolderInfo = await
                    CreateFolderInfo(screenDict, order++, parentFolderInfo).ConfigureAwait(false);
                objectList.Add(currentLevelParentFolderInfo);
            }

            if (screenDict["Folder"].ToString() == bool.FalseString)
            {
                var screen = await CreateScreen(screenDict, order++, parentFolderInfo).ConfigureAwait(false);
                if (screen != null)
                {
                    objectList.Add(screen);
                }
            }

            // Children of a folder node are parented to that folder. When no folder has been seen
            // at this level yet, they use the incoming parent.
            if (screenDict.TryGetValue("Children", out var childChildren))
            {
                if (currentLevelParentFolderInfo == null)
                {
                    // very first screen has no children as folder
                    currentLevelParentFolderInfo = parentFolderInfo;
                }

                await ConvertScreenFolderInfo(childChildren, order, currentLevelParentFolderInfo, objectList).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Reads FolderName and the folder's Properties list, with defaults of screen id 0, initial
    /// screen -1 and Slide navigation. The info is linked to its parent, then its directory,
    /// metadata file and Folder.dat are written.
    /// </summary>
    private async Task<ScreenFolderInfo> CreateFolderInfo(Dictionary<string, object> screenDict, int order, ScreenFolderInfo parentFolderInfo)
    {
        IList<object> switchProperties = null;

        var folderName = screenDict["FolderName"].ToString();
        var screenId = 0;
        var initialScreenId = -1;
        var navigation = NavigationType.Slide;

        foreach (var propertiesDict in ((IEnumerable)screenDict["Properties"]).OfType<IDictionary<string, object>>())
        {
            switch (propertiesDict["Name"].ToString())
            {
                case "ScreenID":
                    PrimitiveValueConverter.TryConvert(propertiesDict["Value"], out screenId);
                    break;
                case "InitialScreenID":
                    PrimitiveValueConverter.TryConvert(propertiesDict["Value"], out initialScreenId);
                    break;
                case "NavigationType":
                    propertiesDict.TryGetValue("Value", out var nav);
                    // Enum.Parse accepts a member name or a numeric string; a missing value is
                    // read as "0", and an unknown name throws.
                    navigation = (NavigationType)Enum.Parse(typeof(NavigationType), nav?.ToString() ?? "0");
                    break;
                case "NavigationSwitch":
                    switchProperties = propertiesDict["Value"] as IList<object>;
                    break;
            }
        }

        var navigationFolderInfo = CreateNavigationFolderInfo(order, navigation, screenId, folderName);
        navigationFolderInfo.InitialScreenId = initialScreenId;
        navigationFolderInfo.Parent = parentFolderInfo;
        parentFolderInfo?.Add(navigationFolderInfo);

        var folderPath = GetObjectPath(navigationFolderInfo, NavigationRootFolderType.Screen);
        await SaveScreenMetadataFile(navigationFolderInfo, folderPath).ConfigureAwait(false);
        var folder = CreateFolder(folderName, navigationFolderInfo, switchProperties);
        await SaveFile(folder, folderPath).ConfigureAwait(false);
        return navigationFolderInfo;
    }

    /// <summary>
    /// Only IconPathInfo, Label and SecurityLevel are applied. The Label binding is registered
    /// against the folder's UniqueId, so CreateFolder must set that id before calling this method.
    /// </summary>
    private void UpdateNavigationSwitchProperties(PropertyObject folder, IEnumerable<object> propertiesDict)
    {
        foreach (var dicItem in propertiesDict.OfType<IDictionary<string, object>>())
        {
            if (dicItem.TryGetValue(Constants.Name, out var name))
            {
                switch (name as string)
                {
                    case "IconPathInfo":
                        var tuple = GetIconPathValue(dicItem);
                        var imagePath = tuple.ImagePath;
                        var resourceID = tuple.ResourceID;
                        if (imagePath == null)
                        {
                            break;
                        }
                        var resourceValue = _compatibilityHelper.UpdateImageResourceInfo(resourceID, imagePath);
                        // The resource value returned by the helper is stored when there is one;
                        // otherwise the raw image path is stored.
                        folder.SetValue("NavigationSwitch.IconPath", (object)resourceValue ?? imagePath);
                        break;
                    case "Label":
                        var fallbackValue = UpdateBindingsAndGetFallbackValue(folder, "NavigationSwitch.Label", dicItem["Value"]);
                        folder.SetValue("NavigationSwitch.Label", fallbackValue);
                        break;
                    case "SecurityLevel":
                        PrimitiveValueConverter.TryConvert(dicItem[Constants.Value], out int value);
                        folder.SetValue("NavigationSwitch.SecurityLevel", value);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Searches the IconPathInfo list for the first entry named IconPath whose value holds a Source
    /// dictionary, and returns its Path and ResourceID as strings. Either one can be null, and
    /// (null, null) means nothing was found, so the caller skips the icon.
    /// </summary>
    private static (string ImagePath, string ResourceID) GetIconPathValue(IDictionary<string, object> dicItem)
    {
        if (dicItem.TryGetValue("Value", out var valueObj)
            && valueObj is List<object> listValue)
        {
            foreach (var item in listValue)
            {
                if (item is Dictionary<string, object> { } value
                    && value.TryGetValue("Name", out var name)
                    && name.Equals("IconPath")
                    && value.TryGetValue("Value", out var valueItem)
                    && valueItem is Dictionary<string, object> { } valueSource
                    && valueSource.TryGetValue("Source", out var sourceVal)
                    && sourceVal is Dictionary<string, object> { } dicSource)
                {
                    dicSource.TryGetValue("Path", out var path);
                    dicSource.TryGetValue("ResourceID", out var resourceID);
                    return (path?.ToString(), resourceID?.ToString());
                }
            }
        }
        return (null, null);
    }

    /// <summary>
    /// Copies the id, navigation type and screen ids from the folder info, so Folder.dat and the
    /// metadata describe the same object.
    /// </summary>
    private Folder CreateFolder(string folderName, ScreenFolderInfo navigationFolderInfo, IList<object> switchProperties)
    {
        var folder = (Folder)_propertyObjectFactory.CreatePropertyObject(ObjectType.Folder, null, folderName);
        folder.UniqueId = navigationFolderInfo.UniqueId;
        folder.NavigationType = navigationFolderInfo.NavigationType;
        folder.ScreenID = navigationFolderInfo.Id;
        folder.SetValue("InitialScreenID", navigationFolderInfo.InitialScreenId);
        if (switchProperties != null)
        {
            UpdateNavigationSwitchProperties(folder, switchProperties);
        }

        return folder;
    }

    /// <summary>
    /// A folder gets two new GUIDs: its own, and MasterScreenId. CreateScreen later gives
    /// MasterScreenId to a master screen inside this folder, and GetObjectPath stores that screen
    /// in the folder's directory.
    /// </summary>
    private static ScreenFolderInfo CreateNavigationFolderInfo(int order, NavigationType navigation, int screenId, string folderName)
    {
        var navigationFolderInfo = NavigationHelper.CreateNavigationFolderInfo(navigation, screenId, folderName);
        navigationFolderInfo.UniqueId = Guid.NewGuid();
        navigationFolderInfo.NavigationType = navigation;
        navigationFolderInfo.MasterScreenId = Guid.NewGuid();
        navigationFolderInfo.Order = order;
        return navigationFolderInfo;
    }

    /// <summary>
    /// PanelID gives the panel number, which defaults to -1. A Type of "Content" reads from the old
    /// contents folder and other types read from the old screens folder. For example, PanelID 5
    /// with Type "Content" reads Contents_old/panel5.dat and panel5.binding.dat.
    /// </summary>
    private async Task<UniqueObjectInfoBase> CreateScreen(Dictionary<string, object> screenDictionary, int order, ScreenFolderInfo parentFolderInfo)
    {
        var screenID = -1;
        var rootFolder = string.Empty;
        if (screenDictionary.TryGetValue("PanelID", out var valueObj))
        {
            PrimitiveValueConverter.TryConvert(valueObj, out screenID);
        }

        var navigationRootFolderType = NavigationRootFolderType.Screen;

        if (screenDictionary.TryGetValue("Type", out var screenTypeObj))
        {
            if (screenTypeObj.Equals("Content"))
            {
                rootFolder = _oldcontentsFolder;
                navigationRootFolderType = NavigationRootFolderType.Content;
            }
            else
            {
                rootFolder = _oldScreensfolder;
            }
        }
        string screenPath;
        var filePath = Path.Combine(rootFolder, $"panel{screenID}.dat");
        var panelBindingFilePath = Path.Combine(rootFolder, $"panel{screenID}.binding.dat");

        var (screenObject, conversionResult, screenDictionaryObj) = _compatibilityHelper.GetScreensInfo(filePath, panelBindingFilePath, _rootScreenFolder);
        // Panels the helper cannot load are dropped, and the caller leaves them out of objectList.
        if (screenObject == null)
        {
            return null;
        }

        UpdateRootLayoutGridDimensionProperties(screenObject);

        // The layout type is the first child's SubType, or Canvas when there is no child or no
        // SubType; an unknown name makes Enum.Parse throw.
        var subType = screenObject.Children.FirstOrDefault()?.SubType;
        UniqueObjectInfoBase objectInfo;
        if (navigationRootFolderType == NavigationRootFolderType.Content)
        {
            objectInfo = new ContentInfo
            {
                ObjectType = screenObject.Type,
                LayoutType = (LayoutType)Enum.Parse(typeof(LayoutType), subType ?? nameof(LayoutType.Canvas)),
                Name = screenObject.Name,
                Id = screenID,
                Order = order,
            };
            // Content with no ContentID, or with -1, gets the panel number as its ContentID.
            if (screenObject.GetValueOrDefault("ContentID", -1) == -1)
            {
                screenObject.SetValue("ContentID", screenID);
            }
        }
        else
        {
            objectInfo = new ScreenInfo
            {
                ObjectType = screenObject.Type,
                LayoutType = (LayoutType)Enum.Parse(typeof(LayoutType), subType ?? nameof(LayoutType.Canvas)),
                Name = screenObject.Name,
                Id = screenID,
                Order = order,
                Parent = parentFolderInfo,
            };
        }

        // A master screen inside a folder takes the folder's MasterScreenId. Every other object
        // keeps its own id, and that id is written back to the screen object so Screen.dat, the
        // metadata and the bindings share it.
        if (parentFolderInfo != null && screenObject.Type == ObjectType.MasterScreen)
        {
            objectInfo.UniqueId = parentFolderInfo.MasterScreenId;
        }
        else
        {
            objectInfo.UniqueId = screenObject.UniqueId;
        }
        parentFolderInfo?.Add(objectInfo);
        screenObject.UniqueId = objectInfo.UniqueId;
        screenPath = GetObjectPath(objectInfo, navigationRootFolderType);
        // The metadata and the screen file must be written before the bindings and change info are
        // registered against screenObject.UniqueId.
        await SaveScreenMetadataFile(objectInfo, screenPath).ConfigureAwait(false);
        await SaveScreenFile(screenPath, screenObject).ConfigureAwait(false);
        UpdateChannelIndexChanges(conversionResult, screenObject.UniqueId);
        _migrationContext.AddBindings(conversionResult.Bindings, screenObject);
        _migrationContext.Cache.PrepareGraphicObjectChangeInfo(screenObject);

        // Screen scripts go next to Screen.dat and are registered under the screen's id.
        var blocklyData = _compatibilityHelper.GetScriptData(panelBindingFilePath, screenObject, screenDictionaryObj);
        if (blocklyData != null)
        {
            var scriptPath = Path.Combine(screenPath, "Scripts.dat");
            await SaveBlocklyFile(scriptPath, blocklyData).ConfigureAwait(false);
            _migrationContext.Cache.PrepareBlockChangeInfo(screenObject.UniqueId, blocklyData);
        }

        return objectInfo;
    }

    /// <summary>
    /// Only for a Screen whose root child is a Grid: its Height and Width are reset and the graphic
    /// is made non-resizable, so the grid follows the screen size.
    /// </summary>
    private static void UpdateRootLayoutGridDimensionProperties(PropertyObject screenObject)
    {
        var firstChild = screenObject.Children.FirstOrDefault();
        if (firstChild != null && firstChild.SubType == "Grid" && screenObject.Type == ObjectType.Screen)
        {
            firstChild.GetProperty("Height")?.ResetValue();
            firstChild.GetProperty("Width")?.ResetValue();
            if (firstChild is GraphicObject graphicObject)
            {
                graphicObject.IsResizable = false;
            }
        }
    }

    /// <summary>
    /// Only screens that actually had channel index changes are recorded, keyed by the screen's
    /// unique id.
    /// </summary>
    private void UpdateChannelIndexChanges(LegacyBindingConversionResult conversionResult, Guid screenId)
    {
        if (conversionResult.ChannelIndexChanges.Count > 0)
        {
            _migrationContext.ChannelIndexChangesWithScreenId.Add(screenId, conversionResult.ChannelIndexChanges);
        }
    }

    /// <summary>
    /// A binding dictionary is registered as a binding on the target property, and its
    /// FallbackValue, or null when absent, is returned for storage. Any other value is returned
    /// unchanged.
    /// </summary>
    private object UpdateBindingsAndGetFallbackValue(PropertyObject bindingTarget, string targetPropName, object valueOrBindingVal)
    {
        if (valueOrBindingVal is Dictionary<string, object> itemValue
            && itemValue.TryGetValue(Constants.Type, out var type) && type.ToString().Equals(Constants.Binding, StringComparison.Ordinal))
        {
            var legacyBindingParser = new LegacyBindingParser(_migrationContext);
            var bindingInfo = legacyBindingParser.ConvertToIntermediateBinding(
                bindingTarget.Type,
                bindingTarget.UniqueId,
                bindingTarget.Name,
                targetPropName,
                itemValue,
                bindingTarget.SubType);
            _migrationContext.AddBinding(bindingInfo);
            itemValue.TryGetValue("FallbackValue", out var fallbackValue);
            return fallbackValue;
        }
        return valueOrBindingVal;
    }

    /// <summary>
    /// Non-master objects get a directory named by their own UniqueId under Screens or Contents. A
    /// master screen reuses its parent folder's directory. The directory is created before
    /// returning.
    /// </summary>
    private string GetObjectPath(UniqueObjectInfoBase objectInfo, NavigationRootFolderType navigationRootFolderType)
    {
        string path;
        if (objectInfo.ObjectType != ObjectType.MasterScreen)
        {
            path = Path.Combine(navigationRootFolderType == NavigationRootFolderType.Screen ? _screensfolder : _contentsFolder, objectInfo.UniqueId.ToString());
        }
        else
        {
            var directoryInfo = objectInfo.GetParentFolder();
            path = Path.Combine(_screensfolder, directoryInfo.UniqueId.ToString());
        }

        Directory.CreateDirectory(path);
        return path;
    }

    private async Task SaveScreenFile(string screenPath, PropertyObject screenObject)
    {
        var filePath = Path.Combine(screenPath, "Screen.dat");
        await _propertyObjectSerializer.SerializeAsync(filePath, screenObject).ConfigureAwait(false);
    }

    private async Task SaveBlocklyFile(string scriptFilePath, ScriptSectionCollection scriptSections)
    {
        var scriptSectionJsonSerializer = ServiceDependencies.ServiceProvider.GetService<IScriptSectionsSerializer>();
        await scriptSectionJsonSerializer.SerializeAsync(scriptFilePath, scriptSections).ConfigureAwait(false);
    }

    /// <summary>
    /// Folder objects are written as Folder.dat and everything else as Screen.dat.
    /// </summary>
    private async Task SaveFile(PropertyObject propertyObject, string folderPath)
    {
        var fileName = propertyObject.Type is ObjectType.Folder ? "Folder.dat" : "Screen.dat";
        var savePath = Path.Combine(folderPath, fileName);
        await _propertyObjectSerializer.SerializeAsync(savePath, propertyObject).ConfigureAwait(false);
    }

    /// <summary>
    /// No directory is created here for a master screen, because its path is the parent folder's
    /// directory, which GetObjectPath has already created.
    /// </summary>
    private static async Task SaveScreenMetadataFile(UniqueObjectInfoBase objectInfo, string path)
    {
        if (objectInfo.ObjectType != ObjectType.MasterScreen)
        {
            Directory.CreateDirectory(path);
        }
        await NavigationHelper.SaveObjectInfoToMetadata(path, objectInfo).ConfigureAwait(false);
    }
}
