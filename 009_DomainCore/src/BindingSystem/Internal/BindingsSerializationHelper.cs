/*
 * Turns binding, source and target entries into a plain form of dictionaries and lists, and
 * rebuilds an IndexedBindingCollection from that form. Writing numbers sources and targets by
 * position and stores each binding's target and sources as those numbers, so shared entries are
 * written once instead of once per binding. Reading parses the source and target lists into maps
 * keyed by those numbers, then resolves every binding against them. Malformed fields and dangling
 * references raise InvalidDataException. Optional fields are left out when empty on write and get
 * defaults when absent on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.BindingSystem.Internal
{
    internal static class BindingsSerializationHelper
    {
        /// <summary>
        /// Null collections are rejected up front. As a side effect, every source and target entry
        /// passed in has its ReferenceId overwritten.
        /// </summary>
        public static SerializableBindingData CreateSerializableData(ICollection<BindingEntry> bindingEntries, ICollection<SourceEntry> sourceEntries, ICollection<TargetEntry> targetEntries)
        {
            if (bindingEntries == null) throw new ArgumentNullException(nameof(bindingEntries));
            if (sourceEntries == null) throw new ArgumentNullException(nameof(sourceEntries));
            if (targetEntries == null) throw new ArgumentNullException(nameof(targetEntries));

            return CreateSerializableDataCore(bindingEntries, sourceEntries, targetEntries);
        }

        private static SerializableBindingData CreateSerializableDataCore(ICollection<BindingEntry> bindingEntries, ICollection<SourceEntry> sourceEntries, ICollection<TargetEntry> targetEntries)
        {
            // Sources and targets must be numbered before AddBindingData runs, because each
            // binding record is written from the ReferenceId values those two steps assign.
            // Swapping the order would write stale or default numbers.
            var result = new SerializableBindingData();
            AddSourceEntries(sourceEntries, result);
            AddTargetEntries(targetEntries, result);
            AddBindingData(bindingEntries, result);
            return result;
        }

        private static void AddSourceEntries(ICollection<SourceEntry> sourceEntries, SerializableBindingData serializableData)
        {
            // Numbers follow the collection's enumeration order from 0: sources A, B, C become 0,
            // 1 and 2, and a binding reading B and C later writes its Sources as 1 and 2 joined by
            // a comma.
            var index = 0;
            foreach (var source in sourceEntries)
            {
                source.ReferenceId = index++;
                serializableData.Sources.Add(CreateSourceData(source));
            }
        }

        private static object CreateSourceData(SourceEntry source)
        {
            // ObjectType, ReferenceId and ObjectFullName are always written. SubType, ObjectId,
            // ParentIds, ScreenId and PropertyFullName are added only when present or non-empty,
            // and IsPropertyUndefined only when true; the reader treats an absent key as null,
            // missing or false.
            var result = new Dictionary<string, object?>();
            result.Add(nameof(SourceEntry.ObjectType), source.ObjectType);

            if (source.SubType?.Length > 0)
                result.Add(nameof(SourceEntry.SubType), source.SubType);

            result.Add(nameof(SourceEntry.ReferenceId), source.ReferenceId);

            if (source.ObjectId.HasValue)
                result.Add(nameof(SourceEntry.ObjectId), source.ObjectId);

            if (source.ParentIds.Count > 0)
                result.Add(nameof(SourceEntry.ParentIds), Utils.ConvertIdsToDbString(source.ParentIds));

            if (source.ScreenId.HasValue)
                result.Add(nameof(SourceEntry.ScreenId), source.ScreenId);

            result.Add(nameof(SourceEntry.ObjectFullName), source.ObjectFullName);

            if (source.PropertyFullName?.Length > 0)
                result.Add(nameof(SourceEntry.PropertyFullName), source.PropertyFullName);

            if (source.IsPropertyUndefined)
                result.Add(nameof(SourceEntry.IsPropertyUndefined), source.IsPropertyUndefined);

            return result;
        }

        private static void AddTargetEntries(ICollection<TargetEntry> targetEntries, SerializableBindingData serializableData)
        {
            var index = 0;
            foreach (var target in targetEntries)
            {
                target.ReferenceId = index++;
                serializableData.Targets.Add(CreateTargetData(target));
            }
        }

        private static object CreateTargetData(TargetEntry target)
        {
            // Same layout as a source record without the property fields, except that ObjectId is
            // always written, because a target's ObjectId is not nullable and the reader requires
            // it.
            var result = new Dictionary<string, object?>();
            result.Add(nameof(TargetEntry.ObjectType), target.ObjectType);

            if (target.SubType?.Length > 0)
                result.Add(nameof(TargetEntry.SubType), target.SubType);

            result.Add(nameof(TargetEntry.ReferenceId), target.ReferenceId);

            result.Add(nameof(TargetEntry.ObjectId), target.ObjectId);

            if (target.ParentIds.Count > 0)
                result.Add(nameof(TargetEntry.ParentIds), Utils.ConvertIdsToDbString(target.ParentIds));

            if (target.ScreenId.HasValue)
                result.Add(nameof(TargetEntry.ScreenId), target.ScreenId);

            result.Add(nameof(TargetEntry.ObjectFullName), target.ObjectFullName);

            return result;
        }

        private static void AddBindingData(ICollection<BindingEntry> bindingEntries, SerializableBindingData serializableData)
        {
            serializableData.Bindings.AddRange(bindingEntries.Select(CreateBindingData));
        }

        private static object CreateBindingData(BindingEntry bindingEntry)
        {
            // The target is stored as its ReferenceId and the sources as their ReferenceIds joined
            // with commas. ConverterId and ConverterName are written even when null, and the
            // binding Id is not written at all.
            return new Dictionary<string, object?>
            {
                { nameof(BindingEntry.Type), bindingEntry.Type },
                { nameof(BindingEntry.Mode), bindingEntry.Mode },
                { nameof(BindingEntry.BindingText), bindingEntry.BindingText },
                { nameof(BindingEntry.ConverterId), bindingEntry.ConverterId },
                { nameof(BindingEntry.ConverterName), bindingEntry.ConverterName },
                { nameof(BindingEntry.Target), bindingEntry.Target.ReferenceId},
                { nameof(BindingEntry.TargetProperty), bindingEntry.TargetProperty },
                { nameof(BindingEntry.Sources), string.Join(",", bindingEntry.Sources.Select(s => PrimitiveValueConverter.ConvertToString(s.ReferenceId))) }
            };
        }

        /// <summary>
        /// The root must be a string-keyed dictionary. An empty one yields an empty collection,
        /// while a non-empty one must carry all three lists.
        /// </summary>
        public static IndexedBindingCollection CreateCollectionFromData(object? deserializeData)
        {
            if (deserializeData == null) throw new ArgumentNullException(nameof(deserializeData));

            if (!(deserializeData is IDictionary<string, object?> data))
                throw new InvalidDataException("Invalid binding data.");

            if (data.Count == 0)
                return new IndexedBindingCollection();

            return CreateCollectionFromDataCore(data);
        }

        private static IndexedBindingCollection CreateCollectionFromDataCore(IDictionary<string, object?> data)
        {
            // Each list is looked up under the SerializableBindingData property name it was
            // written with; a missing key or a value that is not an IList fails here.
            var srcData = data.GetValueOrDefault(nameof(SerializableBindingData.Sources)) as IList
                ?? throw new InvalidDataException("Invalid source data.");

            var tgtData = data.GetValueOrDefault(nameof(SerializableBindingData.Targets)) as IList
                ?? throw new InvalidDataException("Invalid target data."); ;

            var bindData = data.GetValueOrDefault(nameof(SerializableBindingData.Bindings)) as IList;
            if (bindData == null) throw new InvalidDataException("Invalid binding data.");

            // Sources and targets are parsed first because binding records only hold their
            // reference numbers and are resolved against these two maps.
            var sources = ConvertToSourceEntries(srcData);
            var targets = ConvertToTargetEntries(tgtData);
            var bindings = ConvertToBindingEntries(bindData, sources, targets);

            return new IndexedBindingCollection(bindings);
        }

        private static Dictionary<int, SourceEntry> ConvertToSourceEntries(IEnumerable sources)
        {
            SourceEntry ConvertToSourceEntry(IDictionary<string, object?> data)
            {
                // A source record needs a non-empty ObjectFullName and a convertible ObjectType
                // and ReferenceId; every other field is optional.
                var objectFullName = data.GetValueOrDefault(nameof(SourceEntry.ObjectFullName)) as string;
                if (objectFullName == null) throw new InvalidDataException("Object full name is missing.");
                if (objectFullName.Length == 0) throw new InvalidDataException("Object full name is missing.");

                var objectType = ParseObjectType(data.GetValueOrDefault(nameof(SourceEntry.ObjectType)));
                var subType = data.GetValueOrDefault(nameof(SourceEntry.SubType)) as string;
                // ParseNullableGuid yields null both for an absent ObjectId and for one that does
                // not convert, rather than throwing.
                var objectId = ParseNullableGuid(data.GetValueOrDefault(nameof(SourceEntry.ObjectId)));
                var screenId = ParseNullableGuid(data.GetValueOrDefault(nameof(SourceEntry.ScreenId)));
                var parentIds = ParseIds(data.GetValueOrDefault(nameof(SourceEntry.ParentIds)));
                var propertyName = data.GetValueOrDefault(nameof(SourceEntry.PropertyFullName)) as string;
                // An absent flag means false, but a present value that does not convert to bool
                // still throws, since ParseBool runs only after TryGetValue succeeds.
                var isPropertyUndefined = data.TryGetValue(nameof(SourceEntry.IsPropertyUndefined), out var propertyUndef) && ParseBool(propertyUndef);
                var referenceId = ParseInt32(data.GetValueOrDefault(nameof(SourceEntry.ReferenceId)));

                return new SourceEntry(objectType, subType, objectId, objectFullName, propertyName, screenId, parentIds)
                {
                    IsPropertyUndefined = isPropertyUndefined,
                    ReferenceId = referenceId
                };
            }

            // Records must be string-keyed dictionaries or the cast throws. ToDictionary keyed by
            // ReferenceId throws if two records share a number.
            return sources.Cast<IDictionary<string, object?>>().Select(ConvertToSourceEntry).ToDictionary(s => s.ReferenceId);
        }

        private static Dictionary<int, TargetEntry> ConvertToTargetEntries(IEnumerable targets)
        {
            TargetEntry ConvertToTargetEntry(IDictionary<string, object?> data)
            {
                var objectFullName = data.GetValueOrDefault(nameof(TargetEntry.ObjectFullName)) as string;
                if (objectFullName == null) throw new InvalidDataException("Object full name is missing.");
                if (objectFullName.Length == 0) throw new InvalidDataException("Object full name is missing.");

                var objectType = ParseObjectType(data.GetValueOrDefault(nameof(TargetEntry.ObjectType)));
                var subType = data.GetValueOrDefault(nameof(TargetEntry.SubType)) as string;
                // Unlike a source, a target must have an ObjectId that converts to a Guid, or the
                // record is rejected.
                var objectId = ParseGuid(data.GetValueOrDefault(nameof(TargetEntry.ObjectId)));
                var screenId = ParseNullableGuid(data.GetValueOrDefault(nameof(TargetEntry.ScreenId)));
                var parentIds = ParseIds(data.GetValueOrDefault(nameof(TargetEntry.ParentIds)));
                var referenceId = ParseInt32(data.GetValueOrDefault(nameof(TargetEntry.ReferenceId)));

                return new TargetEntry(objectType, subType, objectId, objectFullName, screenId, parentIds)
                {
                    ReferenceId = referenceId
                };
            }

            return targets.Cast<IDictionary<string, object?>>().Select(ConvertToTargetEntry).ToDictionary(t => t.ReferenceId);
        }

        private static IList<BindingEntry> ConvertToBindingEntries(IEnumerable bindings, IDictionary<int, SourceEntry> sources, IDictionary<int, TargetEntry> targets)
        {
            // ToList forces every record to be parsed and resolved now, so one bad record fails
            // the whole load instead of failing later during enumeration.
            return bindings.Cast<IDictionary<string, object?>>().Select(data =>
            {
                var bindingText = data.GetValueOrDefault(nameof(BindingEntry.BindingText)) as string;
                if (bindingText == null || bindingText.Length == 0)
                    throw new InvalidDataException($"{nameof(BindingEntry.BindingText)} cannot be empty.");

                var type = ParseBindingType(data.GetValueOrDefault(nameof(BindingEntry.Type)));
                var mode = ParseBindingMode(data.GetValueOrDefault(nameof(BindingEntry.Mode)));
                var targetReferenceId = ParseInt32(data.GetValueOrDefault(nameof(BindingEntry.Target)));
                var targetProperty = data.GetValueOrDefault(nameof(BindingEntry.TargetProperty)) as string;
                if (targetProperty == null || targetProperty.Length == 0)
                    throw new InvalidDataException($"{nameof(BindingEntry.TargetProperty)} cannot be empty.");

                var converterId = ParseNullableGuid(data.GetValueOrDefault(nameof(BindingEntry.ConverterId)));
                var converterName = data.GetValueOrDefault(nameof(BindingEntry.ConverterName)) as string;

                // Sources must be a comma-separated string of integers that yields at least one
                // number; a binding with no sources is rejected.
                var sourceReferenceIds = ParseSourceReferences(data.GetValueOrDefault(nameof(BindingEntry.Sources)));
                if (sourceReferenceIds.Count == 0) throw new InvalidDataException($"Missing source references.");

                // Bindings that wrote the same target number end up pointing to the same
                // TargetEntry instance.
                if (!targets.TryGetValue(targetReferenceId, out var target)!) throw new InvalidDataException($"Missing target reference");

                // Ids are not stored, so every load creates a fresh Guid for each binding.
                var bindingEntry = new BindingEntry(Guid.NewGuid(), type, mode, bindingText, targetProperty, target)
                {
                    ConverterId = converterId,
                    ConverterName = converterName
                };
                // Sources are resolved in written order and duplicates are kept, so a Sources
                // value of "2,0" gives the entries numbered 2 then 0. An unknown number throws.
                bindingEntry.Sources.AddRange(sourceReferenceIds.Select(refId => sources.GetValueOrDefault(refId) ?? throw new InvalidDataException($"Missing source reference.")));
                return bindingEntry!;
            }).ToList();
        }

        private static IList<Guid> ParseIds(object? value)
        {
            // A missing or non-string value is passed on as null, and a null result becomes an
            // empty array, so callers always get a list.
            var ids = Utils.ConvertStringToIds(value as string);
            return ids ?? Array.Empty<Guid>();
        }

        private static int ParseInt32(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<int>(value, out var v))
                throw new InvalidDataException("Invalid value for Int32.");

            return v;
        }

        private static bool ParseBool(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<bool>(value, out var v))
                throw new InvalidDataException("Invalid value for Boolean.");

            return v;
        }

        private static Guid ParseGuid(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<Guid>(value, out var v))
                throw new InvalidDataException("Invalid value for Guid.");

            return v;
        }

        /// <summary>
        /// Used for optional Guid fields: any value that fails conversion, including an absent one,
        /// becomes null.
        /// </summary>
        private static Guid? ParseNullableGuid(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<Guid>(value, out var v))
                return null;

            return v;
        }

        private static ObjectType ParseObjectType(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<ObjectType>(value, out var v))
                throw new InvalidDataException("Invalid value for ObjectType.");

            return v;
        }

        private static BindingMode ParseBindingMode(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<BindingMode>(value, out var v))
                throw new InvalidDataException("Invalid value for BindingMode.");

            return v;
        }

        private static BindingType ParseBindingType(object? value)
        {
            if (!PrimitiveValueConverter.TryConvert<BindingType>(value, out var v))
                throw new InvalidDataException("Invalid value for BindingType.");

            return v;
        }

        private static IList<int> ParseSourceReferences(object? value)
        {
            // The value must be a string, and each comma-separated piece must convert to an int;
            // otherwise the whole binding record is rejected.
            if (!(value is string s)) throw new InvalidDataException("Invalid value for Source References.");
            return PropertyExtensions.EnumerateSubstring(s, ',', true).Select(v =>
            {
                if (PrimitiveValueConverter.TryConvert<int>(v, out var n)) return n;
                throw new InvalidDataException("Invalid value for Source References.");
            }).ToList();
        }
    }
}
