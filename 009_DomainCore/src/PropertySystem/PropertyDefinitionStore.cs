using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem.Serialization;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;

namespace Domain.Core.PropertySystem
{
	internal sealed class PropertyDefinitionStore : IPropertyDefinitionStore
	{
		private readonly object _lockObject = new();
		private readonly ITypeDefinitionStore _typeDefinitionStore;
		private readonly IAppEnvService _service;
		/// <summary>
		/// Published once after a full load and never replaced; volatile so the unlocked read in
		/// LoadProperties sees a fully built dictionary.
		/// </summary>
		private volatile Dictionary<TypeKey, PropertyDefinitionCollection>? _propertyDefinitions;
		private readonly IDefaultValueProviderFactory _defaultValueProviderFactory;
		/// <summary>
		/// Guarded by _defaultValueLock, like _globalDefaultValues; only
		/// _defaultValuesFromDefinition may be touched without it.
		/// </summary>
		private readonly Dictionary<TypeKey, PropertyInfoCollection> _defaultValues = new();
		private readonly ConcurrentDictionary<TypeKey, PropertyInfoCollection> _defaultValuesFromDefinition = new();
		private readonly Dictionary<TypeKey, PropertyInfoCollection> _globalDefaultValues = new();
		private readonly ReaderWriterLockSlim _defaultValueLock = new();
		private readonly IDomainServiceProvider _domainServiceProvider;

		public PropertyDefinitionStore(IAppEnvService appEnvService, ITypeDefinitionStore typeDefinitionStore, IDefaultValueProviderFactory valueProviderFactory, IDomainServiceProvider domainServiceProvider)
		{
			_service = appEnvService ?? throw Exceptions.ArgumentNull(nameof(appEnvService));
			_typeDefinitionStore = typeDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(typeDefinitionStore));
			_defaultValueProviderFactory = valueProviderFactory ?? throw Exceptions.ArgumentNull(nameof(valueProviderFactory));
			_domainServiceProvider = domainServiceProvider;
		}

		/// <summary>
		/// A Store type needs storeInfo but yields null. Provider defaults win over definition
		/// defaults, and a miss on the full name retries with the zeroth property name.
		/// </summary>
		public object? GetDefaultValue(ObjectType objectType, string? subTypeName, string propertyFullName, StoreInfo? storeInfo = null)
		{
			if (objectType == ObjectType.Store)
			{
				if (storeInfo is null)
					throw new ArgumentNullException(nameof(storeInfo));
				return null;
			}

