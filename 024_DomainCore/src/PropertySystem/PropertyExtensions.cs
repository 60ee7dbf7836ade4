using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem {
    public static class PropertyExtensions {
        public const String ParentTypePropertyName = "@ParentType";
        public const String IgnoreValidation = "@IgnoreValidation";
        public const String IgnoreNameValidation = "@IgnoreNameValidation";
        public const String IgnoreFromAvailableList = "@IgnoreFromAvailableList";
        public const String ObjectMetadata = "@ObjectMetadata";

        /// <summary>
        /// When used as a value for a property (e.g. Target), it signifies the property to be absolute. e.g. "$Device".
        /// When used at and of a property (e.g. screen's CommandChannel property), it signifies a global property in the screen object. e.g. "$Screen.CommandChannel".$Alarm, "$Graphic.Left"
        /// When used to identify the source of a binding e.g. "$Device.DeviceIdentifier"
        /// </summary>
        public const String GlobalPropertyIdentifier = "$";

        public const Char PropertySeparator = '.';

        /// <summary>
        /// This is used by the designer to provide more relevant properties inside a parent.
        /// For example for a rectangle, Border.Left is a valid property target for $Self while $Graphic.Left
        /// is not.
        /// </summary>
        public const String SelfPropertyIdentifier = "$Self.";

        // Global identifiers. Any changes here needs to be handled in TextExpression
        public const String AlarmIdentifier = "$Alarm";
        public const String AlarmGroupIdentifier = "$AlarmGroup";
        public const String AllAlarmIdentifier = "$AllAlarm";
        public const String SystemErrorGroupIdentifier = "$SystemErrorGroup";
        public const String OperationLogIdentifier = "$OperationLog";
        public const String RecipeControlIdentifier = "$RecipeControl";
        public const String IngredientIdentifier = "$Ingredient";
        public const String LocalVariableIdentifier = "$Local";
        public const String GraphicObjectIdentifier = "$GraphicObject";
        public const String ScreenObjectIdentifier = "$Screen";
        public const String DeviceIdentifier = "$Device";
        public const String TargetIdentifier = "$Target";
        public const String UserManagementIdentifier = "$UserManagement";
        public const String DataLoggingIdentifier = "$DataLogging";

        /// <summary>
        /// This is used for property names used by a designer to offer a wider range of properties than available.
        /// For example, Available columns is a set of columns (properties) that can be added in place of current columns.
        /// This list does not reflect the current set of columns, rather the set of columns that can be added.
        /// </summary>
        public const String AvailableColumnsPrefix = "$Available";

        /// <summary>
        /// Global ID used to represent all devices. e.g. $Device.$Any.CommandChannel
        /// </summary>
        public const String DeviceIdentifierWithAny = "$Device." + AnyIdentifier;
        public const String AnyIdentifier = "$Any";

        public const String NameProperty = "Name";
        public const String Type = "Type";
        public const String SubType = "SubType";

        /// <summary>
        /// Marks an indirect (computed) array index in a path; it is treated as an element access
        /// when joining names.
        /// </summary>
        public static readonly Char ArrayIndirectChar = '\uFFFF';

        public static readonly String ArrayIndirectString = ArrayIndirectChar.ToString();

        /// <summary>
        /// Gets a read-only dictionary for global identifier to corresponding target object type mapping.
        /// </summary>
        internal static readonly IReadOnlyDictionary<String, ObjectType> GlobalSourceIdentifiers = new ReadOnlyDictionary<String, ObjectType>( new Dictionary<String, ObjectType>( StringComparer.OrdinalIgnoreCase ) {
            { "$AllAlarm.", ObjectType.AllAlarm },
            { "$RecipeControl.", ObjectType.RecipeControl },
            { "$Target.", ObjectType.Target },
            { "$UserManagement.", ObjectType.UserSetting },
        } );

        /// <summary>
        /// Gets a read-only dictionary for object type to global identifier mapping.
        /// </summary>
        internal static readonly IReadOnlyDictionary<ObjectType, String> ObjectTypeIdentifierMap =
            new ReadOnlyDictionary<ObjectType, String>( GlobalSourceIdentifiers.ToDictionary( x => x.Value, x => x.Key ) );

        /// <summary>
        /// Gets a value indicating whether the property can be a binding's target.
        /// </summary>
        public static Boolean IsBindingTarget( this PropertyDefinition definition ) {
            if ( definition == null )
                throw new ArgumentNullException( nameof( definition ) );

            return ( definition.SupportedBindingMode != BindingMode.None ) && ( definition.SupportedBindingSources.Count > 0 );
        }

        /// <summary>
        /// Combines this property name with the given child property name.
        /// </summary>
        /// <returns>
        /// The combined property name in the format Container.Child or Container[0].
        /// </returns>
        /// <param name="parentPropertyName">The name of parent property. If <see langword="null"/> or empty string, the <paramref name="childPropertyName"/> is returned.</param>
        /// <param name="childPropertyName">The child property name. If <see langword="null"/> or empty string, the <paramref name="parentPropertyName"/> is returned.</param>
        public static String AppendPropertyName( this String parentPropertyName, String childPropertyName ) {
            if ( String.IsNullOrEmpty( parentPropertyName ) )
                return childPropertyName;

            if ( String.IsNullOrEmpty( childPropertyName ) )
                return parentPropertyName;

            // Index strings such as "2" or "1,3" become bracketed, e.g. "Items" + "2" gives
            // "Items[2]" instead of "Items.2".
            if ( IsArrayElementAccessString( childPropertyName ) )
                return parentPropertyName + "[" + childPropertyName + "]";

            return parentPropertyName + "." + childPropertyName;
        }

        /// <summary>
        /// Combines the specified list item index with this property name.
        /// </summary>
        /// <returns>
        /// The combined property name in the format Property[ 2 ].
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="parentPropertyName"/> is <see langword="null"/>.</exception>
        public static String AppendPropertyName( this String parentPropertyName, Int32 index ) {
            if ( parentPropertyName == null )
                throw new ArgumentNullException( nameof( parentPropertyName ) );

            // Invariant formatting keeps the index digits independent of the current culture.
            return parentPropertyName + "[" + index.ToString( NumberFormatInfo.InvariantInfo ) + "]";
        }

        /// <summary>
        /// Joins all names in the array into a single string.
        /// </summary>
        public static String JoinPropertyNames( params String[] propertyNames ) => propertyNames.CombinePropertyNames();

        /// <summary>
        /// Joins all names in the array into a single string.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="propertyNames"/> is <see langword="null"/>.</exception>
        public static String CombinePropertyNames( this String[] propertyNames ) {
            if ( propertyNames == null )
                throw new ArgumentNullException( nameof( propertyNames ) );

            return CombinePropertyNames( propertyNames, 0, propertyNames.Length );
        }

        /// <summary>
        /// Joins all names in the array starting from startIndex into a single string.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="propertyNames"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="startIndex"/> is outside the range 0 and the <paramref name="propertyNames"/> array length.</exception>
        public static String CombinePropertyNames( this String[] propertyNames, Int32 startIndex ) {
            if ( propertyNames == null )
                throw new ArgumentNullException( nameof( propertyNames ) );

            return CombinePropertyNames( propertyNames, startIndex, propertyNames.Length - startIndex );
        }

        /// <summary>
        /// Joins all names in the array starting from startIndex with the given number of elements into a single string.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="propertyNames"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="startIndex"/> is outside the zero and the <paramref name="propertyNames"/> array length; or the <paramref name="length"/> is too large.</exception>
        public static String CombinePropertyNames( this String[] propertyNames, Int32 startIndex, Int32 length ) {
            if ( propertyNames == null )
                throw new ArgumentNullException( nameof( propertyNames ) );

            // An empty array yields an empty string before range checks, so any startIndex is
            // accepted there.
            if ( propertyNames.Length == 0 )
                return String.Empty;

            var arrayLength = propertyNames.Length;
            if ( ( startIndex < 0 ) || ( startIndex >= arrayLength ) )
                throw new ArgumentOutOfRangeException( nameof( startIndex ) );

            // Length is turned into an exclusive end index, e.g. startIndex 1 and length 2 on five
            // names gives end 3.
            length = startIndex + length;
            if ( length > arrayLength )
                throw new ArgumentOutOfRangeException( nameof( length ) );

            var builder = AcquireCache();
            // The first name is never bracketed, even if it looks like an index.
            builder.Append( propertyNames[startIndex] );
            for ( var index = startIndex + 1; index < length; index++ ) {
                if ( IsArrayElementAccessString( propertyNames[index] ) )
                    builder.Append( '[' ).Append( propertyNames[index] ).Append( ']' );
                else
                    builder.Append( '.' ).Append( propertyNames[index] );
            }

            // Takes the text and returns the builder to the per-thread cache for reuse.
            return GetStringAndClearCache( builder );
        }

        private static Boolean IsArrayElementAccessString( String propertyName ) {
            if ( propertyName == null )
                return false;

            // Every comma-separated part must be an integer or the indirect marker, e.g. "1,2"
            // counts as an index, "1,a" does not.
            return ( propertyName == ArrayIndirectString ) || propertyName.EnumerateSubstring( ',' ).All( s => ( s == ArrayIndirectString ) || Int32.TryParse( s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out _ ) );
        }

        /// <summary>
        /// Splits the property full name by non-empty property names.
        /// </summary>
        public static String[] SplitPropertyNames( this String propertyFullName ) {
            return propertyFullName.EnumeratePropertyNames().ToArray();
        }

        /// <summary>
        /// Enumerates all the property names from the property full name.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="propertyFullName"/> is <see langword="null"/>.</exception>
        public static IEnumerable<String> EnumeratePropertyNames( this String propertyFullName ) {
            if ( propertyFullName == null )
                throw new ArgumentNullException( nameof( propertyFullName ) );

            return EnumeratePropertyNamesCore( propertyFullName );
        }

        /// <summary>
        /// Splits on '.', ';' and bracket pairs, e.g. "A[2].B" yields "A", "2", "B"; malformed
        /// brackets stop parsing and the remaining text is returned as one trailing part.
        /// </summary>
        private static IEnumerable<String> EnumeratePropertyNamesCore( String propertyFullName ) {
            // An empty path yields a single empty name rather than nothing.
            if ( propertyFullName.Length == 0 ) {
                yield return propertyFullName;
                yield break;
            }

            var startIndex = 0;
            var beginBracketIndex = 0;
            var bracketStarted = false;
            for ( int i = 0, len = propertyFullName.Length; i < len; i++ ) {
                var ch = propertyFullName[i];
                if ( ch == '[' ) {
                    if ( bracketStarted )
                        break;

                    bracketStarted = true;
                    beginBracketIndex = i;
                } else if ( ch == ']' ) {
                    if ( !bracketStarted )
                        break;

                    bracketStarted = false;
                    var propertyNameStart = startIndex;
                    yield return propertyFullName.Substring( propertyNameStart, beginBracketIndex - propertyNameStart );
                    yield return propertyFullName.Substring( beginBracketIndex + 1, i - beginBracketIndex - 1 );

                    var currentIndex = i;
                    // Moves past the ']' so the following separator is not yielded as an empty
                    // name.
                    i = currentIndex + 1;
                    // Skip the default '.' character.
                    startIndex = i + 1;
                    // A bracket must be followed by a separator or end of text; anything else
                    // stops parsing.
                    if ( ( i < propertyFullName.Length ) && ( propertyFullName[i] != PropertySeparator ) )
                        break;
                } else if ( ( ch == PropertySeparator ) || ( ch == ';' ) ) {
                    if ( bracketStarted )
                        break;

                    yield return propertyFullName.Substring( startIndex, i - startIndex );
                    startIndex = i + 1;
                }
            }

            // A path ending in a separator yields a trailing empty name.
            if ( propertyFullName.Length - startIndex >= 0 )
                yield return propertyFullName.Substring( startIndex, propertyFullName.Length - startIndex );
        }

        /// <summary>
        /// Enumerates substring by splitting <paramref name="str"/> using the <paramref name="separator"/> as delimiter.
        /// </summary>
        public static IEnumerable<String> EnumerateSubstring( this String str, Char separator = ',', Boolean ignoreEmptyString = false ) {
            return str.EnumerateSubstring( new[] { separator }, ignoreEmptyString );
        }

        /// <summary>
        /// Determines whether the property name refers to a list element.
        /// </summary>
        public static Boolean IsListItemProperty( this String propertyName ) {
            // A path counts as a list item when any segment converts to an integer.
            if ( propertyName == null )
                return false;

            // List indexer property is represented by an integer parsable string.
            return propertyName.EnumeratePropertyNames().Any( p => PrimitiveValueConverter.TryConvert<Int32>( p, out _ ) );
        }

        /// <summary>
        /// Enumerates substring by splitting <paramref name="str"/> using the <paramref name="separator"/> as delimiter.
        /// </summary>
        public static IEnumerable<String> EnumerateSubstring( this String str, Char[] separator, Boolean ignoreEmptyString = false ) {
            if ( str == null )
                throw new ArgumentNullException( nameof( str ) );

            return EnumerateSubstringCore( str, separator, ignoreEmptyString );
        }

        private static IEnumerable<String> EnumerateSubstringCore( String str, Char[] separator, Boolean ignoreEmptyString ) {
            var beginIndex = 0;
            for ( var index = 0; index < str.Length; index++ ) {
                if ( separator.Contains( str[index] ) ) {
                    var subString = str.Substring( beginIndex, index - beginIndex );
                    if ( ( !ignoreEmptyString ) || ( subString.Length != 0 ) )
                        yield return subString;

                    beginIndex = index + 1;
                }
            }

            // Only reached when the string ends in a separator; then an empty last part is yielded
            // unless ignored.
            if ( str.Length - beginIndex < 0 )
                yield break;

            var lastSubString = str.Substring( beginIndex, str.Length - beginIndex );
            if ( ( !ignoreEmptyString ) || ( lastSubString.Length != 0 ) )
                yield return lastSubString;
        }

        /// <summary>
        /// One builder per thread, so concurrent joins never share a buffer.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _stringBuilderCache;

        private static StringBuilder AcquireCache() => ( _stringBuilderCache ?? ( _stringBuilderCache = new StringBuilder() ) ).Clear();

        private static String GetStringAndClearCache( StringBuilder sb ) {
            var str = _stringBuilderCache.ToString();
            sb.Clear();
            _stringBuilderCache = sb;
            return str;
        }
    }
}
