/*
 * Backs SQLite custom SQL functions used from Entity Framework Core queries. Each public
 * DbFunctions extension only throws when run in .NET. Its internal Object[] overload is the code
 * SQLite runs once RegisterFunctions has attached it to a connection. The internal overloads check
 * their argument count, coerce loosely typed SQLite values, and hand off to localization,
 * validation formatting, binding lookup and pattern matching services. Binding lookups need
 * per-thread store context: SetCurrentStore must run on the thread executing the query, and
 * ResetCurrentStore afterwards with the id it returned. ContainsAnyId needs a session from
 * InitializeContainsAnyIdFunc, whose id is passed into the query and which is disposed when done.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace Domain.Core.Internals
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public static class DbFunctionsExtensions
    {
        /// <summary>
        /// Keyed by managed thread id, so a store set on one thread is seen only by function calls
        /// running on that same thread; GetBinding returns null when the calling thread has no
        /// entry.
        /// </summary>
        [SuppressMessage("ReSharper", "MemberHidesStaticFromOuterClass")]
        private static readonly ConcurrentDictionary<int, StoreInfo> CurrentStorePerThread = new ConcurrentDictionary<int, StoreInfo>();

        /// <summary>
        /// Built with nameof, so each entry always matches the spelling of the method it refers to,
        /// which is also the spelling RegisterFunctions uses for the SQL name.
        /// </summary>
        public static IReadOnlyCollection<string> CustomFunctions { get; } = new[] { nameof(TextPart), nameof(NumPart), nameof(ContainsAnyId), nameof(Localize), nameof(LocalizeConverter), nameof(ToGuid), nameof(FormatErrorObjectName), nameof(FormatErrorPropertyName), nameof(GetBindingSourceId), nameof(GetBindingSourceName), nameof(GetBindingId), nameof(LikeBindingSource), nameof(LikeEx), nameof(LikeCaseSensitive), nameof(FromUnixTime), nameof(FormatObjectType), nameof(FormatDateTime) };

        /// <summary>
        /// Resolved lazily from DomainServiceProvider on first use by LocalizeInternal, Localize,
        /// LocalizeConverter or FormatObjectType, then reused for every later call.
        /// </summary>
        private static ILocalizationProvider _localizationProvider;
        /// <summary>
        /// Resolved lazily on the first binding lookup in GetBinding and reused for all later
        /// lookups.
        /// </summary>
        private static IBindingQueryProviderSource _bindingQueryProviderSource;

        /// <summary>
        /// Expected argument counts used by the arity checks in the Object[] overloads.
        /// </summary>
        private const Int32 One = 1;
        private const Int32 Two = 2;
        private const Int32 Three = 3;
        private const Int32 Four = 4;
        /// <summary>
        /// Length of a Guid in its hyphenated 36-character text form; ContainsAnyIdCore uses it to
        /// recognise a single id, EnumerateIds to slice delimited lists, and ToGuid to decide
        /// whether to attempt a conversion at all.
        /// </summary>
        private const int GuidLength = 36;

        private const string Error = "This method is for use with Entity Framework Core only.";

        [ExcludeFromCodeCoverage]
        internal static void RegisterFunctions(this SqliteConnection connection)
        {
            connection.CreateFunction<String>(nameof(TextPart), TextPart);
            connection.CreateFunction<Double>(nameof(NumPart), NumPart);
            connection.CreateFunction<Boolean>(nameof(ContainsAnyId), ContainsAnyId);
            connection.CreateFunction<String>(nameof(Localize), Localize);
            connection.CreateFunction<String>(nameof(LocalizeConverter), LocalizeConverter);
            connection.CreateFunction<Guid?>(nameof(ToGuid), ToGuid);
            connection.CreateFunction<String>(nameof(FormatErrorObjectName), FormatErrorObjectName);
            connection.CreateFunction<String>(nameof(FormatErrorPropertyName), FormatErrorPropertyName);
            connection.CreateFunction<String>(nameof(GetBindingSourceName), GetBindingSourceName);
            connection.CreateFunction<String>(nameof(GetBindingSourceId), GetBindingSourceId);
            connection.CreateFunction<String>(nameof(GetBindingId), GetBindingId);
            connection.CreateFunction<Boolean>(nameof(LikeEx), LikeEx);
            connection.CreateFunction<Boolean>(nameof(LikeCaseSensitive), LikeCaseSensitive);

            connection.CreateFunction<String>(nameof(FromUnixTime), FromUnixTime);

            connection.CreateFunction<String>(nameof(FormatObjectType), FormatObjectType);
            connection.CreateFunction<Object>(nameof(FormatDateTime), FormatDateTime);
        }

        /// <summary>
        /// Records the store for the calling thread, replacing any earlier entry for that thread,
        /// and returns the thread id as a session id; pass that id to ResetCurrentStore when the
        /// work ends. A null store throws before anything is recorded.
        /// </summary>
        public static Int32 SetCurrentStore(this StoreInfo storeInfo)
        {
            var sessionId = Environment.CurrentManagedThreadId;
            CurrentStorePerThread[sessionId] = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            return sessionId;
        }

        public static void ResetCurrentStore(Int32 sessionId)
        {
            // Removing an id that is not present is a no-op, so a repeated reset does not throw.
            CurrentStorePerThread.TryRemove(sessionId, out var _);
        }

        /// <summary>
        /// Placeholder that only lets the function appear in LINQ queries; executing it in .NET
        /// always throws, and the same holds for every public DbFunctions overload below.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static Double NumPart(this DbFunctions a, String str)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static Double NumPart(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(args));
            }
            return PrimitiveValueConverter.ConvertToString(args[0]).NumericPart();
        }

        [ExcludeFromCodeCoverage]
        public static String TextPart(this DbFunctions a, String str)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String TextPart(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(args));
            }
            //We do not want to use DbFunctionForObject because the result would require cast (which does not work for text)
            return PrimitiveValueConverter.ConvertToString(args[0]).TextPart();
        }

        [ExcludeFromCodeCoverage]
        public static Boolean ContainsAnyId(this DbFunctions a, Int64 sessionId, String delimitedIds)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        /// <summary>
        /// Expects the session id first and the delimited id text second.
        /// </summary>
        [DbFunction]
        internal static Boolean ContainsAnyId(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != Two)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            Int64 sessionId;
            // The session id may arrive as either Int64 or Int32; any other type, including null,
            // throws instead of matching nothing.
            switch (args[0])
            {
                case Int64 id:
                    sessionId = id;
                    break;
                case Int32 id:
                    sessionId = id;
                    break;
                default:
                    throw Exceptions.ArgumentInvalid(nameof(args), "Invalid Session Id");
            }
            // A second argument that is not a string becomes null here and ContainsAnyIdCore then
            // returns false.
            return ContainsAnyIdCore(sessionId, args[1] as String);
        }

        private static Boolean ContainsAnyIdCore(Int64 sessionId, String delimitedIds)
        {
            // Empty text returns false before the session is looked up, so an unknown session only
            // throws when there are ids to check.
            if (String.IsNullOrEmpty(delimitedIds))
            {
                return false;
            }

            // Throws if the session was never initialized or has already been disposed.
            var idsToCheck = ContainsAnyIdImplementer.GetIdsFromSession(sessionId);

            if (delimitedIds.Length == GuidLength)
            {
                //common scenario, only one id
                return idsToCheck.Contains(delimitedIds);
            }

            // Otherwise the text is split into fixed-width ids, and Any stops at the first id
            // found in the session set.
            return EnumerateIds(delimitedIds).Any(idsToCheck.Contains);
        }

        /// <summary>
        /// Reads 36-character ids separated by exactly one character, whatever that character is.
        /// For a 73-character string, idx 0 yields characters 0 to 35, idx 37 yields 37 to 72
        /// because 37 + 36 = 73 still fits, and idx 74 ends the loop; a trailing piece shorter than
        /// 36 characters is never yielded.
        /// </summary>
        private static IEnumerable<String> EnumerateIds(String ids)
        {
            for (var idx = 0; idx + GuidLength <= ids.Length; idx += GuidLength + 1)
            {
                yield return ids.Substring(idx, GuidLength);
            }
        }

        /// <summary>
        /// Creates a session holding the ids; the caller passes its SessionId as the first
        /// ContainsAnyId argument in the query and disposes the session afterwards so the set is
        /// released.
        /// </summary>
        public static ISessionFunction InitializeContainsAnyIdFunc(this DbFunctions a, ICollection<Guid> idsToCheck)
        {
            return ContainsAnyIdImplementer.Initialize(idsToCheck);
        }

        [ExcludeFromCodeCoverage]
        public static Guid? ToGuid(this DbFunctions a, String str)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static Guid? ToGuid(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            return ToGuid(args[0]);
        }

        /// <summary>
        /// Only a 36-character string is tried: one that fails conversion yields Guid.Empty rather
        /// than null, while any other length or a non-string value yields null.
        /// </summary>
        private static Guid? ToGuid(Object arg)
        {
            if (arg is String str
                && str.Length == GuidLength)
            {
                return PrimitiveValueConverter.TryConvert(str, out Guid guid)
                    ? guid
                    : Guid.Empty;
            }

            return null;
        }


        [ExcludeFromCodeCoverage]
        public static String FormatErrorPropertyName(this DbFunctions a, String objectType, String objectName, string propertyName)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String FormatErrorPropertyName(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != Three)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            var propertyName = args[0] as String;
            var objectTypeString = args[1]?.ToString();
            var id = args[2] as String;

            if (String.IsNullOrEmpty(objectTypeString) || String.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }

            if (!objectTypeString.TryParseToEnum(out ObjectType objectType))
            {
                return propertyName;
            }

            //range error is formatted same as message
            if (objectType == ObjectType.Range)
            {
                return ConverterHelper.FormatRangePropertyName(propertyName, true);
            }

            if (objectType == ObjectType.Equipment)
            {
                return SystemArchitecture.SystemArchitectureHelper.FormatEquipmentPropertyNames(propertyName);
            }

            // Only a property name in 36-character Guid form is treated as a target id and
            // formatted; any other name falls through and is returned as is.
            var guid = ToGuid(propertyName); //targetId
            if (guid != null)
            {
                return ValidationSystem.ValidationDataFormatterContext.Current.FormatPropertyName(objectType, id, guid.Value, propertyName);
            }

            return propertyName;
        }

        [ExcludeFromCodeCoverage]
        public static String FormatErrorObjectName(this DbFunctions a, String objectType, String objectName, String screenId, String propertyName)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String FormatErrorObjectName(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != Four)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            var objectName = args[0] as String;
            var objectTypeString = args[1]?.ToString();
            var id = args[2] as String;
            var id2 = args[3] as String;

            if (String.IsNullOrEmpty(objectTypeString))
            {
                return objectName;
            }

            if (!objectTypeString.TryParseToEnum(out ObjectType objectType))
            {
                return objectName;
            }

            var guid = ToGuid(id);
            var guid2 = ToGuid(id2);
            var description = ValidationSystem.ValidationDataFormatterContext.Current.FormatObjectName(objectType, objectName, guid, guid2);
            return description;
        }


        /// <summary>
        /// Do not use directly. If possible, leverage DbFunctions.Localize().
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static String Localize(this DbFunctions a, String str)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        /// <summary>
        /// In-process helper sharing the lazily cached provider; it forwards the key and format
        /// arguments directly, with no deserialization.
        /// </summary>
        internal static String LocalizeInternal(String key, params Object[] args)
        {
            if (_localizationProvider == null)
            {
                _localizationProvider = DomainServiceProvider.Instance.GetService<ILocalizationProvider>();
            }

            return _localizationProvider.GetLocalizedString(key, args);
        }

        [DbFunction]
        internal static String Localize(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(args));
            }

            var key = args[0]?.ToString();
            if (String.IsNullOrEmpty(key))
            {
                return String.Empty;
            }

            if (_localizationProvider == null)
            {
                _localizationProvider = DomainServiceProvider.Instance.GetService<ILocalizationProvider>();
            }

            IList<Object> arguments = null;
            if (args.Length > 1
                && args[1] != null)
            {
                //NOTE: There is a limitation to the Deserializer so the parameters are stored in an odd position
                if (Serializer.Deserialize(args[1].ToString()) is Dictionary<String, Object> paramDict
                    && paramDict.TryGetValue("Parameters", out var parameterValue))
                {
                    // A list value is used as the whole argument list; any other value is wrapped
                    // in a one-element list so a lone parameter still reaches the formatter.
                    // Without a Parameters entry the key is localized with no arguments.
                    arguments = parameterValue is IList<Object> parameterList
                        ? parameterList
                        : new List<Object> { parameterValue };
                }
            }

            return _localizationProvider.GetLocalizedString(key, arguments?.ToArray()) ?? String.Empty;
        }

        [DbFunction]
        internal static String LocalizeConverter(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(args));
            }

            var key = args[0]?.ToString();
            if (String.IsNullOrEmpty(key))
            {
                return String.Empty;
            }

            if (_localizationProvider == null)
            {
                _localizationProvider = DomainServiceProvider.Instance.GetService<ILocalizationProvider>();
            }

            var makerKey = "PI_" + key.ToUpperInvariant();
            return _localizationProvider.GetLocalizedString(makerKey, null, "Bellero.PropertyInspector.Localization") ?? String.Empty;
        }

        [ExcludeFromCodeCoverage]
        public static String GetBindingSourceName(this DbFunctions a, Guid targetId, String propertyName, ObjectType sourceType)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String GetBindingSourceName(Object[] args)
        {
            var binding = GetBinding(args, out var sourceType);
            if (binding == null)
            {
                return null;
            }
            if (binding.Type == BindingType.Custom)
            {
                return binding.BindingText;
            }
            var bindingSource = binding.BindingSources.FirstOrDefault(bs => bs.ObjectType.ToString() == sourceType);
            return bindingSource?.ObjectFullName;
        }

        [ExcludeFromCodeCoverage]
        public static String GetBindingSourceId(this DbFunctions a, Guid targetId, String propertyName, ObjectType sourceType)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String GetBindingSourceId(Object[] args)
        {
            var binding = GetBinding(args, out var sourceType);
            var bindingSource = binding?.BindingSources.FirstOrDefault(bs => bs.ObjectType.ToString() == sourceType);
            return bindingSource?.ObjectId?.ToDbString();
        }

        [ExcludeFromCodeCoverage]
        public static String GetBindingId(this DbFunctions a, Guid targetId, String propertyName, ObjectType sourceType)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String GetBindingId(Object[] args)
        {
            var binding = GetBinding(args, out _);
            return binding?.Id.ToDbString();
        }

        /// <summary>
        /// Throws only for a null array or a count other than three; every other unusable input,
        /// including no store for the current thread, returns null so the SQL function yields NULL.
        /// sourceType is cleared first so it is defined on every early return, then holds the third
        /// argument.
        /// </summary>
        private static IBindingFilter GetBinding(Object[] args, out String sourceType)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != Three)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }
            sourceType = null;
            if (!PrimitiveValueConverter.TryConvert(args[0], out Guid targetId))
            {
                return null;
            }
            if (!(args[1] is String propertyName) || String.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            sourceType = args[2] as String;
            if (String.IsNullOrEmpty(sourceType))
            {
                return null;
            }
            // The store comes from SetCurrentStore on this same thread; a query run on another
            // thread finds nothing and gets null.
            if (!CurrentStorePerThread.TryGetValue(Environment.CurrentManagedThreadId, out var store))
            {
                return null;
            }
            if (_bindingQueryProviderSource == null)
            {
                _bindingQueryProviderSource = DomainServiceProvider.Instance.GetService<IBindingQueryProviderSource>();
            }
            return _bindingQueryProviderSource.GetProvider(store).GetByTargetIdInternal(targetId, propertyName);
        }

        [ExcludeFromCodeCoverage]
        public static Boolean LikeEx(this DbFunctions a, String text, String pattern)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [ExcludeFromCodeCoverage]
        [DbFunction]
        internal static Boolean LikeEx(Object[] args)
        {
            return LikeCoreEx(args, false);
        }

        [ExcludeFromCodeCoverage]
        public static Boolean LikeCaseSensitive(this DbFunctions a, String text, String pattern)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [ExcludeFromCodeCoverage]
        [DbFunction]
        internal static Boolean LikeCaseSensitive(Object[] args)
        {
            return LikeCoreEx(args, true);
        }

        /// <summary>
        /// Two nulls count as a match and a single null as a mismatch. Values that are not strings,
        /// such as numbers, become null through as String rather than being converted, so they only
        /// ever match a null pattern.
        /// </summary>
        private static Boolean LikeCoreEx(Object[] args, bool isCaseSensitive)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != Two)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            //Do not use convert method
            var text = args[0] as String;
            var pattern = args[1] as String;
            if (text == null && pattern == null)
            {
                return true;
            }
            if (text == null || pattern == null)
            {
                return false;
            }
            return OperatorExtensions.Like(text, pattern, isCaseSensitive);
        }

        [ExcludeFromCodeCoverage]
        public static Boolean LikeBindingSource(this DbFunctions a, ObjectType objectType, String objectName, String propertyName, String searchText, Boolean wildChar, bool isCaseSensitive)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [ExcludeFromCodeCoverage]
        public static String FromUnixTime(this DbFunctions a, UInt32 value)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [ExcludeFromCodeCoverage]
        [DbFunction]
        // We need to support this function because the web server may connect to different time zone databases
        internal static String FromUnixTime(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            //We do not want to use DbFunctionForObject because the result would require cast (which does not work for date)
            var seconds = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            if (String.IsNullOrEmpty(seconds))
            {
                return String.Empty;
            }
            var dateTimeUnSpecified = UnixTime.FromUnixUtcTime(UInt32.Parse(seconds, CultureInfo.InvariantCulture));
            var dateOnly = dateTimeUnSpecified.Date;
            return dateOnly.ToString("d", CultureInfo.InvariantCulture);
        }

        [ExcludeFromCodeCoverage]
        public static Object FormatDateTime(this DbFunctions a, Object value)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [ExcludeFromCodeCoverage]
        [DbFunction]
        // Assuming that the data source knows what it is doing
        internal static Object FormatDateTime(Object[] args)
        {
            const string format = "MM/dd/yyyy hh:mm tt";
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            if (PrimitiveValueConverter.TryConvert(args[0], out DateTime time))
            {
                return time.ToString(format, CultureInfo.InvariantCulture);
            }
            return args[0];
        }

        [ExcludeFromCodeCoverage]
        public static String FormatObjectType(this DbFunctions a, String objectType)
        {
            throw Exceptions.InvalidOperation(Error);
        }

        [DbFunction]
        internal static String FormatObjectType(Object[] args)
        {
            if (args == null)
            {
                throw Exceptions.ArgumentNull(nameof(args));
            }
            if (args.Length != One)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(args));
            }

            var objectType = args[0]?.ToString();
            if (String.IsNullOrEmpty(objectType))
            {
                return objectType;
            }

            if (objectType == ObjectType.Block.ToString() && ScriptModeConfiguration.IsTextScriptMode)
            {
                objectType = "Script";
            }

            if (_localizationProvider == null)
            {
                _localizationProvider = DomainServiceProvider.Instance.GetService<ILocalizationProvider>();
            }

            return _localizationProvider.GetLocalizedObjectType(objectType);
        }

        /// <summary>
        /// Keeps one id set per query session in a static map, so SQL only has to pass a numeric
        /// session id and ContainsAnyId can still reach the set.
        /// </summary>
        sealed class ContainsAnyIdImplementer : ISessionFunction
        {
            /// <summary>
            /// Starts at Int64.MinValue and is incremented before use, so the first session id is
            /// Int64.MinValue + 1; Interlocked keeps ids distinct across threads.
            /// </summary>
            private static Int64 _sessionIdCounter = Int64.MinValue;

            private static readonly ConcurrentDictionary<Int64, ContainsAnyIdImplementer> Sessions = new ConcurrentDictionary<Int64, ContainsAnyIdImplementer>();

            public Int64 SessionId { get; }

            [SuppressMessage("ReSharper", "CollectionNeverQueried.Local")]
            private readonly HashSet<String> _idsToCheck;

            private ContainsAnyIdImplementer(Int64 sessionId, ICollection<Guid> idsToCheck)
            {
                SessionId = sessionId;
                // Ids are stored in Guid text form and compared ignoring case, so either upper- or
                // lower-case Guid text from the database matches.
                _idsToCheck = idsToCheck.Select(id => id.ToString()).ToHashedSet(StringComparer.OrdinalIgnoreCase);
            }

            public static ISessionFunction Initialize(ICollection<Guid> idsToCheck)
            {
                var sessionId = Interlocked.Increment(ref _sessionIdCounter);

                var container = new ContainsAnyIdImplementer(sessionId, idsToCheck);
                Sessions.TryAdd(sessionId, container);
                return container;
            }

            public static ICollection<String> GetIdsFromSession(Int64 sessionId)
            {
                if (Sessions.TryGetValue(sessionId, out var instance))
                {
                    return instance._idsToCheck;
                }
                throw Exceptions.InvalidOperation("Session not initialized. Initialized session by calling DbFunctions.Initialize.");
            }

            /// <summary>
            /// Unregisters the session; later ContainsAnyId calls with this id throw in
            /// GetIdsFromSession.
            /// </summary>
            public void Dispose()
            {
                Sessions.TryRemove(SessionId, out var _);
            }
        }
    }
}
