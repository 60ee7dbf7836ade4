/*
 * Loads enum definitions from every .enumdef file under the configured property definition folder,
 * validates and freezes them, merges in enums supplied by the driver definition store, and caches
 * the result in one dictionary keyed by name. Both public getters go through LoadEnumDefinitions,
 * which builds the cache once under a lock; later calls read the volatile field without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem.Serialization;

namespace Domain.Core.PropertySystem;

internal sealed class EnumDefinitionStore : IEnumDefinitionStore
{
	private const string FileExtension = ".enumdef";

	private readonly IAppEnvService _envService;

	private readonly IDomainServiceProvider _domainServiceProvider;

	private readonly object _lockObject = new object();

	/// <summary>
	/// Assigned only after the full dictionary is built, so readers never see a partial map; stays
	/// null if loading throws, so the next call retries.
	/// </summary>
	private volatile Dictionary<string, EnumDefinition> _enumDefinitions;

	public EnumDefinitionStore(IAppEnvService envService, IDomainServiceProvider domainServiceProvider)
	{
		_envService = envService ?? throw Exceptions.ArgumentNull("envService");
		_domainServiceProvider = domainServiceProvider;
	}

	public EnumDefinition GetEnumDefinition(string typeName)
	{
		if (typeName == null)
		{
			throw Exceptions.ArgumentNull("typeName");
		}
		// Case-sensitive lookup; an unknown name yields null rather than an exception.
		if (!LoadEnumDefinitions().TryGetValue(typeName, out var value))
		{
			return null;
		}
		return value;
	}

	public ICollection<EnumDefinition> GetEnumDefinitions()
	{
		return LoadEnumDefinitions().Values;
	}

	private Dictionary<string, EnumDefinition> LoadEnumDefinitions()
	{
		if (_enumDefinitions != null)
		{
			return _enumDefinitions;
		}
		// The second check inside the lock stops two threads that both saw null from loading
		// twice.
		lock (_lockObject)
		{
			if (_enumDefinitions != null)
			{
				return _enumDefinitions;
			}
			try
			{
				// File enumeration and validation are lazy and run here; ToDictionary throws
				// ArgumentException when two files define the same name, which the catch below
				// turns into NotSupported.
				Dictionary<string, EnumDefinition> dictionary = EnumerateDirectory().ToDictionary((EnumDefinition e) => e.Name, Freeze);
				IDictionary<string, EnumDefinition> enumDefinitions = _domainServiceProvider.GetService<IDriverDefinitionStore>().GetDrivers().EnumDefinitions;
				dictionary.AddRange(enumDefinitions);
				_enumDefinitions = dictionary;
				return dictionary;
			}
			catch (ArgumentException ex)
			{
				throw Exceptions.NotSupported("Duplicate enum definition not supported.", ex);
			}
		}
	}

	private IEnumerable<EnumDefinition> EnumerateDirectory()
	{
		string propertyDefinitionPath = _envService.PropertyDefinitionPath;
		if (!Directory.Exists(propertyDefinitionPath))
		{
			throw new DirectoryNotFoundException("Folder '" + propertyDefinitionPath + "' does not exists.");
		}
		// Subfolders are searched too; a missing folder fails the whole load.
		return Directory.EnumerateFiles(propertyDefinitionPath, "*.enumdef", SearchOption.AllDirectories).SelectMany(EnumerateEnumsFromFile);
	}

	private static IEnumerable<EnumDefinition> EnumerateEnumsFromFile(string file)
	{
		List<EnumDefinition> definitions = PropertyDefinitionSerializer.DeserializeFromFile<List<EnumDefinition>>(file);
		if (definitions == null || definitions.Count == 0)
		{
			throw new FileLoadException("Empty/Invalid enum file contents.");
		}
		return definitions.Select((EnumDefinition e) => ValidateEnumDefinition(e, file));
	}

	private static EnumDefinition ValidateEnumDefinition(EnumDefinition enumDefinition, string file)
	{
		if (enumDefinition == null)
		{
			throw Exceptions.InvalidFormat("File '" + file + "' contains empty EnumDefinition.");
		}
		if (string.IsNullOrEmpty(enumDefinition.Name))
		{
			throw Exceptions.InvalidFormat("File '" + file + "' contains EnumDefinition with empty name.");
		}
		if (enumDefinition.ValueDefinitions.Count == 0)
		{
			throw Exceptions.InvalidFormat("File '" + file + "' contains EnumDefinition with no values.");
		}
		for (int i = 0; i < enumDefinition.ValueDefinitions.Count; i++)
		{
			if (string.IsNullOrEmpty(enumDefinition.ValueDefinitions[i].Name))
			{
				throw Exceptions.InvalidFormat("File '" + file + "' contains EnumValueDefinition with empty name or value.");
			}
			EnumValueDefinition enumValueDefinition = enumDefinition.ValueDefinitions[i];
			if (enumValueDefinition.Value == null)
			{
				// A missing Value defaults to its position: for values A, B (Value 5), C, A gets 0
				// and C gets 2.
				enumValueDefinition.Value = i;
			}
		}
		return enumDefinition;
	}

	/// <summary>
	/// Used as the ToDictionary value selector, so each definition is frozen only after it has
	/// passed validation.
	/// </summary>
	private static EnumDefinition Freeze(EnumDefinition enumDefinition)
	{
		enumDefinition.Freeze();
		return enumDefinition;
	}
}
