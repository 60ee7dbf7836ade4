/*
 * Builds domain Binding objects and their sources in two ways: by mapping stored BindingEntity
 * records, or by parsing binding text with the injected IBindingTextParser and resolving each
 * parsed source against object metadata from the validation context's cache. The batch path groups
 * incoming BindingInfo items by screen, then by binding type and text. It parses each distinct
 * text once and collects source names per object type into one set shared across the screen. It
 * then fetches metadata with one cache call per type and yields bindings lazily, screen by screen.
 * The single-text paths parse, group sources by type, look up metadata and yield (source,
 * metadata) pairs, which DoesBindingSourceExist and CreateBindingSourcesAsync consume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.BindingSystem
{
	/// <summary>
	/// Holds no state besides the parser; every cache access goes through the IValidationContext
	/// passed into each call.
	/// </summary>
	internal class BindingFactory : IBindingFactory
	{
		/// <summary>
		/// Used synchronously (TryParseBindingText) by the source-info queries and asynchronously
		/// (TryParseBindingTextWithReduceAsync) by batch binding creation.
		/// </summary>
		private readonly IBindingTextParser _bindingTextParser;

		public BindingFactory(IBindingTextParser bindingTextParser)
		{
			// A null parser is rejected here, so the other methods use the field without checking
			// it.
			_bindingTextParser = bindingTextParser ?? throw Exceptions.ArgumentNull(nameof(bindingTextParser));
		}

		/// <summary>
		/// Only InputParameter texts are cut at the first colon; other types, and texts without a
		/// colon, come back unchanged. For InputParameter the text must not be null, since IndexOf
		/// is called on it.
		/// </summary>
		public static string FormatBindingText(string bindingText, BindingType bindingType)
		{
			// take only portion of the string till colon; ignore the rest.
			// ex: to support a format like "Placeholders:32:3:1"
			if(bindingType == BindingType.InputParameter)
			{
				// A leading colon gives div 0, so ":abc" becomes the empty string; "Name:" becomes
				// "Name".
				var div = bindingText.IndexOf(':');
				if(div >= 0)
					return bindingText.Substring(0, div);
			}

			return bindingText;
		}

		/// <summary>
		/// Maps a stored entity straight into a Binding without parsing or cache lookups. A null
		/// BindingSources collection leaves the binding's source list as the Binding constructor
		/// created it.
		/// </summary>
		public Binding CreateBindingFromEntity(BindingEntity entity)
		{
			if(entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			var binding = CreateBinding(entity);
			if(entity.BindingSources != null)
			{
				// Sources are mapped in the entity's order; each ParentIds string is converted
				// back into ids by Utils.ConvertStringToIds.
				binding.BindingSources.AddRange(entity.BindingSources.Select(CreateBindingSource));
			}

			return binding;
		}

		private static BindingSource CreateBindingSource(BindingSourceEntity source) =>
			new()
			{
				ObjectType = source.ObjectType,
				SubType = source.SubType,
				ObjectFullName = source.ObjectFullName,
				PropertyFullName = source.PropertyFullName,
				ObjectId = source.ObjectId,
				ParentIds = Domain.Core.Common.Utils.ConvertStringToIds(source.ParentIds),
				ScreenId = source.ScreenId,
				IsPropertyUndefined = source.IsPropertyUndefined
			};

		/// <summary>
		/// Keeps the entity's Id, unlike CreateBindingFromBindingInfoAsync, which always assigns a
		/// new Guid.
		/// </summary>
		private static Binding CreateBinding(BindingEntity entity) =>
			new Binding
			{
				Id = entity.Id,
				BindingText = entity.BindingText,
				BindingTarget =
					new BindingTarget
					{
						ObjectId = entity.ObjectId,
						ObjectFullName = entity.ObjectFullName,
						PropertyFullName = entity.PropertyFullName,
						ParentIds = Domain.Core.Common.Utils.ConvertStringToIds(entity.ParentIds),
						ScreenId = entity.ScreenId,
						ObjectType = entity.ObjectType,
						SubType = entity.SubType
					},
				Mode = entity.BindingMode,
				ConverterId = entity.ConverterId,
				ConverterName = entity.ConverterName,
				Type = entity.BindingType
			};

		/// <summary>
		/// Returns true for Text and BubbleText without parsing. Otherwise every parsed source must
		/// have metadata and, if it names a property, that property must be available. Any
		/// BindingException becomes false; cancellation and other exceptions propagate. Both
		/// argument checks run before the type shortcut, so a null text throws even for Text.
		/// </summary>
		public async Task<bool> DoesBindingSourceExist(string bindingText,
													BindingType bindingType,
													IValidationContext validationContext,
													CancellationToken cancellationToken = default(CancellationToken))
		{
			if(validationContext == null)
			{
				throw Exceptions.ArgumentNull(nameof(validationContext));
			}

			if(bindingText == null)
			{
				throw Exceptions.ArgumentNull(nameof(bindingText));
			}

			try
			{
				IAsyncEnumerable<(BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData)> sources;
				if(bindingType == BindingType.Text || bindingType == BindingType.BubbleText)
				{
					return true;
				}
				// Guid.Empty is passed as the screen id and compatibility errors are not ignored,
				// so a Condition text referencing ExecutionContext or Function throws a
				// BindingException, which turns into false below. Because the core method is an
				// async iterator, its parse errors only surface during the await foreach, which is
				// why the loop sits inside the try.
				sources = this.ParseTextAndGetSourceInfoCore(bindingType, bindingText, Guid.Empty, false, validationContext, cancellationToken,
					ignoreBindingTypeCompatibilityError: false);

				await foreach((BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData) in sources.ConfigureAwait(continueOnCapturedContext: false))
				{
					// Metadata is null when the source's type is not valid for the context or its
					// name was not found in the cache.
					if(objMetaData == null)
					{
						return false;
					}

					if(!await IsPropertyAvailableAsync(bindingSourceInfo, objMetaData, validationContext).ConfigureAwait(continueOnCapturedContext:false))
					{
						return false;
					}
				}
			}
			catch(BindingException)
			{
				// Only binding parse failures map to false; cancellation and cache errors still
				// throw.
				return false;
			}

			return true;
		}

		/// <summary>
		/// A source naming no property counts as available. Otherwise the always-available list is
		/// checked first and only then the cache, where the property must have status Inherited or
		/// Own. Callers must pass non-null metadata whenever PropertyFullName is set;
		/// DoesBindingSourceExist checks this before calling.
		/// </summary>
		internal static async Task<bool> IsPropertyAvailableAsync(BindingSourceInfo bindingSource, ObjectMetadata? objMetaData, IValidationContext validationContext)
		{
			if(string.IsNullOrEmpty(bindingSource.PropertyFullName))
			{
				return true;
			}

			var propertyName = bindingSource.PropertyFullName!;

			if(VisiblePropertyList.IsPropertyAlwaysAvailable(objMetaData.ObjectType, objMetaData.SubType, propertyName))
			{
				return true;
			}

			var dct = await validationContext.Cache
				.GetPropertiesWithStatusAsync(objMetaData.ObjectType, objMetaData.SubType, objMetaData.UniqueId, objMetaData.ScreenUniqueId)
				.ConfigureAwait(continueOnCapturedContext: false);
			// A property missing from the dictionary, or present with any other status, counts as
			// unavailable.
			return dct.TryGetValue(propertyName, out var propInfo)
				&& propInfo.PropertyStatus is PropertyStatus.Inherited or PropertyStatus.Own;
		}

		/// <summary>
		/// The null check sits in this non-async wrapper, so a null text throws at the call itself
		/// rather than inside the returned task.
		/// </summary>
		public Task<IList<BindingSource>> CreateBindingSourcesAsync(string bindingText,
			BindingType bindingType,
			Guid? screenId,
			IValidationContext validationContext,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			if(bindingText == null)
			{
				throw new ArgumentNullException(nameof(bindingText));
			}

			return CreateBindingSourcesCoreAsync(bindingText, bindingType, screenId, validationContext, cancellationToken);
		}

		/// <summary>
		/// Produces one BindingSource per yielded pair, in the iterator's order (grouped by object
		/// type, not text order). Sources that found no metadata are still included, carrying only
		/// their parsed names, type and screen id.
		/// </summary>
		private async Task<IList<BindingSource>> CreateBindingSourcesCoreAsync(string bindingText,
			BindingType bindingType,
			Guid? screenId,
			IValidationContext validationContext,
			CancellationToken cancellationToken = default)
		{
			var sources = new List<BindingSource>();

			IAsyncEnumerable<(BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData)> objectInfos =
				ParseTextAndGetSourceInfo(bindingType, bindingText, screenId, false, validationContext, cancellationToken);

			await foreach((BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData) in objectInfos.ConfigureAwait(continueOnCapturedContext: false))
			{
				cancellationToken.ThrowIfCancellationRequested();

				sources.Add(CreateBindingSource(bindingSourceInfo, objMetaData, screenId));
			}

			return sources;
		}

		/// <summary>
		/// Screen elements take the caller's screen id; Screen, Object and Popup sources take it
		/// or, when it is null, the metadata's UniqueId; every other type gets none. For example, a
		/// Popup source with screenId null and metadata UniqueId P gets ScreenId P. With metadata
		/// present, type, subtype, id and parent ids come from the metadata.
		/// </summary>
		internal static BindingSource CreateBindingSource(BindingSourceInfo objectInfo,
			ObjectMetadata? sourceMetadata,
			Guid? screenId)
		{
			Guid? sourceScreenId = null;
			if(objectInfo.ObjectType.IsScreenElementType())
			{
				sourceScreenId = screenId;
			}
			else if(objectInfo.ObjectType is ObjectType.Screen or ObjectType.Object or ObjectType.Popup)
			{
				sourceScreenId = screenId ?? sourceMetadata?.UniqueId;
			}

			var bindingSource = new BindingSource
			{
				ObjectFullName = objectInfo.ObjectFullName,
				PropertyFullName = objectInfo.PropertyFullName,
				ScreenId = sourceScreenId,
				ObjectType = objectInfo.ObjectType
			};

			if(sourceMetadata == null)
			{
				return bindingSource;
			}

			// objectInfo as well as sourceMetadata both exist.

			bindingSource.ObjectType = sourceMetadata.ObjectType;
			bindingSource.SubType = sourceMetadata.SubType;

			// The name keeps the parsed text's spelling here, whereas the SourceAndMetadata
			// overload takes the metadata's ObjectFullName.
			bindingSource.ObjectFullName = objectInfo.ObjectFullName;
			bindingSource.ObjectId = sourceMetadata.UniqueId;
			bindingSource.ParentIds = sourceMetadata.ParentIds;

			return bindingSource;
		}

		/// <summary>
		/// The argument checks run eagerly, before any enumeration. An empty collection returns an
		/// empty sequence before the context is checked, so a null validationContext only throws
		/// when there is work to do.
		/// </summary>
		public IAsyncEnumerable<Binding> CreateBindingsAsync(ICollection<BindingInfo> bindingInfoCollection,
			IValidationContext validationContext,
			CancellationToken cancellationToken = default(CancellationToken)
			)
		{
			if(bindingInfoCollection == null)
			{
				throw Exceptions.ArgumentNull(nameof(bindingInfoCollection));
			}

			if(bindingInfoCollection.Count == 0)
			{
				return AsyncEnumerableExtensions.Empty<Binding>();
			}

			if(validationContext == null)
			{
				throw Exceptions.ArgumentNull(nameof(validationContext));
			}

			return CreateBindingsCoreAsync(bindingInfoCollection, validationContext, cancellationToken);
		}

		/// <summary>
		/// Runs only when enumerated. Grouping and validation of every item happen first, so one
		/// invalid BindingInfo throws before any binding is yielded. Each screen gets fresh
		/// source-name sets, and all bindings of one screen are yielded before the next screen is
		/// parsed.
		/// </summary>
		private async IAsyncEnumerable<Binding> CreateBindingsCoreAsync(ICollection<BindingInfo> bindingInfoCollection,
			IValidationContext validationContext,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			IEnumerable<BindingInfoGroupByScreen> bindingInfoByScreenCollection =
				GroupBindingsByScreenThenByTypeAndTextAndValidate(bindingInfoCollection, validationContext.StoreInfo, cancellationToken);

			foreach(var bindingInfoByScreen in bindingInfoByScreenCollection)
			{
				// Ordinal sets: a name repeated across texts of the same screen is fetched once,
				// while names differing only in case stay separate entries.
				var sourceNames = new MultiValueDictionary<ObjectType, string>(
											collectionFactory: () => new HashSet<string>(StringComparer.Ordinal),
											equalityComparer: EqualityComparer<ObjectType>.Default);
				var bindingTextSources = new List<BindingInfoAndSource>();

				foreach(var kvPair in bindingInfoByScreen.BindingInfoGrouped)
				{
					// Each distinct type and text is parsed once, and its one SourceAndMetadata
					// list is shared by every BindingInfo with that key, so metadata resolved for
					// one is reused by the others.
					IList<SourceAndMetadata> bindingSources = await ParseTextAndGetBindingSourcesAndSourceNames(kvPair.Key.BindingType,
						kvPair.Key.BindingText,
						bindingInfoByScreen.ScreenId,
						sourceNames,
						cancellationToken).ConfigureAwait(false);

					// For distinct source Names fetch their metadata
					bindingTextSources.AddRange(kvPair.Value.Select(bi => new BindingInfoAndSource(bi, bindingSources)));
				}

				// Metadata is fetched only now, after all texts of this screen have contributed
				// their names to sourceNames.
				IAsyncEnumerable<Binding> bindingsByScreen = FetchMetadataAndCreateBindingsAsync(bindingTextSources, sourceNames, validationContext,
					bindingInfoByScreen.ScreenId, cancellationToken);

				await foreach(Binding binding in bindingsByScreen.WithCancellation(cancellationToken))
				{
					yield return binding;
				}
			}
		}

		/// <summary>
		/// Validates each item and groups by screen id, then by type and text. NullableId wraps the
		/// screen id because Dictionary rejects a null Guid? key, and items without a screen id
		/// must still form a group.
		/// </summary>
		private static IEnumerable<BindingInfoGroupByScreen>
			GroupBindingsByScreenThenByTypeAndTextAndValidate(ICollection<BindingInfo> bindingInfoCollection,
			StoreInfo storeInfo,
			CancellationToken cancellationToken)
		{
			var infoGroupedByScreen = new Dictionary<NullableId, BindingInfoGroupByScreen>();

			foreach(BindingInfo bindingInfo in bindingInfoCollection)
			{
				cancellationToken.ThrowIfCancellationRequested();

				ValidateBindingInfo(bindingInfo, storeInfo);

				var nullableId = new NullableId(bindingInfo.ScreenId);

				if(!infoGroupedByScreen.TryGetValue(nullableId, out var infoGrouped))
				{
					infoGrouped = new BindingInfoGroupByScreen(bindingInfo.ScreenId);
					infoGroupedByScreen.Add(nullableId, infoGrouped);
				}

				// Items with identical type and text land under one key, which is what lets the
				// text be parsed only once per screen.
				infoGrouped.BindingInfoGrouped.Add(new BindingTypeAndText(bindingInfo.Type, bindingInfo.BindingText), bindingInfo);
			}

			return infoGroupedByScreen.Values;
		}

		/// <summary>
		/// Parses with reduction and registers every source name under its object type in the
		/// shared sourceNames. A BindingException is thrown when parsing fails, yields no sources,
		/// or yields a source without an object name. Parsed sources are normalized before their
		/// names are registered, so lookups use the default-index form.
		/// </summary>
		private async Task<IList<SourceAndMetadata>>
			ParseTextAndGetBindingSourcesAndSourceNames(BindingType bindingType,
														string bindingText,
														Guid? screenId,
														MultiValueDictionary<ObjectType, string> sourceNames,
														CancellationToken cancellationToken)
		{
			BindingTextParseResult parseResult = await _bindingTextParser.TryParseBindingTextWithReduceAsync(bindingType,
				bindingText, screenId).ConfigureAwait(false);

			if(!parseResult.IsValid || parseResult.BindingSources.Count == 0)
			{
				throw new BindingException("Unable to find binding sources from binding text.");
			}

			var sources = new List<SourceAndMetadata>();

			foreach(BindingSourceInfo srcInfo in parseResult.BindingSources)
			{
				// this might occur while parsing "N o c o l o n" type text.
				if(string.IsNullOrEmpty(srcInfo.ObjectFullName))
				{
					throw new BindingException("Unable to find binding sources from binding text.");
				}

				cancellationToken.ThrowIfCancellationRequested();

				// Only parsed sources get array paths normalized; other sources keep their names
				// as produced by the parser.
				if(srcInfo.IsParsed)
				{
					NormalizeObjectAndPropertyName(srcInfo);
				}

				sourceNames.Add(srcInfo.ObjectType, srcInfo.ObjectFullName);

				string? secondaryName = null;
				// A Property source that also names a property registers the joined object and
				// property path as a second name, so the cache can resolve the whole path as one
				// object; UpdateMetadataAndSourceForVariableObjectType tries that name first.
				if(srcInfo is { ObjectType: ObjectType.Property, PropertyFullName: not null and not "" })
				{
					secondaryName = PropertyExtensions.JoinPropertyNames(new[] { srcInfo.ObjectFullName, srcInfo.PropertyFullName });
					sourceNames.Add(srcInfo.ObjectType, secondaryName);
				}

				sources.Add(new SourceAndMetadata(srcInfo, secondaryName));
			}

			return sources;
		}

		/// <summary>
		/// Checks run in a fixed order: non-null item, text, target names, target id, then a target
		/// property definition that must exist for the target's object type and subtype in the
		/// store.
		/// </summary>
		private static void ValidateBindingInfo(BindingInfo bindingInfo, StoreInfo storeInfo)
		{
			if(bindingInfo == null)
			{
				throw Exceptions.ArgumentInvalid(nameof(bindingInfo), "Collection contains null element.");
			}

			if(string.IsNullOrEmpty(bindingInfo.BindingText))
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingInfo), nameof(BindingInfo.BindingText));
			}

			// A text of only spaces passes the empty check above but fails here with a
			// BindingException instead of an argument exception.
			if(string.IsNullOrWhiteSpace(bindingInfo.BindingText))
			{
				throw new BindingException("Invalid Binding Text");
			}

			if(string.IsNullOrEmpty(bindingInfo.TargetObjectFullName))
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingInfo), nameof(BindingInfo.TargetObjectFullName));
			}
			if(string.IsNullOrEmpty(bindingInfo.TargetPropertyFullName))
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingInfo), nameof(BindingInfo.TargetPropertyFullName));
			}
			if(bindingInfo.TargetId == Guid.Empty)
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingInfo), nameof(BindingInfo.TargetId));
			}

			PropertyDefinition? targetPropDefinition =
				PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(bindingInfo.ObjectType,
					bindingInfo.SubType,
					bindingInfo.TargetPropertyFullName, storeInfo);
			if(targetPropDefinition == null)
			{
				throw new PropertyDefinitionNotFoundException(bindingInfo.ObjectType, bindingInfo.SubType, bindingInfo.TargetPropertyFullName);
			}
		}

		/// <summary>
		/// Replaces array indexes in Property and ExecutionContext object names with a default
		/// index: indirect Property arrays use ArrayIndirectString, everything else "0". Property
		/// names containing '[' are rewritten for any object type, with the same choice of default.
		/// CanHaveNonZeroStartIndex is only ever set here, never cleared, so either name can set
		/// it.
		/// </summary>
		private static void NormalizeObjectAndPropertyName(BindingSourceInfo sourceInfo)
		{
			if(sourceInfo.ObjectType is ObjectType.Property or ObjectType.ExecutionContext
				&& sourceInfo.ObjectFullName.Contains('['))
			{
				if(sourceInfo.ObjectType == ObjectType.Property
					&& BindingHelper.IsArrayIndirect(sourceInfo.ObjectFullName))
				{
					sourceInfo.ObjectFullName =
						ExpressionHelper.GetDefaultArrayPathOrSame(sourceInfo.ObjectFullName, ExpressionHelper.ArrayIndirectString);
					sourceInfo.CanHaveNonZeroStartIndex = sourceInfo.ObjectFullName.IndexOf('\uFFFF') >= 0;
				}
				else
				{
					sourceInfo.ObjectFullName = ExpressionHelper.GetDefaultArrayPathOrSame(sourceInfo.ObjectFullName, "0");
				}
			}

			if(sourceInfo.PropertyFullName == null || !sourceInfo.PropertyFullName.Contains('['))
				return;

			if(sourceInfo.ObjectType == ObjectType.Property)
			{
				sourceInfo.PropertyFullName =
					ExpressionHelper.GetDefaultArrayPathOrSame(sourceInfo.PropertyFullName,
												ExpressionHelper.ArrayIndirectString);
				if(!sourceInfo.CanHaveNonZeroStartIndex)
				{
					sourceInfo.CanHaveNonZeroStartIndex = sourceInfo.PropertyFullName.IndexOf('\uFFFF') >= 0;
				}
			}
			else
			{
				sourceInfo.PropertyFullName = ExpressionHelper.GetDefaultArrayPathOrSame(sourceInfo.PropertyFullName, "0");
			}
		}

		/// <summary>
		/// Makes one cache call per object type that is valid for this screen, passing all
		/// collected names. Types skipped here get no dictionary entry, so their sources keep null
		/// metadata. Each binding is created and yielded in turn, including its converter lookup.
		/// </summary>
		private static async IAsyncEnumerable<Binding> FetchMetadataAndCreateBindingsAsync(IEnumerable<BindingInfoAndSource> bindingInfoAndSourceCollection,
			MultiValueDictionary<ObjectType, string> sourceNames,
			IValidationContext validationContext, Guid? screenId,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			// Fetch the metadata of all binding sources
			var metadataDict = new Dictionary<ObjectType, IDictionary<string, ObjectMetadata>>();
			foreach(KeyValuePair<ObjectType, ICollection<string>> kvPair in sourceNames)
			{
				if(!BindingHelper.IsBindingSourceTypeValidForContext(kvPair.Key, screenId))
				{
					continue;
				}

				metadataDict[kvPair.Key] =
					await
						validationContext.Cache.GetObjectMetadataByNameAsync(kvPair.Key, kvPair.Value, screenId).ConfigureAwait(false);
				// Cancellation is checked after each type's fetch, so a cancelled request stops
				// between cache calls.
				cancellationToken.ThrowIfCancellationRequested();
			}

			foreach(BindingInfoAndSource bindingInfoAndSource in bindingInfoAndSourceCollection)
			{
				// update the source object full name in bind info and also source info
				foreach(SourceAndMetadata sourceAndMetadata in bindingInfoAndSource.SourcesAndMetadata.Where(x => !x.IsMetadataFilled))
				{
					// Marked before the lookup, so sources whose type had no metadata are not
					// retried for the other bindings sharing this list.
					sourceAndMetadata.IsMetadataFilled = true;
					if(metadataDict.TryGetValue(sourceAndMetadata.SourceInfo.ObjectType, out IDictionary<string, ObjectMetadata>? metadataByObjectFullName))
					{
						UpdateMetadataAndSource(metadataByObjectFullName, sourceAndMetadata);
					}
				}

				yield return await CreateBindingAsync(bindingInfoAndSource, validationContext, cancellationToken).ConfigureAwait(false);
			}
		}

		#region Helper methods

		private static void UpdateMetadataAndSource(IDictionary<string, ObjectMetadata> sourceMetadata, SourceAndMetadata sourceInfo)
		{
			string objectName = sourceInfo.SourceInfo.ObjectFullName;

			if(BindingFactory.UpdateMetadataAndSourceForVariableObjectType(sourceMetadata, sourceInfo))
				return;

			if(sourceMetadata.TryGetValue(objectName, out var metadata)
				|| !sourceInfo.SourceInfo.CanHaveNonZeroStartIndex)
			{
				// metadata is null here when the lookup failed for a source without the flag.
				if(metadata != null)
				{
					sourceInfo.SourceInfo.ObjectFullName = metadata.ObjectFullName;
				}
				sourceInfo.Metadata = metadata;

				return;
			}

			if(!sourceInfo.SourceInfo.IsParsed)
			{
				// This part is only executed when ParseTextAndGetSourceInfoCore is used to parse a binding text
				// here we are only interested in source names. Processing related to matching metadata
				// is not needed as objects are not yet created.

				sourceInfo.SourceInfo.ObjectFullName = sourceInfo.SourceInfo.ObjectFullName.Replace('\uFFFF', '0');
				sourceInfo.SourceInfo.PropertyFullName = sourceInfo.SourceInfo.PropertyFullName?.Replace('\uFFFF', '0');
				return;
			}

			// Parsed sources end the same way: marker replaced by '0' in both names and no
			// metadata attached.
			sourceInfo.SourceInfo.ObjectFullName = sourceInfo.SourceInfo.ObjectFullName.Replace('\uFFFF', '0');
			sourceInfo.SourceInfo.PropertyFullName = sourceInfo.SourceInfo.PropertyFullName?.Replace('\uFFFF', '0');
		}

		/// <summary>
		/// Applies only to Property sources whose joined object and property path was found. The
		/// joined path becomes the object name, the property name is cleared and the metadata is
		/// attached; true stops further matching. Returns false and leaves the source unchanged
		/// otherwise.
		/// </summary>
		private static bool UpdateMetadataAndSourceForVariableObjectType(IDictionary<string, ObjectMetadata> sourceMetadata, SourceAndMetadata sourceInfo)
		{
			if(sourceInfo.SourceInfo.ObjectType != ObjectType.Property
				|| sourceInfo.SecondaryName == null
				|| !sourceMetadata.TryGetValue(sourceInfo.SecondaryName, out var metadata))
				return false;

			sourceInfo.SourceInfo.ObjectFullName = sourceInfo.SecondaryName;
			sourceInfo.SourceInfo.PropertyFullName = null;
			sourceInfo.Metadata = metadata;
			return true;
		}

		/// <summary>
		/// The binding and its converter are resolved first, so a missing converter id throws
		/// before any source is added. Sources follow in parse order.
		/// </summary>
		private static async Task<Binding> CreateBindingAsync(BindingInfoAndSource bindingInfoAndSource, IValidationContext validationContext,
			CancellationToken cancellationToken)
		{
			Binding binding = await CreateBindingFromBindingInfoAsync(bindingInfoAndSource.BindingInfo, validationContext).ConfigureAwait(false);

			foreach(SourceAndMetadata sourceAndMetadata in bindingInfoAndSource.SourcesAndMetadata)
			{
				cancellationToken.ThrowIfCancellationRequested();
				binding.BindingSources.Add(CreateBindingSource(sourceAndMetadata, bindingInfoAndSource.BindingInfo));
			}

			return binding;
		}

		/// <summary>
		/// With a converter id, the converter must exist in the cache or an ObjectNotFoundException
		/// is thrown, and its name comes from the metadata. With only a name, the name is kept as
		/// given and the id is filled if found, or left null, without throwing. With neither, the
		/// binding has no converter.
		/// </summary>
		private static async Task<Binding> CreateBindingFromBindingInfoAsync(BindingInfo bindingInfo, IValidationContext validationContext)
		{
			var binding = new Binding
			{
				Id = Guid.NewGuid(),
				Mode = bindingInfo.Mode,
				Type = bindingInfo.Type,
				ConverterId = bindingInfo.ConverterId,
				BindingText = bindingInfo.BindingText,
				BindingTarget = CreateBindingTarget(bindingInfo)
			};

			if(bindingInfo.ConverterId != null)
			{
				PropertyInfoCollection? convertor = await validationContext.
							Cache.GetPropertiesAsync(ObjectType.Converter, bindingInfo.ConverterId.Value, bindingInfo.ScreenId).ConfigureAwait(false);

				if(convertor?.ObjectMetadata == null)
				{
					throw new ObjectNotFoundException(bindingInfo.ConverterId.Value, ObjectType.Converter);
				}

				binding.ConverterName = convertor.ObjectMetadata.ObjectFullName;
			}
			else
			{
				if(!string.IsNullOrEmpty(bindingInfo.ConverterName))
				{
					PropertyInfoCollection? convertor = await validationContext.
							Cache.GetPropertiesByNameAsync(ObjectType.Converter, bindingInfo.ConverterName!, bindingInfo.ScreenId)
								.ConfigureAwait(false);

					binding.ConverterName = bindingInfo.ConverterName;
					binding.ConverterId = convertor?.ObjectMetadata?.UniqueId;
				}
			}

			return binding;
		}

		private static BindingTarget CreateBindingTarget(BindingInfo bindingInfo)
		{
			// The target's screen id comes from Utils.CheckScreenId using the object type and
			// target id, not straight from bindingInfo.ScreenId.
			Guid? screenId = Domain.Core.Common.Utils.CheckScreenId(bindingInfo.ObjectType, bindingInfo.ScreenId, bindingInfo.TargetId);

			return new BindingTarget
			{
				ObjectType = bindingInfo.ObjectType,
				SubType = bindingInfo.SubType,
				ObjectId = bindingInfo.TargetId,
				ParentIds = bindingInfo.TargetParentIds,
				ObjectFullName = bindingInfo.TargetObjectFullName,
				PropertyFullName = bindingInfo.TargetPropertyFullName,
				ScreenId = screenId
			};
		}

		/// <summary>
		/// Uses the same screen-id rules as the other overload, but a resolved source takes its
		/// ObjectFullName from the metadata, giving the canonical name instead of the parsed
		/// spelling.
		/// </summary>
		private static BindingSource CreateBindingSource(SourceAndMetadata sourceAndMetadata, BindingInfo bindingInfo)
		{
			Guid? screenId = null;
			if(sourceAndMetadata.SourceInfo.ObjectType.IsScreenElementType())
				screenId = bindingInfo.ScreenId;
			else if(sourceAndMetadata.SourceInfo.ObjectType is ObjectType.Screen or ObjectType.Object or ObjectType.Popup)
				screenId = bindingInfo.ScreenId ?? sourceAndMetadata.Metadata?.UniqueId;
			var bindingSource = new BindingSource
			{
				ObjectType = sourceAndMetadata.SourceInfo.ObjectType,
				ObjectFullName = sourceAndMetadata.SourceInfo.ObjectFullName,
				PropertyFullName = sourceAndMetadata.SourceInfo.PropertyFullName,
				ScreenId = screenId
			};

			if(sourceAndMetadata.Metadata == null)
			{
				return bindingSource;
			}

			bindingSource.ObjectFullName = sourceAndMetadata.Metadata.ObjectFullName;
			bindingSource.ObjectType = sourceAndMetadata.Metadata.ObjectType;
			bindingSource.SubType = sourceAndMetadata.Metadata.SubType;
			bindingSource.ObjectId = sourceAndMetadata.Metadata.UniqueId;
			bindingSource.ParentIds = sourceAndMetadata.Metadata.ParentIds;

			return bindingSource;
		}

		/// <summary>
		/// Nothing runs until the result is enumerated; binding-type compatibility errors are
		/// ignored on this path through the core method's default.
		/// </summary>
		public IAsyncEnumerable<(BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData)> ParseTextAndGetSourceInfo(BindingType bindingType,
			string bindingText,
			Guid? screenId,
			bool ignoreBindingTypeValidation,
			IValidationContext validationContext,
			CancellationToken cancellationToken)
		{
			return ParseTextAndGetSourceInfoCore(bindingType, bindingText, screenId, ignoreBindingTypeValidation, validationContext, cancellationToken);
		}

		/// <summary>
		/// Parses synchronously and throws a BindingException on an invalid result, no sources, or
		/// an unnamed source. It then groups sources by type and fetches metadata only for types
		/// valid for the screen context, yielding every source with its match or with null.
		/// </summary>
		private async IAsyncEnumerable<(BindingSourceInfo bindingSourceInfo, ObjectMetadata? objMetaData)> ParseTextAndGetSourceInfoCore(BindingType bindingType,
			string bindingText,
			Guid? screenId,
			bool ignoreBindingTypeValidation,
			IValidationContext validationContext,
			[EnumeratorCancellation] CancellationToken cancellationToken,
			bool ignoreBindingTypeCompatibilityError = true)
		{
			BindingTextParseResult parseResult = _bindingTextParser.TryParseBindingText(bindingType, bindingText, screenId, ignoreBindingTypeValidation);

			// Applies only when the caller asks for it: a Condition text referencing
			// ExecutionContext or Function is rejected before the general validity check.
			if(!ignoreBindingTypeCompatibilityError && bindingType == BindingType.Condition
				&& parseResult.BindingSources.Any(x => x.ObjectType is ObjectType.ExecutionContext or ObjectType.Function))
			{
				throw new BindingException("Unable to find binding sources from binding text.");
			}

			if(!parseResult.IsValid || parseResult.BindingSources.Count == 0
				|| parseResult.BindingSources.Any(x => string.IsNullOrEmpty(x.ObjectFullName)))
			{
				throw new BindingException("Unable to find binding sources from binding text.");
			}

			foreach(var sourcesByType in ExpressionHelper.GroupSourceInfoByType(parseResult.BindingSources))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Stays null for types not valid in this context, so all their sources are yielded
				// with null metadata and no cache call.
				IDictionary<string, ObjectMetadata>? metadataByName = null;
				if(BindingHelper.IsBindingSourceTypeValidForContext(sourcesByType.Key, screenId))
				{
					ICollection<string> sourceNames = ExpressionHelper.BuildSourceNamesFromLookup(sourcesByType.Key, sourcesByType.Value);
					metadataByName = await validationContext.Cache.GetObjectMetadataByNameAsync(sourcesByType.Key, sourceNames, screenId)
						.ConfigureAwait(false);
				}

				cancellationToken.ThrowIfCancellationRequested();

				foreach(BindingSourceInfo sourceInfo in sourcesByType.Value)
				{
					if(metadataByName == null)
					{
						yield return (sourceInfo, null);
						continue;
					}

					var found = ExpressionHelper.FindMetadata(metadataByName, sourceInfo);
					if(found.HasValue)
					{
						// FindMetadata's pair is yielded as-is, which may carry a source info
						// other than the one searched with.
						yield return found.Value;
					}
					else
					{
						yield return (sourceInfo, null);
					}
				}
			}
		}

		/// <summary>
		/// Parses each text on its own; a text that fails yields (text, null, null) right away and
		/// is left out of the lookups. Metadata is fetched once per type across all successful
		/// texts, and then each of their sources is yielded paired with its text. All error tuples
		/// therefore come before any source tuple.
		/// </summary>
		public async IAsyncEnumerable<(string bindingText, BindingSourceInfo? bindingSourceInfo, ObjectMetadata? objMetaData)> ParseTextAndGetSourceInfo(BindingType bindingType,
			ISet<string> bindingTexts,
			Guid screenId,
			bool ignoreBindingTypeValidation,
			IValidationContext validationContext,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var parseResults = new Dictionary<string, BindingTextParseResult>();
			var allBindingSourceInfo = new List<BindingSourceInfo>();

			foreach(string bindingText in bindingTexts)
			{
				// ParsingText returns true on error, not on success.
				if(ParsingText(bindingType, screenId, ignoreBindingTypeValidation, bindingText, parseResults, allBindingSourceInfo))
				{
					yield return (bindingText, null, null);
				}
			}

			var metadataDict = new Dictionary<ObjectType, IDictionary<string, ObjectMetadata>>();
			foreach(var sourcesByType in ExpressionHelper.GroupSourceInfoByType(allBindingSourceInfo))
			{
				cancellationToken.ThrowIfCancellationRequested();

				if(!BindingHelper.IsBindingSourceTypeValidForContext(sourcesByType.Key, screenId))
				{
					continue;
				}

				ICollection<string> sourceNames = ExpressionHelper.BuildSourceNamesFromLookup(sourcesByType.Key, sourcesByType.Value);
				metadataDict[sourcesByType.Key] = await validationContext.Cache.GetObjectMetadataByNameAsync(sourcesByType.Key, sourceNames, screenId)
					.ConfigureAwait(false);
			}

			foreach(KeyValuePair<string, BindingTextParseResult> kvPair in parseResults)
			{
				foreach(BindingSourceInfo sourceInfo in kvPair.Value.BindingSources)
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Types skipped as invalid for the screen have no entry, so their sources are
					// yielded with null metadata.
					if(!metadataDict.TryGetValue(sourceInfo.ObjectType, out var metadataByName))
					{
						yield return (kvPair.Key, sourceInfo, null);
						continue;
					}

					var found = ExpressionHelper.FindMetadata(metadataByName, sourceInfo);
					if(found.HasValue)
					{
						yield return (kvPair.Key, found.Value.Item1, found.Value.Item2);
					}
					else
					{
						yield return (kvPair.Key, sourceInfo, null);
					}
				}
			}
		}

		/// <summary>
		/// Any exception from the parser is swallowed and reported as an error, the same as an
		/// invalid result. On success the result is recorded under its text and its sources are
		/// added to the combined lookup list.
		/// </summary>
		private bool ParsingText(BindingType bindingType,
			Guid screenId,
			bool ignoreBindingTypeValidation,
			string bindingText,
			Dictionary<string, BindingTextParseResult> parseResults,
			List<BindingSourceInfo> allBindingSourceInfo)
		{
			bool hasError = false;
			try
			{
				BindingTextParseResult parseResult = _bindingTextParser.TryParseBindingText(bindingType, bindingText, screenId, ignoreBindingTypeValidation);
				if(!parseResult.IsValid || parseResult.BindingSources.Count == 0
					|| parseResult.BindingSources.Any(x => string.IsNullOrEmpty(x.ObjectFullName)))
				{
					hasError = true;
				}
				else
				{
					parseResults.Add(bindingText, parseResult);
					allBindingSourceInfo.AddRange(parseResult.BindingSources);
				}
			}
			catch
			{
				hasError = true;
			}

			return hasError;
		}

		/// <summary>
		/// One instance per distinct screen id, including null, holding that screen's items grouped
		/// by type and text.
		/// </summary>
		private sealed class BindingInfoGroupByScreen
		{
			public BindingInfoGroupByScreen(Guid? screenId)
			{
				ScreenId = screenId;
			}

			public Guid? ScreenId { get; }

			public BindingInfoGroupByTypeAndText BindingInfoGrouped { get; } = new();
		}

		private sealed class BindingInfoGroupByTypeAndText : MultiValueDictionary<BindingTypeAndText, BindingInfo>
		{
		}

		/// <summary>
		/// Lets a null Guid? act as a dictionary key: two nulls are equal and hash to 0, while
		/// non-null values compare as the Guid.
		/// </summary>
		private readonly struct NullableId : IEquatable<NullableId>
		{
			public NullableId(Guid? value)
			{
				Value = value;
			}

			private Guid? Value { get; }

			public override bool Equals(object? obj)
			{
				if(obj is NullableId nullableId)
				{
					return Equals(nullableId);
				}

				return false;
			}

			public bool Equals(NullableId other) => Value == other.Value;

			public override int GetHashCode()
			{
				if(Value == null)
				{
					return 0;
				}

				return Value.GetHashCode();
			}
		}

		/// <summary>
		/// Grouping key; texts compare with string ==, which is ordinal, so texts differing only in
		/// case are parsed separately.
		/// </summary>
		private readonly struct BindingTypeAndText : IEquatable<BindingTypeAndText>
		{
			public BindingTypeAndText(BindingType bindingType, string bindingText)
			{
				BindingType = bindingType;
				BindingText = bindingText;
			}

			public BindingType BindingType { get; }

			public string BindingText { get; }

			public override bool Equals(object? obj)
			{
				if(obj is BindingTypeAndText bindingTypeAndText)
				{
					return Equals(bindingTypeAndText);
				}

				return false;
			}

			public bool Equals(BindingTypeAndText other) => BindingType == other.BindingType && BindingText == other.BindingText;

			public override int GetHashCode() => HashCode.Combine(BindingType, BindingText);
		}

		/// <summary>
		/// Several instances can share the same SourcesAndMetadata list when their type and text
		/// match.
		/// </summary>
		private sealed class BindingInfoAndSource
		{
			public BindingInfoAndSource(BindingInfo bindingInfo, IList<SourceAndMetadata> sourceAndMetadata)
			{
				BindingInfo = bindingInfo;
				SourcesAndMetadata = sourceAndMetadata;
			}

			public BindingInfo BindingInfo { get; }

			public IList<SourceAndMetadata> SourcesAndMetadata { get; }
		}

		/// <summary>
		/// Mutable on purpose: resolution rewrites SourceInfo's names and sets Metadata, so every
		/// binding sharing this object sees the same result, and IsMetadataFilled keeps it from
		/// being resolved twice.
		/// </summary>
		private sealed class SourceAndMetadata
		{
			public SourceAndMetadata(BindingSourceInfo sourceInfo, string? secondaryName)
			{
				SourceInfo = sourceInfo;
				SecondaryName = secondaryName;
			}

			public BindingSourceInfo SourceInfo { get; }

			/// <summary>
			/// The joined object and property path for Property sources that name a property; null
			/// for all others.
			/// </summary>
			public string? SecondaryName { get; }

			public ObjectMetadata? Metadata { get; set; }

			public bool IsMetadataFilled { get; set; }
		}

		#endregion Helper methods
	}
}
