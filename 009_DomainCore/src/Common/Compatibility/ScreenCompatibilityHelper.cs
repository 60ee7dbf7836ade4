/*
 * Turns legacy screen and global-script files into property objects and migrated script sections.
 * ScreenCompatibilityHelper deserializes a screen file and an optional panel-binding file. It
 * builds a ScreenModelSchemaConverter and hands it to LegacyDictionaryToPropertyObjectConverter,
 * then adjusts master-screen settings and the first child graphic.
 * ConventionalModelSchemaConverter pulls binding dictionaries out of property values into a
 * LegacyBindingConversionResult and puts the fallback value in their place.
 * ScreenModelSchemaConverter adds merging from the panel-binding data and per-subtype handling
 * through GraphicObjectCompatibilityFactory. GetScreensInfo returns the object, the binding result
 * and the raw dictionary, which can then be given to GetScriptData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.Scripting;
using Domain.Core.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Entry point for screen migration. It holds the services taken from one MigrationContext and
    /// reuses them for every screen, script and resource it converts.
    /// </summary>
    internal class ScreenCompatibilityHelper
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        private readonly MigrationContext _migrationContext;
        private readonly string _projectWorkingDirectory;
        /// <summary>
        /// Subfolder of the project working directory that UpdateImageResourceInfo searches for
        /// legacy resource files.
        /// </summary>
        private const string ResourceFolder = "Resource";

        /// <summary>
        /// Resolves the property-object factory and enum store from the context's service provider.
        /// It also loads the clip art files each time a helper is constructed, before any screen is
        /// converted.
        /// </summary>
        internal ScreenCompatibilityHelper(MigrationContext migrationContext)
        {
            _migrationContext = migrationContext;
            _projectWorkingDirectory = migrationContext.ProjectWorkingDirectory;
            _propertyObjectFactory =
                migrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            _enumDefinitionStore =
                migrationContext.ServiceDependencies.ServiceProvider.GetService<IEnumDefinitionStore>();

            ClipArtHelper.LoadClipArtFiles(migrationContext.ServiceDependencies.ServiceProvider
                .GetService<IAppEnvService>());
        }

        /// <summary>
        /// Returns three nulls when the screen file is missing or does not deserialize to a
        /// dictionary. The binding file is optional. Without it, panelBindingDictionary stays null,
        /// and ScreenModelSchemaConverter then uses only the base binding detection.
        /// </summary>
        internal (PropertyObject, LegacyBindingConversionResult, Dictionary<string, object>) GetScreensInfo(string filePath,
            string bindingFilePath, PropertyObject rootScreenFolder)
        {
            if (!File.Exists(filePath))
                return (null, null, null);

            var dictionary = LegacyPropertyObjectDeserializer.Deserialize(filePath) as Dictionary<string, object>;
            if (dictionary == null)
                return (null, null, null);


            IDictionary<string, IList<object>> panelBindingDictionary = null;
            if (!string.IsNullOrEmpty(bindingFilePath) && File.Exists(bindingFilePath))
            {
                panelBindingDictionary =
                    GetPanelBinding(
                        LegacyPropertyObjectDeserializer.Deserialize(bindingFilePath) as IDictionary<string, object>);
            }

            // A fresh schema converter per screen, so the binding result returned below holds only
            // the bindings recorded for this screen.
            var screenModelSchemaConverter = new ScreenModelSchemaConverter(_migrationContext, panelBindingDictionary);
            var propertyObjectConverter = new LegacyDictionaryToPropertyObjectConverter(_propertyObjectFactory,
                _enumDefinitionStore, screenModelSchemaConverter);

            var screenObject = propertyObjectConverter.CreatePropertyObject(dictionary, null);

            // MasterScreenType is copied only when the key exists and converts to a
            // NavigationType. Otherwise the value set at creation is kept.
            if (screenObject is MasterScreen masterScreen)
            {
                if (dictionary.TryGetValue("MasterScreenType", out var masterScreenType) &&
                    PrimitiveValueConverter.TryConvert(masterScreenType, out NavigationType navigationType))
                    masterScreen.MasterScreenType = navigationType;

                SetMasterScreenOptions(masterScreen, rootScreenFolder);
            }

            // Locks the first child graphic in place: it cannot be moved, removed or rotated. It
            // stays resizable on a SubScreen. On other screens it is resizable only if it is
            // neither a system object nor a Canvas. For example, a Canvas first child is resizable
            // on a SubScreen but not on a Page.
            if (screenObject.Children.FirstOrDefault() is GraphicObject graphicObject)
            {
                graphicObject.IsMovable = false;
                graphicObject.IsRemovable = false;
                graphicObject.IsRotatable = false;
                graphicObject.IsResizable = screenObject.Type == ObjectType.SubScreen ||
                                            !(graphicObject.IsSystem || graphicObject.SubType == "Canvas");
            }

            return (screenObject, screenModelSchemaConverter.LegacyBindingConversionResult, dictionary);
        }

        /// <summary>
        /// Thin wrapper. The screen object and dictionary are normally the first and third values
        /// returned by GetScreensInfo.
        /// </summary>
        internal ScriptSectionCollection GetScriptData(string bindingFilePath, PropertyObject screenObject,
            Dictionary<string, object> screenDictionary)
        {
            return MigrateScript(screenObject, screenDictionary, bindingFilePath);
        }

        /// <summary>
        /// Migrates script that belongs to no screen, so a null screen object is passed on. Returns
        /// null when the file is missing or is not a dictionary.
        /// </summary>
        internal ScriptSectionCollection MigrateGlobalScript(string filePath, string bindingFilePath)
        {
            if (!File.Exists(filePath))
                return null;

            if (!(LegacyPropertyObjectDeserializer.Deserialize(filePath) is Dictionary<string, object> scriptDictionary))
                return null;

            return MigrateScript(null, scriptDictionary, bindingFilePath);
        }

        /// <summary>
        /// Does nothing for a null object, a null SubType or a SubType that is not in the table.
        /// For example, a "WebBrowser" object gets Width 100 and Height 50.
        /// </summary>
        internal static void SetDefaultHeightAndWidth(PropertyObject propertyObject)
        {
            if (propertyObject == null || propertyObject.SubType == null)
                return;

            if (!DefaultWidthAndHeightDictionary.TryGetValue(propertyObject.SubType, out var widthAndHeight))
                return;

            propertyObject.SetValue("Width", widthAndHeight.Item1);
            propertyObject.SetValue("Height", widthAndHeight.Item2);
        }

        /// <summary>
        /// Default sizes keyed by SubType with ordinal, case-sensitive matching. Every entry is
        /// currently (100, 50): Item1 is the width and Item2 the height.
        /// </summary>
        private static readonly IDictionary<string, (int, int)> DefaultWidthAndHeightDictionary =
            new Dictionary<string, (int, int)>
            {
                { "AlarmSummary", (100, 50) },
                { "BlockTrend", (100, 50) },
                { "FileManager", (100, 50) },
                { "HardwareConfiguration", (100, 50) },
                { "WebBrowser", (100, 50) },
                { "TrendGraph", (100, 50) },
                { "IngredientViewer", (100, 50) },
                { Constants.ClipArt, (100, 50) },
            };

        /// <summary>
        /// Unlike GetScreensInfo, the panel binding here starts as an empty dictionary.
        /// ScriptMigrator therefore never receives null, even when the binding file path is null or
        /// missing.
        /// </summary>
        private ScriptSectionCollection MigrateScript(PropertyObject screenObject,
            Dictionary<string, object> screenDictionary, string bindingFilePath)
        {
            IDictionary<string, IList<object>> panelBinding = new Dictionary<string, IList<object>>();

            if (File.Exists(bindingFilePath))
            {
                panelBinding =
                    GetPanelBinding(
                        LegacyPropertyObjectDeserializer.Deserialize(bindingFilePath) as IDictionary<string, object>);
            }

            var scriptMigrator =
                new ScriptMigrator(_propertyObjectFactory, _migrationContext, screenObject, screenDictionary,
                    panelBinding);
            return scriptMigrator.Migrate();
        }

        /// <summary>
        /// Reads only the first entry of the deserialized file, and that entry's value must be a
        /// dictionary. A "Bindings" list takes priority. A "Children" list is used when there is no
        /// such list. When neither applies, an empty dictionary is returned. A Properties entry
        /// that is not a list maps to null.
        /// </summary>
        private static IDictionary<string, IList<object>> GetPanelBinding(
            IDictionary<string, object> panelBindingDictionary)
        {
            var panelBinding = new Dictionary<string, IList<object>>(0);
            if (panelBindingDictionary == null)
                return panelBinding;

            if (((IDictionary<string, object>)panelBindingDictionary.First().Value).TryGetValue("Bindings", out var bindings))
            {
                // Drops entries whose Name is an empty string and groups the rest by Name, so the
                // last duplicate wins. For example, two "Lamp1" entries resolve to the second
                // one's Properties.
                if (bindings is IList<object> o)
                    return o.OfType<IDictionary<string, object>>()
                        .Where(x => x.ContainsKey("Name") && x["Name"]?.ToString() != string.Empty)
                        .GroupBy(x => x["Name"])
                        .ToDictionary(x => x.Key.ToString(),
                            x => x.Last()["Properties"] as IList<object>);
            }

            if (((IDictionary<string, object>)panelBindingDictionary.First().Value).TryGetValue("Children", out var children))
            {
                // No grouping here: Name values must be unique, or ToDictionary will throw on the
                // duplicate key.
                if (children is IList<object> childrenItem)
                    return childrenItem.OfType<IDictionary<string, object>>().Where(x => x.ContainsKey("Name"))
                        .ToDictionary(x => x["Name"].ToString(), x => x["Properties"] as IList<object>);
            }

            return panelBinding;
        }

        /// <summary>
        /// Creates the Resource folder if needed, then takes the first file named after the
        /// resource id with any extension (for example "img1" matches "img1.png"). Returns null
        /// when there is no match. Otherwise the file is registered with the resource provider
        /// under imagePath.
        /// </summary>
        public ResourceValue UpdateImageResourceInfo(string resourceId, string imagePath)
        {
            var oldFileFolder = Path.Combine(_projectWorkingDirectory, ResourceFolder);
            Directory.CreateDirectory(oldFileFolder);

            var filename = Directory.EnumerateFiles(oldFileFolder, $"{resourceId}.*").FirstOrDefault();
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            var fileInfo = new FileInfo(filename);
            return _migrationContext.ResourceProviderService.AddFile(fileInfo.FullName, imagePath);
        }

        /// <summary>
        /// Walks the master screen and all its descendants. Options are overwritten only when the
        /// system factory returns an option other than None for that graphic's name, so graphics
        /// with other names keep their current options.
        /// </summary>
        private static void SetMasterScreenOptions(MasterScreen masterScreen, PropertyObject rootScreenFolder)
        {
            masterScreen.RootScreensFolder = rootScreenFolder;

            masterScreen.EnumerateSelfAndAllChildren().OfType<GraphicObject>().ForEach(x =>
            {
                var option = SystemObjectFactory.GetSystemObjectEditOption(x.Name);
                if (option != GraphicObjectEditOption.None)
                    x.Options = option;
            });
        }
    }


    /// <summary>
    /// One binding taken out of a legacy property value. It records the raw binding dictionary, the
    /// object and property full name it targets, and an optional parent id.
    /// </summary>
    internal class LegacyBindingConversionData
    {
        public PropertyObject TargetObject { get; set; }
        public string TargetPropertyFullName { get; set; }
        public IDictionary<string, object> BindingData { get; set; }
        public Guid? TargetParentId { get; set; }
    }

    /// <summary>
    /// Base schema converter that the property-object conversion calls into. Subclasses customise
    /// it through the Override methods and the virtual binding and resource hooks.
    /// </summary>
    internal class ConventionalModelSchemaConverter : IConventionalModelSchemaConverter
    {
        protected MigrationContext MigrationContext { get; }
        public ConventionalModelSchemaConverter(MigrationContext migrationContext)
        {
            MigrationContext = migrationContext;
            LegacyBindingConversionResult = new LegacyBindingConversionResult();
        }

        /// <summary>
        /// Created empty in the constructor. Each detected binding is appended here.
        /// </summary>
        public LegacyBindingConversionResult LegacyBindingConversionResult { get; set; }

        public void InitializeObject(PropertyObject propertyObject, IDictionary<string, object> properties)
        {
            InitializeObjectOverride(propertyObject, properties);
        }


        /// <summary>
        /// No-op by default, so objects are initialized without any change.
        /// </summary>
        protected virtual void InitializeObjectOverride(PropertyObject propertyObject, IDictionary<string, object> properties)
        {
        }

        /// <summary>
        /// Order matters. Binding conversion can replace the dictionary's Value with the fallback,
        /// so resource conversion and the override both see the value after that replacement.
        /// </summary>
        public SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> originalValue)
        {
            TryConvertToBinding(propertyObject, fullName, originalValue);
            TryConvertToResource(propertyObject, originalValue);
            return TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
        }

        /// <summary>
        /// Continue by default, which leaves setting the value to the caller.
        /// </summary>
        protected virtual SetValueResult TrySetPropertyValueOverride(PropertyObject propertyObject, string fullName,
            IDictionary<string, object> originalValue)
        {
            return SetValueResult.Continue;
        }

        /// <summary>
        /// Delegates to CompatibilityHelper using the context's resource provider and working
        /// directory. The target object is not passed on.
        /// </summary>
        protected virtual bool TryConvertToResource(PropertyObject targetObj, IDictionary<string, object> resourceValueDictionary)
        {
            return CompatibilityHelper.TryConvertToResource(MigrationContext.ResourceProviderService, MigrationContext.ProjectWorkingDirectory,
                resourceValueDictionary);
        }


        /// <summary>
        /// A value counts as a binding only when Value is a concrete Dictionary&lt;string,
        /// object&gt; whose Type equals Constants.Binding exactly. The target name is FullName when
        /// present, otherwise Name. Value is then replaced by FallbackValue, or by null when there
        /// is none, and true is returned.
        /// </summary>
        protected virtual bool TryConvertToBinding(PropertyObject targetObj, string propertyFullName, IDictionary<string, object> bindableDictionary)
        {
            if (!bindableDictionary.TryGetValue(Constants.Value, out var value))
                return false;

            if (value is Dictionary<string, object> valueDic &&
                valueDic.TryGetValue(Constants.Type, out var typeValue) && typeValue.ToString().Equals(Constants.Binding, StringComparison.Ordinal))
            {
                LegacyBindingConversionResult.Bindings.Add(new LegacyBindingConversionData
                {
                    TargetPropertyFullName = bindableDictionary.TryGetValue("FullName", out var fullname) ? fullname.ToString() : bindableDictionary["Name"]?.ToString(),
                    BindingData = valueDic,
                    TargetObject = targetObj,
                    TargetParentId = GetBindingTargetParentId(targetObj)
                });
                valueDic.TryGetValue("FallbackValue", out var fallbackValue);

                bindableDictionary[Constants.Value] = fallbackValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The base converter records no parent id. Subclasses can supply one per target object.
        /// </summary>
        protected virtual Guid? GetBindingTargetParentId(PropertyObject targetObj)
        {
            return null;
        }
    }

    /// <summary>
    /// Bindings and channel index changes gathered while one screen or model is converted.
    /// </summary>
    internal class LegacyBindingConversionResult
    {
        public IList<LegacyBindingConversionData> Bindings { get; } = new List<LegacyBindingConversionData>();
        public IList<string> ChannelIndexChanges = new List<string>();
    }

    /// <summary>
    /// Screen-specific converter. It merges per-object panel binding data into detected bindings
    /// and sends graphic objects and pages to subtype converters. The factory receives this
    /// instance, so each converter it creates keeps a reference back here.
    /// </summary>
    internal class ScreenModelSchemaConverter : ConventionalModelSchemaConverter
    {
        private readonly IDictionary<string, IList<object>> _panelBindingDictionary;
        private readonly GraphicObjectCompatibilityFactory _graphicObjectCompatibilityFactory;

        public ScreenModelSchemaConverter(MigrationContext migrationContext, IDictionary<string, IList<object>> panelBindingDictionary)
            : base(migrationContext)
        {
            _panelBindingDictionary = panelBindingDictionary;
            _graphicObjectCompatibilityFactory = new GraphicObjectCompatibilityFactory(migrationContext, this);
        }

        /// <summary>
        /// Acts only when the legacy object has a "Properties" entry that is a list. It then sets
        /// the graphic flags from the object info and passes the property dictionaries to a newly
        /// created subtype converter.
        /// </summary>
        protected override void InitializeObjectOverride(PropertyObject propertyObject, IDictionary<string, object> properties)
        {
            if (!properties.TryGetValue("Properties", out var propertyValue))
                return;

            if (!(propertyValue is IList childProperties))
                return;

            SetOptionsForGraphicObject(propertyObject, properties);

            var propertyTypeDictionaries = childProperties.OfType<IDictionary<string, object>>();
            _graphicObjectCompatibilityFactory.GetConverter(propertyObject.Type, propertyObject.SubType)?.Initialize(propertyObject, propertyTypeDictionaries);
        }

        /// <summary>
        /// Only GraphicObject and Page types are sent to a subtype converter. Every other type
        /// returns Continue.
        /// </summary>
        protected override SetValueResult TrySetPropertyValueOverride(PropertyObject propertyObject, string fullName,
            IDictionary<string, object> originalValue)
        {
            if (propertyObject.Type == ObjectType.GraphicObject ||
                propertyObject.Type == ObjectType.Page)
            {
                var converterObj = _graphicObjectCompatibilityFactory.GetConverter(propertyObject.Type, propertyObject.SubType);
                if (converterObj != null)
                    return converterObj.TrySetPropertyValue(propertyObject, fullName, originalValue);
            }

            return SetValueResult.Continue;
        }

        /// <summary>
        /// Runs the same binding-then-resource pair as TrySetPropertyValue but skips the override
        /// step. UpdateValue uses it for nested struct fields.
        /// </summary>
        public virtual void CheckAndAddBindingAndResources(PropertyObject targetObj, string propertyFullName, IDictionary<string, object> bindableDictionary)
        {
            TryConvertToBinding(targetObj, propertyFullName, bindableDictionary);
            TryConvertToResource(targetObj, bindableDictionary);
        }

        /// <summary>
        /// When the panel data has an entry for the object's name, this method decides alone and
        /// never falls back to the base. The base is used only when there is no panel data or no
        /// entry for that name.
        /// </summary>
        protected override bool TryConvertToBinding(PropertyObject targetObj, string propertyFullName, IDictionary<string, object> bindableDictionary)
        {
            if(_panelBindingDictionary!=null && _panelBindingDictionary.TryGetValue(targetObj.Name, out var o))
            {
                if (!bindableDictionary.TryGetValue(Constants.Value, out var objval))
                    return false;

                if (objval is Dictionary<string, object> valueDic &&
                    valueDic.TryGetValue(Constants.Type, out var typeValue) && typeValue.ToString().Equals(Constants.Binding, StringComparison.Ordinal))
                {
                    var bindingProperty = o.OfType<IDictionary<string, object>>()
                        .FirstOrDefault(x => x.ContainsKey(Constants.Name) &&
                                             x[Constants.Name].ToString() == propertyFullName);

                    // The panel's binding fields are copied over the legacy ones, replacing keys
                    // with the same name. This happens only when the panel value is a dictionary
                    // whose BindingType is present and is not "GraphicObject".
                    if (bindingProperty != null && bindingProperty.ContainsKey(Constants.Value))
                    {
                        if (bindingProperty[Constants.Value] is IDictionary<string, object> bindingPropertyValue &&
                            bindingPropertyValue.ContainsKey("BindingType") && bindingPropertyValue["BindingType"].ToString() != "GraphicObject")
                        {
                            foreach (var item in bindingPropertyValue)
                            {
                                valueDic[item.Key] = item.Value;
                            }
                        }
                    }
                    // Runs after the merge, so a VariableString property always ends up with
                    // BindingType "Variable", even if the panel data set another type.
                    if (bindableDictionary.TryGetValue(Constants.Type, out var type) && type.ToString() == "VariableString")
                    {
                        valueDic["BindingType"] = "Variable";
                    }
                    LegacyBindingConversionResult.Bindings.Add(new LegacyBindingConversionData
                    {
                        TargetPropertyFullName = bindableDictionary.TryGetValue("FullName", out var fullname) ? fullname.ToString() : bindableDictionary["Name"]?.ToString(),
                        BindingData = valueDic,
                        TargetObject = targetObj,
                        TargetParentId = GetBindingTargetParentId(targetObj)
                    });
                    valueDic.TryGetValue("FallbackValue", out var fallbackValue);

                    bindableDictionary[Constants.Value] = fallbackValue;
                    return true;
                }

                return false;
            }
            return base.TryConvertToBinding(targetObj, propertyFullName, bindableDictionary);
        }

        /// <summary>
        /// Pairs the column values by position with columnsProperty and columnNames. Both must have
        /// at least as many entries as columnValues. The index advances for every item, including
        /// ones that are not dictionaries, so the columns stay aligned. Each dictionary item must
        /// contain a Value key.
        /// </summary>
        internal void UpdateStructProperty(PropertyObject propertyObject, List<object> columnValues,
            IListProperty columnsProperty, IList<string> columnNames)
        {
            var index = 0;

            foreach (var item in columnValues)
            {
                var structProperty = (IStructProperty)columnsProperty[index];
                ((IPropertyCollection)structProperty).SetValue("Name", columnNames[index]);
                if (item is Dictionary<string, object> ditionItem)
                {
                    if (ditionItem[Constants.Value] is List<object> fonmatSettingsList)
                    {
                        foreach (var colmnnSetting in fonmatSettingsList.OfType<Dictionary<string, object>>())
                        {
                            UpdateValue(propertyObject, colmnnSetting, structProperty);
                        }
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Needs a string Name and a Value key. If Type is present and is not "Struct", the entry
        /// is a leaf: binding and resource conversion run first, so the field receives the fallback
        /// value instead of the binding dictionary. If Type is missing or is "Struct", a list Value
        /// is applied recursively to the nested struct property named by Name.
        /// </summary>
        internal void UpdateValue(PropertyObject propertyObject, IDictionary<string, object> dictValue,
            IPropertyCollection structProperty)
        {
            if (dictValue.TryGetValue("Name", out string name) && dictValue.ContainsKey(Constants.Value))
            {
                if (dictValue.TryGetValue(Constants.Type, out string propertyType) && propertyType != "Struct")
                {
                    CheckAndAddBindingAndResources(propertyObject, name, dictValue);

                    structProperty.SetValue(name, dictValue[Constants.Value]);
                    return;
                }

                if (dictValue.TryGetValue(Constants.Value, out var value))
                {
                    if (value is List<object> innerObjects)
                    {
                        foreach (var innerObject in innerObjects.OfType<Dictionary<string, object>>())
                        {
                            UpdateValue(propertyObject, innerObject, (IStructProperty)structProperty.GetDirectProperty(name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The index counts only dictionaries that have a Value key, so the nth such dictionary
        /// maps to the nth column. For example, a nested entry named "Width" under column "ColA"
        /// gets FullName "ColA.Width". Entries without both FullName and Name are left unchanged.
        /// </summary>
        internal static void UpdateColumnFullNames(IListProperty columnsProperty, IEnumerable<object> columnValues)
        {
            var columnNames = columnsProperty.Select(c => c.FullName).ToList();
            var index = -1;

            columnValues.OfType<IDictionary<string, object>>().Where(x => x.ContainsKey(Constants.Value)).ForEach(x =>
            {
                index++;

                if (x.TryGetValue(Constants.Value, out var property))
                {
                    if (property is List<object> valueList)
                    {
                        valueList.OfType<IDictionary<string, object>>().ForEach(y =>
                        {
                            if (!y.ContainsKey(Constants.FullName) || !y.ContainsKey(Constants.Name))
                                return;

                            var name = y[Constants.Name].ToString();

                            y[Constants.FullName] = columnNames[index] + "." + name;
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Changes nothing unless the object is a GraphicObject and IsSystem, IsMovable and
        /// IsRemovable are all present as booleans. For example, "_MainScreen" with all three false
        /// becomes a system object, and system objects are also made non-resizable and
        /// non-rotatable.
        /// </summary>
        private static void SetOptionsForGraphicObject(PropertyObject propertyObject,
            IDictionary<string, object> objectInfo)
        {
            if (!(propertyObject is GraphicObject graphicObject) ||
                !objectInfo.TryGetValue("IsSystem", out bool isSystem) ||
                !objectInfo.TryGetValue("IsMovable", out bool isMovable) ||
                !objectInfo.TryGetValue("IsRemovable", out bool isRemovable))
                return;

            graphicObject.IsSystem = isSystem || (propertyObject.Name == "_MainScreen" && !isMovable && !isRemovable);
            graphicObject.IsMovable = isMovable;
            graphicObject.IsRemovable = isRemovable;
            if (graphicObject.IsSystem)
            {
                graphicObject.IsResizable = false;
                graphicObject.IsRotatable = false;
            }
        }
    }

    /// <summary>
    /// Chooses the per-subtype legacy converter. Every call creates a new instance; nothing is
    /// cached.
    /// </summary>
    internal class GraphicObjectCompatibilityFactory
    {
        private readonly MigrationContext _migrationContext;
        private readonly ScreenModelSchemaConverter _screenModelSchemaConverter;

        public GraphicObjectCompatibilityFactory(MigrationContext migrationContext,
            ScreenModelSchemaConverter screenModelSchemaConverter)
        {
            _migrationContext = migrationContext;
            _screenModelSchemaConverter = screenModelSchemaConverter;
        }

        /// <summary>
        /// Any Page gets a ScreenTypeConverter, whatever its subtype. TrendGraph shares
        /// BlockTrendConverter. An unknown or null subtype gets the base converter, so this method
        /// never returns null.
        /// </summary>
        public ObjectCompatibleBaseConverter GetConverter(ObjectType type, string subType)
        {
            if(type == ObjectType.Page)
                return  new ScreenTypeConverter(_migrationContext, _screenModelSchemaConverter);

            switch (subType)
            {
                case "DropdownList":
                    return new DropdownListConverter(_migrationContext, _screenModelSchemaConverter);
                case "SlideContentDisplay":
                    return new SlideContentDisplayConverter(_migrationContext, _screenModelSchemaConverter);
                case "AlarmSummary":
                    return new AlarmSummaryConverter(_migrationContext, _screenModelSchemaConverter);
                case "N-StateLamp":
                    return new NStateLampConverter(_migrationContext, _screenModelSchemaConverter);
                case "Pipe":
                    return new PipeConverter(_migrationContext, _screenModelSchemaConverter);
                case "PictureDisplay":
                    return new PictureDisplayConverter(_migrationContext, _screenModelSchemaConverter);
                case "FileManager":
                    return new FileManagerConverter(_migrationContext, _screenModelSchemaConverter);
                case "WebBrowser":
                    return new WebBrowserConverter(_migrationContext, _screenModelSchemaConverter);
                case "BlockTrend":
                    return new BlockTrendConverter(_migrationContext, _screenModelSchemaConverter);
                case "TrendGraph":
                    return new BlockTrendConverter(_migrationContext, _screenModelSchemaConverter);
                default:
                    return new ObjectCompatibleBaseConverter(_migrationContext, _screenModelSchemaConverter);
            }
        }
    }
}
