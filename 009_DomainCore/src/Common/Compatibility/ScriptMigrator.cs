/*
 * Converts a legacy screen's or global script's operation list, held as nested dictionaries and
 * lists, into a ScriptSectionCollection. Migrate walks each entry of ListOperations and hands
 * every ordinary child to SectionMigrator under a running section id. It turns the value of the
 * child holding Extras into a ScriptExtraInfo through ConvertToScriptExtraInfo, which rewrites the
 * JavaScript text and resolves binding names from the panel's legacy bindings. When a section has
 * extras but no migrated child, its bindings become binding blocks in a new section, each wired up
 * through SetObjectBinding. Rename and regeneration data gathered along the way go to the shared
 * MigrationContext at the end, keyed by the screen id or the global script id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Collections;
using System.Linq;
using System.Globalization;

using Domain.Core.Scripting;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// An instance carries the inputs for one screen, or for the global script when the screen is
    /// null. Migrate is the public entry point and the private members are its helpers.
    /// </summary>
    class ScriptMigrator
    {
        #region Constants
        /// <summary>
        /// Legacy alarm-name suffixes recognised by GetCurrentBindingValue for Alarm bindings. None
        /// is a suffix of another, so the order in which they are checked does not change the
        /// result.
        /// </summary>
        public const string Hi   = "_Hi";
        public const string HiHi = "_HiHi";
        public const string Lo   = "_Lo";
        public const string LoLo = "_LoLo";
        #endregion

        #region members
        /// <summary>
        /// Shared migration state: supplies the item cache for lookups by id and by name, and
        /// collects bindings, rename info and sections to regenerate.
        /// </summary>
        readonly MigrationContext _migrationContext;
        /// <summary>
        /// Legacy script bindings per panel, looked up with the text of an extras block's Id value
        /// in ConvertToScriptExtraInfo.
        /// </summary>
        readonly IDictionary<string, IList<object>> _panelBindingsByObjectName;
        /// <summary>
        /// Not null-checked; used to create fallback binding blocks and passed to every
        /// SectionMigrator.
        /// </summary>
        readonly IPropertyObjectFactory _propertyObjectFactory;
        /// <summary>
        /// May be null, which means the global script: bindings and context entries then use
        /// ScriptBlockHelper.GlobalScriptId and GlobalScriptName in place of the screen's id and
        /// name.
        /// </summary>
        readonly PropertyObject _screen;
        /// <summary>
        /// Source dictionary of the legacy screen; only its ListOperations entry is read.
        /// </summary>
        readonly IDictionary<string, object> _screenDictionary;
        #endregion

        /// <summary>
        /// The context and both dictionaries are required and throw ArgumentNullException when
        /// null; the factory and screen are stored as given.
        /// </summary>
        public ScriptMigrator(IPropertyObjectFactory propertyObjectFactory, MigrationContext migrationContext, PropertyObject screen,
                               IDictionary<string, object> screenDictionary, IDictionary<string, IList<object>> panelBindingsByObjectName)
        {
            _propertyObjectFactory     = propertyObjectFactory;
            _migrationContext          = migrationContext ?? throw new ArgumentNullException(nameof(migrationContext));
            _screen                    = screen;
            _screenDictionary          = screenDictionary ?? throw new ArgumentNullException(nameof(screenDictionary));
            _panelBindingsByObjectName = panelBindingsByObjectName ?? throw new ArgumentNullException(nameof(panelBindingsByObjectName));
        }

        /// <summary>
        /// Returns null, not an empty collection, when ListOperations is missing or is not an
        /// IList&lt;object&gt;, and throws InvalidOperationException when a section lacks a list
        /// under Children. Each collection.Add is paired with an increment of sectionId, so ids
        /// match positions in the returned collection.
        /// </summary>
        public ScriptSectionCollection Migrate()
        {
            object opsSectionObj;
            IList<object> scriptSections;

            if (!_screenDictionary.TryGetValue("ListOperations", out opsSectionObj))
                return null;

            scriptSections = opsSectionObj as IList<object>;

            if (scriptSections == null)
                return null;

            ScriptSectionCollection collection = new ScriptSectionCollection();

            int sectionId = 0;

            // Get from project settings
            ScriptMode scriptMode = (_migrationContext.Cache.GetItemById(
                ObjectType.Project, new LegacyId(1)) as ProjectSettingsMigratedItem)?.Settings.ScriptMode ?? ScriptMode.Standard;

            // Rename entries from every section accumulate here, keyed by section id, and are
            // published once after the loop.
            LegacyTextScriptRenameInfo legacyTextScriptRenameInfo = new LegacyTextScriptRenameInfo();
            HashSet<int> sectionIdsToRegenerateFromTextScript = new HashSet<int>();
            // Entries of ListOperations or Children that are not string-keyed dictionaries are
            // skipped silently.
            foreach (IDictionary<string, object> section in scriptSections.OfType<IDictionary<string, object>>())
            {
                object sectionsObj;

                if (!section.TryGetValue("Children", out sectionsObj))
                    throw new InvalidOperationException("Invalid block section format");

                IList<object> subSections = sectionsObj as IList<object>;

                if (subSections == null)
                    throw new InvalidOperationException("Invalid block section format");

                // core ends up as the last child migrated in this section, and
                // regenerateFromTextScript reflects only that child; if the section has only an
                // Extras child, core stays null and the fallback below builds one.
                ScriptSection core           = null;
                object        extrasInfoObj  = null;
                bool          regenerateFromTextScript = false;
                // currentSectionId is the id the first migrated child of this section receives,
                // and it keys this section's rename and regeneration entries. Example: if earlier
                // sections used ids 0 to 2, this section's children get 3, 4 and so on, and its
                // entries are filed under 3.
                int           currentSectionId = sectionId;
                foreach (IDictionary<string, object> subsection in subSections.OfType<IDictionary<string, object>>())
                {
                    object extraInfoObj;

                    // A child carrying Extras is not migrated as a section; when several children
                    // carry it, the last one wins.
                    if (subsection.TryGetValue("Extras", out extraInfoObj))
                    {
                        extrasInfoObj = extraInfoObj;
                        continue;
                    }

                    var sectionMigrator = new SectionMigrator(sectionId, subsection, _propertyObjectFactory, _screen, _panelBindingsByObjectName, _migrationContext);
                    core = sectionMigrator.Migrate();
                    regenerateFromTextScript = sectionMigrator.RegenerateFromTextScript;

                    // Added before extras are applied; ExtraInfo is set on this same object
                    // afterwards.
                    collection.Add(core);
                    ++sectionId;
                }

                if (extrasInfoObj != null)
                {
                    // Extras are converted after all children so that core is known; in Classic
                    // mode a null core makes the conversion fill ExtraInfo.Bindings for the
                    // fallback below.
                    var result = ConvertToScriptExtraInfo(extrasInfoObj, core, scriptMode);
                    ScriptExtraInfo extrasInfo          = result.scriptExtraInfo;
                    var             renameInfoPerSection = result.allTextScriptRenameInfoPerSection;

                    // When no child was migrated, currentSectionId equals the id the fallback
                    // section gets below, so rename entries still line up with a section.
                    if (renameInfoPerSection != null && renameInfoPerSection.Count > 0)
                        AddToLegacyTextScriptRenameInfo(legacyTextScriptRenameInfo, currentSectionId, renameInfoPerSection);

                    if (core != null)
                    {
                        core.ExtraInfo = extrasInfo;
                        // Regeneration from the text script is requested only in Classic mode,
                        // only when extras exist, and only if the last migrated child asked for
                        // it.
                        if (extrasInfo != null && scriptMode == ScriptMode.Classic && regenerateFromTextScript)
                            sectionIdsToRegenerateFromTextScript.Add(currentSectionId);
                    }
                    else if (extrasInfo != null)
                    {
                        // No child section was migrated, so the section is rebuilt from the
                        // extras' bindings alone and flagged with HasError.
                        extrasInfo.HasError = true;
                        core = new ScriptSection() { UniqueId = Guid.NewGuid(), ExtraInfo = extrasInfo };
                        int  ordinal = 0;
                        foreach (ScriptBindingInfo scriptBindingInfo in extrasInfo.Bindings)
                        {
                            // The indexer receives the raw type text from the legacy metadata;
                            // types whose mapping yields null get no block.
                            var type = ScriptBlockBindingHelper.ObjectTypeAndScriptBlockMapper[scriptBindingInfo.Type];
                            if (type != null)
                            {
                                // Each binding becomes a BindingBlock whose Value property is
                                // bound through SetObjectBinding to the named source object;
                                // ZIndex grows with each block created.
                                ScriptBlock scriptblock = _propertyObjectFactory.CreateScriptObject(ScriptBlockType.BindingBlock, type);
                                scriptblock.UniqueId    = Guid.NewGuid();
                                scriptblock.ZIndex      = ++ordinal;
                                SetObjectBinding(scriptblock, "Value", scriptBindingInfo);

                                core.Add(scriptblock);
                                ++ordinal;
                            }
                        }

                        // The bindings now exist as blocks and context bindings, so they are
                        // removed from ExtraInfo, which then does not list them a second time.
                        extrasInfo.Bindings.Clear();

                        collection.Add(core);
                        ++sectionId;

                    }
                }
            }

            // Context entries are keyed by the screen's UniqueId, or by GlobalScriptId when there
            // is no screen; nothing is added when no section produced entries.
            if (legacyTextScriptRenameInfo.Any())
                _migrationContext.AddTextScriptRenameInfo(_screen?.UniqueId ?? ScriptBlockHelper.GlobalScriptId, legacyTextScriptRenameInfo);

            if (sectionIdsToRegenerateFromTextScript.Any())
                _migrationContext.AddSectionsToRegenerateFromTextScript(_screen?.UniqueId ?? ScriptBlockHelper.GlobalScriptId, sectionIdsToRegenerateFromTextScript);

            return collection;
        }

        /// <summary>
        /// Creates a one-time binding from the legacy source object named in bindingInfo to the
        /// block's targetPropertyName. It is registered with the context only if
        /// SectionMigrator.IsValidBinding accepts it; otherwise it is dropped without error.
        /// </summary>
        void SetObjectBinding(ScriptBlock              block,
                              string                   targetPropertyName,
                              ScriptBindingInfo        bindingInfo)
        {
            var binding = new BindingEntity { Id = Guid.NewGuid() };

            // Parent, screen and full name all fall back to the global script identity when
            // _screen is null; for example, ObjectFullName becomes GlobalScriptName, a dot and the
            // block's SubType.
            binding.ParentIds  = _screen?.UniqueId.ToString() ?? ScriptBlockHelper.GlobalScriptId.ToString();
            binding.ScreenId   = _screen?.UniqueId ?? ScriptBlockHelper.GlobalScriptId;
            binding.ObjectType = ObjectType.Block;
            binding.BindingMode = BindingMode.OneTime;
            binding.BindingType = ScriptBlockBindingHelper.ObjectTypeAndBindingTypeMapper[bindingInfo.Type];
            binding.SubType = block.SubType;
            binding.ObjectFullName = _screen != null
                ? _screen.Name + "." + block.SubType
                : ScriptBlockHelper.GlobalScriptName + "." + block.SubType;
            binding.ObjectId = block.UniqueId;
            binding.PropertyFullName = targetPropertyName;
            binding.BindingSources = new List<BindingSourceEntity>();

            var source = binding;
            // bindingInfo.Type must be the exact name of an ObjectType member, or Enum.Parse
            // throws ArgumentException.
            var type   = (ObjectType)Enum.Parse(typeof (ObjectType), bindingInfo.Type);
            var bindingSourceEntity = LegacyBindingParser.CreateNewSource(source, type);
            bindingSourceEntity.ObjectFullName = bindingInfo.Name;
            // The source's ObjectId stays null when the cache has no item of that type with that
            // full name.
            bindingSourceEntity.ObjectId = _migrationContext.Cache.GetItemIdByName(type, bindingSourceEntity.ObjectFullName)?.UniqueId;

            binding.BindingText = ScriptBlockBindingHelper.GetBindingTextByObjectTypeAndText(bindingInfo.Type, bindingInfo.Name);
            binding.BindingSources.Add(bindingSourceEntity);

            if (SectionMigrator.IsValidBinding(binding))
                _migrationContext.AddBinding(binding);
        }

        /// <summary>
        /// Converts old JS code into a ScriptExtraInfo structure. 
        /// Returns null when there is no valid javascript code in the old definition.
        /// </summary>
        /// <param name="oldValue">An IDictionary&lt;string, object&gt; with the old JS code</param>
        /// <param name="section"></param>
        private (ScriptExtraInfo scriptExtraInfo , ICollection<TextScriptRenameInfo> allTextScriptRenameInfoPerSection) ConvertToScriptExtraInfo(
            object oldValue, ScriptSection section, ScriptMode scriptMode)
        {
            // A value that is not a dictionary yields (null, null), so the caller gets no
            // ExtraInfo and builds no fallback section.
            IDictionary<string, object> dict = oldValue as IDictionary<string, object>;

            if (dict == null)
                return (null, null);

            ScriptExtraInfo extraInfo = new ScriptExtraInfo();

            object textScriptObj;
            if (dict.TryGetValue("JSCode", out textScriptObj))
                extraInfo.TextScript = textScriptObj?.ToString();

            // A missing or empty JSCode returns the info with a null or empty TextScript and no
            // rename list, and no binding work is done.
            if (string.IsNullOrEmpty(extraInfo.TextScript))
                return (extraInfo, null);

            // Plain case-sensitive substring replacement rewrites every occurrence of these two
            // spellings, including those inside string literals or comments.
            extraInfo.TextScript = extraInfo.TextScript.Replace("$Math.Random()", "$Math.random()");
            extraInfo.TextScript = extraInfo.TextScript.Replace("shutDown()", "shutdown()");

            // Fix bindings text.
            object targetObjId;

            // Each early return below keeps the rewritten text but yields no rename info and no
            // ScriptBindingInfo entries.
            if (!dict.TryGetValue(Constants.Id, out targetObjId))
                return (extraInfo, null);

            IList<object> textScriptBindings;

            if (!_panelBindingsByObjectName.TryGetValue(targetObjId.ToString(), out textScriptBindings))
                return (extraInfo, null);


            // Maps legacy binding Guids to their resolved texts; each is matched below against the
            // Id of an entry in Metadata.Bindings.
            IDictionary<Guid, string> bindingTextInfo = GetBindingTextsFromLegacyBindings(textScriptBindings);

            IDictionary<string, object> metadata;
            List<object>                bindings;

            // Both Metadata and its Bindings list are required; without either, no rename info is
            // produced.
            if (!dict.TryGetValue<IDictionary<string, object>>("Metadata", out metadata) ||
                !metadata.TryGetValue<List<object>>("Bindings", out bindings))
            {
                return (extraInfo, null);
            }

            // ScriptBindingInfo entries are needed only when Classic mode has no migrated section,
            // because Migrate then builds binding blocks from them.
            bool isScriptBindingInfoRequired = scriptMode == ScriptMode.Classic && section == null;

            var allTextScriptRenameInfoPerSection = FillScriptBindingInfoAndGetAllTextScriptRenameInfo(
                bindings, bindingTextInfo, isScriptBindingInfoRequired, extraInfo);

            return (extraInfo , allTextScriptRenameInfoPerSection);
        }

        /// <summary>
        /// Returns Id and corresponding binding text dictionary from legacy screen-layout script bindings.
        /// </summary>
        /// <returns>id and corresponding binding text dictionary from legacy screen-layout script bindings.</returns>
        IDictionary<Guid, string> GetBindingTextsFromLegacyBindings(IList<object> textScriptBindings)
        {
            var IdAndBindingTexts = new Dictionary<Guid, string>();

            // Only concrete Dictionary<string, object> entries are read. An entry is skipped when
            // its Name does not convert to a Guid, when Value, BindingType or Source is missing,
            // or when Value or Source is not such a dictionary.
            foreach (var binding in textScriptBindings.OfType<Dictionary<string, object>>())
            {
                object nameObj;
                Guid name;
                object obj;

                if (!binding.TryGetValue(Constants.Name, out nameObj) 
                    || !PrimitiveValueConverter.TryConvert(nameObj , out name) 
                    || !binding.TryGetValue(Constants.Value, out obj))
                    continue;

                var value = obj as Dictionary<string, object>;

                object bindingTypeObj;
                object sourceObj;

                if ( value == null
                    || !value.TryGetValue("BindingType", out bindingTypeObj)
                    || !value.TryGetValue(Constants.Source, out sourceObj))
                    continue;

                var source = sourceObj as Dictionary<string, object>;

                if (source == null)
                    continue;
                 
                // Unknown binding types and empty texts leave the Guid out, so the caller treats
                // that binding as not found and keeps its current name.
                string bindingText = GetBindTextByBindingType(bindingTypeObj.ToString(), source);
             
                // Dictionary.Add throws ArgumentException if two legacy bindings share a Guid.
                if(!string.IsNullOrEmpty(bindingText))
                    IdAndBindingTexts.Add(name, bindingText);
            }
            return IdAndBindingTexts;
        }

        string GetBindTextByBindingType(string bindingType, IDictionary<string, object> sourceDictionary)
        {
            // Target and DataLogging both read the Name property; every type not listed here gives
            // null.
            return bindingType switch
            {
                "Variable"      => GetBindingTextByPropertyName(sourceDictionary, nameof(VariableSource.VariableName)),
                "Target"        => GetBindingTextByPropertyName(sourceDictionary, nameof(TargetSource.Name)),
                "DataLogging"   => GetBindingTextByPropertyName(sourceDictionary, nameof(TargetSource.Name)),
                "GraphicObject" => GetBindingTextByPropertyName(sourceDictionary, nameof(GraphicSource.Name)),
                "Recipe"        => GetRecipeBindingText(sourceDictionary),
                "Alarm"         => GetAlarmBindingText(sourceDictionary),
                "Equipment"     => GetDriverBindingText(sourceDictionary),
                _               => (string)null,
            };
        }

        static string GetBindingTextByPropertyName(IDictionary<string, object> sourceDictionary, string propertyName)
        {
            return sourceDictionary.GetStringValueOrEmpty(propertyName);
        }

        /// <summary>
        /// Prefers the migrated driver's FullName over the legacy DriverName when the cache knows
        /// the driver's legacy id. DriverId must be integer text in the invariant format;
        /// non-numeric text makes Convert.ToInt64 throw FormatException.
        /// </summary>
        string GetDriverBindingText(IDictionary<string, object> sourceDictionary)
        {
            var driverName = sourceDictionary.GetStringValueOrEmpty(nameof(DriverSource.DriverName));
            var driverPropertyName = sourceDictionary.GetStringValueOrEmpty(nameof(DriverSource.Name));
            var id = Convert.ToInt64(sourceDictionary.GetStringValueOrEmpty(nameof(DriverSource.DriverId)),
                                    CultureInfo.InvariantCulture);

            var migratedItem = _migrationContext.Cache.GetItemById(ObjectType.Driver, new LegacyId(id));

            if (migratedItem != null)
                driverName = migratedItem.FullName;

            // Trim drops dots left by empty outer parts: an empty driver name with property Speed
            // gives Speed, not .Speed.
            return (driverName + "." + driverPropertyName).Trim('.');
        }

        /// <summary>
        /// Maps the legacy alarm source first to an ObjectType and then to text. Alarm, TargetAlarm
        /// and SystemErrorGroup return their type name, ErrorLog returns the source Name, and
        /// InformationLog joins group, variable and level. Returns null when AlarmBindObjectType
        /// cannot be converted.
        /// </summary>
        static string GetAlarmBindingText(IDictionary<string, object> sourceDictionary)
        {
            var alarmBindingType = sourceDictionary.GetStringValueOrEmpty(nameof(AlarmSource.AlarmBindObjectType));
            var alarmName = sourceDictionary.GetStringValueOrEmpty(nameof(AlarmSource.Name));

            AlarmBindObjectType bindAlarmObjectType;

            if(!PrimitiveValueConverter.TryConvert(alarmBindingType,out bindAlarmObjectType))
                return null;

            ObjectType objectType;
            switch (bindAlarmObjectType)
            {
                case AlarmBindObjectType.SystemError:
                    objectType = ObjectType.Alarm;
                    break;
                case AlarmBindObjectType.TargetAlarm:
                    objectType = ObjectType.TargetAlarm;
                    break;
                case AlarmBindObjectType.EventError:
                    // EventError targets the system error group only when the name is
                    // SystemErrorGroup, in any letter case; other EventError names, and DataAlarm,
                    // map to ErrorLog.
                    objectType = alarmName.Equals("SystemErrorGroup", StringComparison.OrdinalIgnoreCase) ? ObjectType.SystemErrorGroup : ObjectType.ErrorLog;
                    break;
                case AlarmBindObjectType.EventLog:
                    objectType = ObjectType.InformationLog;
                    break;
                case AlarmBindObjectType.DataAlarm:
                    objectType = ObjectType.ErrorLog;
                    break;
                // A value that converts but is not listed throws NotSupportedException instead of
                // returning null.
                default: throw new NotSupportedException(@"Invalid alarm binding type " + alarmBindingType);
            }

            switch (objectType)
            {
                case ObjectType.Alarm: return ObjectType.Alarm.ToString();
                case ObjectType.TargetAlarm: return ObjectType.TargetAlarm.ToString();
                case ObjectType.SystemErrorGroup: return ObjectType.SystemErrorGroup.ToString();
                case ObjectType.ErrorLog: return GetBindingTextByPropertyName(sourceDictionary, nameof(AlarmSource.Name));
                case ObjectType.InformationLog:
                    var alarmLevelText = sourceDictionary.GetStringValueOrEmpty(nameof(AlarmSource.VariableName))
                        + "." +
                        sourceDictionary.GetStringValueOrEmpty(nameof(AlarmSource.Level));

                    // Example: group G, variable V and level 2 give G.V.2; with an empty group,
                    // .V.2 is trimmed to V.2. Empty inner parts keep their dots.
                    return (sourceDictionary.GetStringValueOrEmpty(nameof(AlarmSource.AlarmGroupName)) + "." + alarmLevelText).Trim('.');

                default: return (string)null;
            }
        }

        /// <summary>
        /// Anything but an Ingredient binding, including an identifier that does not parse, yields
        /// the recipe Name, or RecipeControl1 when that name is empty.
        /// </summary>
        static string GetRecipeBindingText(IDictionary<string, object> sourceDictionary)
        {
            bool isIngredientType = false;

            if (Enum.TryParse(sourceDictionary.GetStringValueOrEmpty(nameof(RecipeValueSource.RecipeBindingIdentifier)),
                              out RecipeBindingType bindingType))
            {
                isIngredientType = bindingType == RecipeBindingType.Ingredient;
            }

            if (!isIngredientType)
            {
                var recipeName = GetBindingTextByPropertyName(sourceDictionary, nameof(RecipeValueSource.Name));

                if (string.IsNullOrEmpty(recipeName))
                    recipeName = "RecipeControl1";

                return recipeName;
            }

            var familyName = sourceDictionary.GetStringValueOrEmpty(nameof(IngredientSource.FamilyName));
            var groupName = sourceDictionary.GetStringValueOrEmpty(nameof(IngredientSource.GroupName));
            var ingredientName = sourceDictionary.GetStringValueOrEmpty(nameof(IngredientSource.IngredientName));

            return (familyName + "." + groupName + "." + ingredientName).Trim('.');
        }

        /// <summary>
        /// For each well-formed legacy binding, records a rename when the resolved text differs
        /// from the stored name. When required, it also adds a ScriptBindingInfo, preferring the
        /// resolved text over the stored name. Entries without a Type, or whose Id does not convert
        /// to a Guid, are skipped.
        /// </summary>
        static ICollection<TextScriptRenameInfo> FillScriptBindingInfoAndGetAllTextScriptRenameInfo(
            IEnumerable<object> bindings, IDictionary<Guid, string> bindingTextInfo,
            bool isScriptBindingInfoRequired, ScriptExtraInfo scriptExtraInfo)
        {
            var allTextScriptRenameInfoPerSection = new List<TextScriptRenameInfo>();
            foreach (var binding in bindings.OfType<Dictionary<string, object>>())
            {
                string type;
                object idObj;
                Guid id;

                if (!binding.TryGetValue(Constants.Type, out type) ||
                    string.IsNullOrEmpty(type) || // can't create bindings without type
                    !binding.TryGetValue(Constants.Id, out idObj) ||
                    !PrimitiveValueConverter.TryConvert(idObj, out id))
                {
                    continue;
                }

                var isBindingTextFound = bindingTextInfo.TryGetValue(id, out var updatedName);
                // The stored name is normalised by GetCurrentBindingValue first, so the rename
                // check compares the rewritten alarm name, not the raw one.
                var currentName = GetCurrentBindingValue(binding.GetStringValueOrEmpty(Constants.Name), type);

                // Renames are collected in every script mode, whether or not ScriptBindingInfo
                // entries are needed.
                if (!string.IsNullOrEmpty(currentName) && IsTextScriptBindingRenamed(currentName, isBindingTextFound, updatedName))
                    GetAndAddTextScriptRenameInfo(type, currentName, updatedName, allTextScriptRenameInfoPerSection);

                if (!isScriptBindingInfoRequired)
                    continue;

                // A resolved text is used whenever one was found, even if it equals the current
                // name; otherwise the current name is used, and a binding with neither is dropped.
                if (isBindingTextFound)
                {
                    scriptExtraInfo.Bindings.Add(new ScriptBindingInfo
                    {
                        Type = type,
                        Name = updatedName
                    });
                    continue;
                }

                if (!string.IsNullOrEmpty(currentName))
                {
                    scriptExtraInfo.Bindings.Add(new ScriptBindingInfo
                    {
                        Type = type,
                        Name = currentName
                    });
                }
            }

            return allTextScriptRenameInfoPerSection;
        }

        /// <summary>
        /// Only for the Alarm type, and ignoring case, a trailing _Hi, _HiHi, _Lo or _LoLo is cut
        /// off and the level is passed to AppendObjectName; for example, Tank1_HiHi calls
        /// AppendObjectName on Tank1 with HiHi. Other types and empty values pass through
        /// unchanged.
        /// </summary>
        static string GetCurrentBindingValue(string currentValue, string objectType)
        {
            if (string.IsNullOrEmpty(currentValue))
                return currentValue;

            if (string.IsNullOrEmpty(objectType))
                return currentValue;

            if (!string.Equals(objectType, "Alarm", StringComparison.OrdinalIgnoreCase))
                return currentValue;

            if (currentValue.EndsWith(Hi, StringComparison.OrdinalIgnoreCase))
                return currentValue.Substring(0, currentValue.Length - Hi.Length).AppendObjectName("Hi");

            if (currentValue.EndsWith(HiHi, StringComparison.OrdinalIgnoreCase))
                return currentValue.Substring(0, currentValue.Length - HiHi.Length).AppendObjectName("HiHi");

            if (currentValue.EndsWith(Lo, StringComparison.OrdinalIgnoreCase))
                return currentValue.Substring(0, currentValue.Length - Lo.Length).AppendObjectName("Lo");

            if (currentValue.EndsWith(LoLo, StringComparison.OrdinalIgnoreCase))
                return currentValue.Substring(0, currentValue.Length - LoLo.Length).AppendObjectName("LoLo");

            return currentValue;
        }

        /// <summary>
        /// Both names go through GetBindingTextByObjectTypeAndText so that old and new names share
        /// the same text form; the type name must parse as ObjectType, or Enum.Parse throws.
        /// </summary>
        static void GetAndAddTextScriptRenameInfo(string bindingObjectType, string currentName, string updatedName, IList<TextScriptRenameInfo> allTextScriptRenameInfoPerSection)
        {
            var objectType = (ObjectType)Enum.Parse(typeof(ObjectType), bindingObjectType);
            var beforeName = ScriptBlockBindingHelper.GetBindingTextByObjectTypeAndText(bindingObjectType, currentName);
            var afterName = ScriptBlockBindingHelper.GetBindingTextByObjectTypeAndText(bindingObjectType, updatedName);

            allTextScriptRenameInfoPerSection.Add(new TextScriptRenameInfo(objectType, beforeName, afterName));
        }

        /// <summary>
        /// Keeps only the first entry per OldName within one section: for old A to B and then A to
        /// C, only A to B is added. The set is local, so the same OldName in different sections is
        /// kept once for each section.
        /// </summary>
        static void AddToLegacyTextScriptRenameInfo(LegacyTextScriptRenameInfo legacyTextScriptRenameInfo,
            int sectionId, IEnumerable<TextScriptRenameInfo> renameInfoPerSection)
        {
            var oldNames = new HashSet<string>();
            legacyTextScriptRenameInfo.AddRange(
                            sectionId, 
                            renameInfoPerSection.Where(info => oldNames.Add(info.OldName)));
        }

        /// <summary>
        /// The comparison is ordinal, so a change only in letter case still counts as a rename; the
        /// resolved text must have been found.
        /// </summary>
        static bool IsTextScriptBindingRenamed(string currentName, bool isBindingTextFound, string updatedName)
        {
            return !string.IsNullOrEmpty(currentName) && isBindingTextFound && !updatedName.Equals(currentName, StringComparison.Ordinal);
        }
    }
}