			if (string.IsNullOrEmpty(propertyFullName))
				throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyFullName));

			var typeKey = TypeKey.Create(objectType, subTypeName);

			var hasExternalSource = HasExternalSource(objectType);

			var (value, _) = GetDefaultValueCore(typeKey, propertyFullName, hasExternalSource);
			if (value != null)
				return value;

			// Only retried when the zeroth name differs, so a name that is already zeroth is
			// looked up once.
			var zerothProperty = PropertyEvaluationScope.GetZerothProperty(propertyFullName);
			if (!propertyFullName.Equals(zerothProperty, StringComparison.Ordinal))
				return GetDefaultValueCore(typeKey, zerothProperty, hasExternalSource).Value;

			return null;
		}

		/// <summary>
		/// A null from the external source falls through to the definition default, so a provider
		/// cannot force null over a definition value.
		/// </summary>
		private (object? Value, bool FromExternalSource) GetDefaultValueCore(in TypeKey typeKey, string propertyFullName, bool hasExternalSource)
		{
			if (hasExternalSource)
			{
				var value = GetDefaultValueFromExternalSource(typeKey, propertyFullName);
				if (value != null)
				{
					return (value, true);
				}
			}

			return (GetDefaultValueFromDefinition(typeKey, propertyFullName), false);

		}

		private static bool HasExternalSource(ObjectType objectType)
		{
			return objectType is ObjectType.Target or ObjectType.GraphicObject or ObjectType.Screen or ObjectType.Content or ObjectType.MasterScreen;
		}

		private object? GetDefaultValueFromExternalSource(in TypeKey typeKey, string propertyFullName)
		{
			if (!TryGetDefaultValue(typeKey, propertyFullName, out var value))
				return ReadDefaultValue(typeKey, propertyFullName);
			return value;
		}

		/// <summary>
		/// True means the cache answered, even with a null value; false means the provider has not
		/// been asked yet for this key.
		/// </summary>
		private bool TryGetDefaultValue(in TypeKey typeKey, string propertyFullName, out object? value)
		{
			try
			{
				_defaultValueLock.EnterReadLock();
				return TryGetDefaultValueNoLock(typeKey, propertyFullName, out value);
			}
			finally
			{
				_defaultValueLock.ExitReadLock();
			}
		}

		private bool TryGetDefaultValueNoLock(in TypeKey typeKey, string propertyFullName, out object? value)
		{
			if (_defaultValues.TryGetValue(typeKey, out var propertyInfoCollection))
			{
				if (propertyInfoCollection.TryGetPropertyValue(propertyFullName, out value))
					return true;

				// Target providers have no global layer, so once their collection is cached a
				// missing property is a final answer of null.
				if (typeKey.ObjectType == ObjectType.Target)
					return true;
			}

			// For non-Target types a cached global collection also ends the search, so a provider
			// is queried at most once per key.
			if (typeKey.ObjectType != ObjectType.Target && _globalDefaultValues.TryGetValue(typeKey, out propertyInfoCollection))
			{
				propertyInfoCollection.TryGetPropertyValue(propertyFullName, out value);
				return true;
			}

			value = null;
			return false;
		}

		/// <summary>
		/// Re-checks under the write lock because another thread may have loaded this key between
		/// the read and write locks.
		/// </summary>
		private object? ReadDefaultValue(in TypeKey typeKey, string propertyFullName)
		{
			try
			{
				_defaultValueLock.EnterWriteLock();
				if (TryGetDefaultValueNoLock(typeKey, propertyFullName, out var value))
					return value;

				// Without a subtype the enum name is passed to the provider, e.g.
				// ObjectType.Screen becomes "Screen".
				var subType = string.IsNullOrEmpty(typeKey.SubTypeName) ? typeKey.ObjectType.ToString() : typeKey.SubTypeName;
				var provider = _defaultValueProviderFactory.GetDefaultValueProvider(typeKey.ObjectType);
				var propertyInfoCollection = provider.GetDefaultValues(subType) ?? PropertyInfoCollection.Empty;
				// Cached even when empty so later lookups stop at the cache instead of asking the
				// provider again.
				_defaultValues[typeKey] = propertyInfoCollection;
				PropertyInfoCollection? globalCollection = null;
				// Only screen-style providers supply a global layer; it is checked after the
				// type-specific collection.
				if (provider is IScreenDefaultValueProvider globalValueProvider)
				{
					globalCollection = globalValueProvider.GetGlobalDefaults(subType) ?? PropertyInfoCollection.Empty;
					_globalDefaultValues[typeKey] = globalCollection;
				}

				if (propertyInfoCollection.TryGetPropertyValue(propertyFullName, out value))
					return value;

				if (globalCollection == null)
					return null;
				return globalCollection.TryGetPropertyValue(propertyFullName, out value)
					? value
					: null;
			}
			finally
			{
				_defaultValueLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// GetOrAdd may run CreateDefaultValueCache more than once under contention; only one
		/// result is kept, so it must stay side-effect free.
		/// </summary>
		private object? GetDefaultValueFromDefinition(TypeKey typeKey, string propertyFullName)
		{
			var collection = _defaultValuesFromDefinition.GetOrAdd(typeKey, CreateDefaultValueCache);
			return collection.TryGetPropertyValue(propertyFullName, out var value) ? value : null;
		}

		private PropertyInfoCollection CreateDefaultValueCache(TypeKey typeKey)
		{
			// Only leaf, non-list definitions carry a usable default; parents and lists are
			// skipped.
			var definitions = GetPropertyDefinitions(typeKey.ObjectType, typeKey.SubTypeName)
				.EnumerateHierarchy(d => d.Children)
				.Where(d => !d.IsList && d.Children.Count == 0);
			return new PropertyInfoCollection(definitions
				.Select(d => new Common.PropertyInfo(d.PropertyFullName, d.DefaultValue, d.PropertyType)));
		}

		[ExcludeFromCodeCoverage]
		void IPropertyDefinitionStore.RefreshDefaults()
		{
			try
			{
				_defaultValueLock.EnterWriteLock();

				var storeTypeKeys = new List<TypeKey>(_defaultValues.Count);
				storeTypeKeys.AddRange(_defaultValues.Keys.Where(k => k.ObjectType != ObjectType.Target));
				storeTypeKeys.ForEach(k => _defaultValues.Remove(k));
				_globalDefaultValues.Clear();
			}
			finally
			{
				_defaultValueLock.ExitWriteLock();
			}
		}

		public PropertyDefinition? GetPropertyDefinition(ObjectType objectType, string? subTypeName, string propertyFullName, StoreInfo? storeInfo = null)
		{
			if(propertyFullName is null)
				throw new ArgumentNullException(nameof(propertyFullName));
			return GetPropertyDefinitionsImpl(objectType, subTypeName, storeInfo)?[propertyFullName];
		}

		public PropertyDefinitionCollection GetPropertyDefinitions(ObjectType objectType, string? subTypeName = null, StoreInfo? storeInfo = null)
		{
			var collection = GetPropertyDefinitionsImpl(objectType, subTypeName, storeInfo);
			if (collection is null)
				throw new PropertyDefinitionNotFoundException(objectType, subTypeName, string.Empty);
			return collection;
		}
		/// <summary>
		/// Returns null for an unknown type key so GetPropertyDefinition can return null while
		/// GetPropertyDefinitions throws.
		/// </summary>
		private PropertyDefinitionCollection? GetPropertyDefinitionsImpl(ObjectType objectType, string? subTypeName, StoreInfo? storeInfo = null)
		{
			if (objectType == ObjectType.Store)
			{
				if (storeInfo is null)
					throw new ArgumentNullException(nameof(storeInfo));
				return null;
			}

			subTypeName = ValidateSubType(objectType, subTypeName);

			var propDefColl = LoadProperties();

			var key = TypeKey.Create(objectType, subTypeName);
			if (!propDefColl.TryGetValue(key, out var operationCollection))
				return null;


			return operationCollection;
		}

		/// <summary>
		/// Target and Attribute always ignore the subtype so they map to one key; the listed types
		/// cannot resolve without one.
		/// </summary>
		private static string? ValidateSubType(ObjectType objectType, string? subTypeName)
		{
			if (objectType == ObjectType.Target || objectType == ObjectType.Attribute)
				return null;

			if (!string.IsNullOrEmpty(subTypeName))
				return subTypeName;

			switch (objectType)
			{
				case ObjectType.Driver:
				case ObjectType.Equipment:
				case ObjectType.GraphicObject:
				case ObjectType.Converter:
				case ObjectType.Block:
					throw Exceptions.ArgumentCannotBeEmpty(nameof(subTypeName));
				default:
					return null;
			}
		}

		/// <summary>
		/// Double-checked load: the lock is only taken until the first successful load, and a
		/// failed load leaves the field null so the next call retries.
		/// </summary>
		private Dictionary<TypeKey, PropertyDefinitionCollection> LoadProperties()
		{
			var propertyDefinitions = _propertyDefinitions;
			if (propertyDefinitions is not null)
				return propertyDefinitions;

			lock (_lockObject)
			{
				propertyDefinitions = _propertyDefinitions;
				if (propertyDefinitions is not null)
					return propertyDefinitions;

				var dir = _service.PropertyDefinitionPath;
				if (!Directory.Exists(dir))
					throw new DirectoryNotFoundException("Folder '" + dir + "' does not exists.");

				var globalPropertyCache = new MultiValueDictionary<string, PropertyDefinition>(StringComparer.OrdinalIgnoreCase);
				// Two files resolving to the same TypeKey make ToDictionary throw, as does a
				// driver key that repeats a file key in Add below.
				var defaultValues = Directory.EnumerateFiles(dir, "*.propDef", SearchOption.AllDirectories)
											 .ToDictionary(e => GetTypeKeyFromFile(e, dir),
														   f => ReadFromFile(f, globalPropertyCache, dir));
				// Driver definitions come from the driver store rather than files and join the
				// same dictionary.
				var driverDefinitionStore = _domainServiceProvider.GetService<IDriverDefinitionStore>();
				var drivers = driverDefinitionStore.GetDrivers();
				foreach (var driver in drivers.PropertyDefinitions)
				{
					defaultValues.Add(driver.Key, driver.Value);
					_typeDefinitionStore.UpdateTypeDefinitionForProperties(driver.Value);
				}

				_propertyDefinitions = defaultValues;
				return defaultValues;
			}
		}

		private PropertyDefinitionCollection ReadFromFile(string file, MultiValueDictionary<string, PropertyDefinition> globalPropertyCache, string propertyDefinitionPath)
		{
			var collection = PropertyDefinitionSerializer.DeserializeFromFile<PropertyDefinitionCollection>(file);
			string? scriptParentDirectoryName = null;
			// Only graphic-object and script definitions inherit properties from Global.globaldef
			// files in their folders.
			if (PathHelper.IsUnder(file, propertyDefinitionPath, "ScreenDesign", "GraphicObjects"))
				scriptParentDirectoryName = "GraphicObjects";
			else if (PathHelper.IsUnder(file, propertyDefinitionPath, "ScriptDefinitions"))
				scriptParentDirectoryName = "ScriptDefinitions";
			if (scriptParentDirectoryName != null)
			{
				var properties = GetGlobalProperties(file, scriptParentDirectoryName, globalPropertyCache);
				HashSet<string>? existingProperties = null;
				foreach (var property in properties)
				{
					// Built lazily so files without any global properties skip the set;
					// case-insensitive, so a file's own property wins over a global one of the
					// same name in any casing.
					existingProperties ??= collection.Select(p=>p.PropertyName).ToHashedSet(StringComparer.OrdinalIgnoreCase);
					if (existingProperties.Add(property.PropertyName)) //check it for case-insensitivity
						collection.Add(property.CreateCopy());
				}
			}
			_typeDefinitionStore.UpdateTypeDefinitionForProperties(collection);
			// Frozen after type updates, since the collection is then shared by all readers.
			collection.Freeze();
			return collection;
		}

		/// <summary>
		/// Walks from the file's folder upward, yielding the nearest Global.globaldef first; each
		/// file is parsed once per load via globalPropertyCache.
		/// </summary>
		private IEnumerable<PropertyDefinition> GetGlobalProperties(string file, string expectedDir, MultiValueDictionary<string, PropertyDefinition> globalPropertyCache)
		{
			var propertyDefinitionDirectory = _service.PropertyDefinitionPath;
			var dir = Path.GetDirectoryName(file);
			var normalizedPath = PathHelper.RemoveOrderFromFile(dir!, propertyDefinitionDirectory);
			while (dir != null && (PathHelper.IsUnder(normalizedPath, propertyDefinitionDirectory) || PathHelper.IsSame(expectedDir, normalizedPath)))
			{

				var globalPropDef = Path.Combine(dir, "Global.globaldef");
				if (File.Exists(globalPropDef))
				{
					if (!globalPropertyCache.TryGetValue(globalPropDef, out var cache))
					{
						cache = PropertyDefinitionSerializer.DeserializeFromFile<List<PropertyDefinition>>(globalPropDef);
						globalPropertyCache.AddRange(globalPropDef, cache);
					}

					foreach (var property in cache)
					{
						yield return property;
					}
				}

				dir = Path.GetDirectoryName(dir);
			}
		}

		/// <summary>
		/// Folder decides the object type; the file name, with order prefixes removed, usually
		/// becomes the subtype.
		/// </summary>
		private static TypeKey GetTypeKeyFromFile(string filePath, string propertyDefinitionPath)
		{
			var normalizedPath = PathHelper.RemoveOrderFromFile(filePath, propertyDefinitionPath);
			var fileName = Path.GetFileNameWithoutExtension(normalizedPath);
			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "ScreenDesign"))
			{
				if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "ScreenDesign", "GraphicObjects"))
					return TypeKey.Create(ObjectType.GraphicObject, fileName);
				// Screen-design files named after an ObjectType map to that type; others key on
				// the full file path.
				return fileName.TryParseToEnum<ObjectType>(out var type) ? TypeKey.Create(type) : TypeKey.Create(ObjectType.Screen, filePath);
			}

			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "Drivers"))
				return DriverOrEquipmentKey(fileName, filePath);
			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "UserManagement"))
				return UserRelatedTypeKey(fileName);
			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "Converter"))
				return TypeKey.Create(ObjectType.Converter, fileName);
			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "Accessory"))
				return TypeKey.Create(ObjectType.Accessory, fileName);

			if (PathHelper.IsUnder(filePath, propertyDefinitionPath, "ScriptDefinitions"))
			{
				if (fileName.StartsWith("ScriptSection", StringComparison.OrdinalIgnoreCase))
					return TypeKey.Create(ObjectType.ScriptSection);
				var scriptType = GetScriptType(normalizedPath, "ScriptDefinitions", propertyDefinitionPath);

				return TypeKey.Create(ObjectType.Block, PropertyExtensions.JoinPropertyNames(scriptType, fileName));
			}

			if (fileName.TryParseToEnum<ObjectType>(out var enumValue))
				return TypeKey.Create(enumValue);

			// Falls back to the parent folder's name as the type, with the file name as subtype.
			if (Path.GetFileName(Path.GetDirectoryName(normalizedPath)).TryParseToEnum(out enumValue))
				return TypeKey.Create(enumValue, fileName);
			throw new NotSupportedException("File '" + fileName + "' not supported. Unknown object type.");
		}

		private static TypeKey UserRelatedTypeKey(string fileName)
		{
			return fileName switch
			{
				"UserGroup" => TypeKey.Create(ObjectType.UserGroup),
				"Settings" => TypeKey.Create(ObjectType.UserSetting),
				_ => TypeKey.Create(ObjectType.User)
			};
		}

		/// <summary>
		/// A "-Driver" or "-Equipment" suffix is stripped, e.g. "Foo-Driver" gives subtype "Foo"; a
		/// bare suffix like "FooDriver" is kept whole.
		/// </summary>
		private static TypeKey DriverOrEquipmentKey(string fileName, string filePath)
		{
			const string driver = "Driver";
			const string equipment = "Equipment";
			if (fileName.EndsWith("-" + driver, StringComparison.OrdinalIgnoreCase))
				return TypeKey.Create(ObjectType.Driver, fileName.Substring(0, fileName.Length - (driver.Length + 1)));
			if (fileName.EndsWith(driver, StringComparison.OrdinalIgnoreCase))
				return TypeKey.Create(ObjectType.Driver, fileName);
			if (fileName.EndsWith("-" + equipment, StringComparison.OrdinalIgnoreCase))
				return TypeKey.Create(ObjectType.Equipment, fileName.Substring(0, fileName.Length - (equipment.Length + 1)));
			if (fileName.EndsWith(equipment, StringComparison.OrdinalIgnoreCase))
				return TypeKey.Create(ObjectType.Equipment, fileName);

			throw new FileLoadException($"Invalid file '{filePath}'. The file name must end with either " + driver + " or " + equipment);
		}

		private static string GetScriptType(string normalizedPath, string scriptParentDirectoryName, string propertyDefinitionPath)
		{
			if (PathHelper.IsUnder(normalizedPath, propertyDefinitionPath, scriptParentDirectoryName, "Triggers"))
				return "Trigger";
			if (PathHelper.IsUnder(normalizedPath, propertyDefinitionPath, scriptParentDirectoryName, "Operations"))
				return "Operation";
			if (PathHelper.IsUnder(normalizedPath, propertyDefinitionPath, scriptParentDirectoryName, "Values"))
				return "Value";
			if (PathHelper.IsUnder(normalizedPath, propertyDefinitionPath, scriptParentDirectoryName, "Logic"))
				return "Logic";
			if (PathHelper.IsUnder(normalizedPath, propertyDefinitionPath, scriptParentDirectoryName, "Expression"))
				return "Expression";
			throw new InvalidOperationException("Unable to identify block type.");
		}
	}
}
