/*
 * Holds four fixed tables that rate how risky a binding between two PrimitiveType values is, and
 * answers lookups against them. The static constructor fills each table with (source, target)
 * entries tagged Warning or Error, passes it through AsFrozen and stores the result in a static
 * readonly field. GetErrorLevel then turns a source and a target type into a
 * BindingTypeErrorMapKey and returns the stored level, or ErrorLevel.None when the pair is not
 * listed. In every table an entry is Error exactly when String is the source or the target, and
 * Warning otherwise; no table stores None.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Keyed collection of BindingTypeErrorMap entries, each indexed by the BindingTypeErrorMapKey
    /// it carries, so GetErrorLevel yields one level per (source, target) pair. The constructor is
    /// private, so no code outside this class can create an instance. The four static fields below
    /// are the tables the static constructor builds. Picking a table is up to the caller, and the
    /// same pair can rate differently between tables. For example, SByte to Int32 has no one-way
    /// entry, which gives None, but it is Warning in the two-way table.
    /// </summary>
    internal class BindingTypeErrorMapCollection : KeyedFreezableCollection<BindingTypeErrorMapKey, BindingTypeErrorMap>, IBindingTypeErrorMap
    {
        /// <summary>
        /// 변수에서 변수로의 바인딩에서 오류가 발생하는 타입을 정의합니다.(One-Way 바인딩)
        /// </summary>
        public static readonly BindingTypeErrorMapCollection VariableToVariableOneWayMap;

        /// <summary>
        /// 변수에서 변수로의 바인딩에서 오류가 발생하는 타입을 정의합니다.(Two-Way 바인딩)
        /// </summary>
        public static readonly BindingTypeErrorMapCollection VariableToVariableTwoWayMap;

        /// <summary>
        /// 값에서 값의 범위로의 변환기에서 오류가 발생하는 타입을 정의합니다.
        /// </summary>
        public static readonly BindingTypeErrorMapCollection RangeConverterMap;

        /// <summary>
        /// Click 트리거에서 수행하는 연산에서 오류가 발생하는 타입을 정의합니다.
        /// </summary>
        public static readonly BindingTypeErrorMapCollection ClickTriggerOperationMap;

        /// <summary>
        /// The runtime runs a static constructor once, before the class is first used, so all four
        /// fields are filled before GetErrorLevel can be called on any of them. Each table follows
        /// the same three steps: create an empty instance through the private constructor, Add its
        /// entries, then store what AsFrozen returns in the readonly field. If anything here
        /// throws, the runtime reports a TypeInitializationException, and the class stays unusable
        /// for the rest of the application domain.
        /// </summary>
        static BindingTypeErrorMapCollection()
        {
            // Builder for the one-way table, which receives 187 Add calls grouped by source type.
            // The grouping only helps reading, because lookups go by key and not by position.
            // Within each group, every target is Warning except String, which is Error.
            var variableToVariableOneWayData = new BindingTypeErrorMapCollection();
            // Boolean has a single outgoing entry in the one-way table: Boolean to String, rated
            // Error. Any other Boolean source pair, such as Boolean to Int32 or Boolean to Double,
            // finds no key and falls through to None in GetErrorLevel. The two-way table rates
            // those same pairs as Warning.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.String), ErrorLevel.Error));
            // The SByte group lists Boolean, Byte, the unsigned types, Single, Double and three
            // date/time targets, all as Warning, with String as Error. SByte to Int16, Int32 and
            // Int64 do not appear, so GetErrorLevel(SByte, Int32) on this table returns None. Each
            // of those three types holds every SByte value from -128 to 127.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Double), ErrorLevel.Warning));
            // SByte to String is Error, like every entry in this table whose target is String. If
            // this level is changed, the same change is needed in the other numeric groups, or a
            // numeric-to-text binding would rate differently depending only on the numeric source
            // type.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // The Byte group lists Boolean, SByte, the signed types Int16, Int32 and Int64,
            // Single, Double and Time as Warning, and String as Error, for 9 entries. Byte to
            // UInt16, UInt32 and UInt64 are not listed, so those pairs resolve to None.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Double), ErrorLevel.Warning));
            // Byte to String follows the String rule and is Error. Byte to Byte, like every pair
            // of a type with itself, is absent from all four tables, so same-type bindings always
            // give None.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Time), ErrorLevel.Warning));
            // Int16 lists SByte and Byte, whose ranges fit inside Int16's, as Warning. It also
            // lists UInt16, UInt32 and UInt64, Boolean, the floating point types and three
            // date/time targets as Warning. Int32 and Int64 are not Int16 targets here, so
            // GetErrorLevel(Int16, Int64) returns None on this table but Warning on the two-way
            // table.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // The Int32 group has 13 entries. Every smaller integer type (SByte, Byte, Int16,
            // UInt16), the unsigned UInt32 and UInt64, Single, Double and three date/time targets
            // are Warning, and String is Error. Int32 to Int64 is not listed here, so a one-way
            // Int32 to Int64 binding rates None.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Int64 lists all 15 other types used in this table, including Int32 below and every
            // date/time type. All are Warning apart from String, so no Int64 pair in the one-way
            // table resolves to None except Int64 to Int64.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Int16), ErrorLevel.Warning));
            // Int64 to Int32 is listed as Warning, while Int32 to Int64 has no entry. A one-way
            // lookup can therefore give different levels depending on which of the two types is
            // the source.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // UInt16 lists SByte, Byte and Boolean, plus the signed Int16, Int32 and Int64, as
            // Warning. Its wider unsigned targets UInt32 and UInt64 are not listed, so
            // GetErrorLevel(UInt16, UInt32) on this table returns None. With Single, Double, Time
            // and String, the group has 10 entries.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Time), ErrorLevel.Warning));
            // UInt32 lists UInt16 and every signed integer type as Warning, but not UInt64, so
            // UInt32 to UInt64 resolves to None on this table. The group has 11 entries, with
            // String as its only Error.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Time), ErrorLevel.Warning));
            // UInt64 lists all 15 other types, each one Warning except String. Together with Int64
            // and Double, it is one of the groups that leaves only the same-type pair unrated.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Single lists every integer type, including Int64 and UInt64, as Warning, plus
            // Boolean and the four date/time targets, for 14 entries. Double is the only numeric
            // type that is not a Single target here, whereas Double to Single appears in the
            // Double group below as Warning.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Double lists all 15 other types. Every integer type and Single are Warning, the four
            // date/time targets and Boolean are Warning, and String is Error.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt64), ErrorLevel.Warning));
            // Double to Single is Warning in this table. The reverse pair, Single to Double, has
            // an entry only in the two-way table.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Single), ErrorLevel.Warning));
            // Double to String is Error, keeping the String rule for the last numeric group of
            // this table.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // With String as the source, each of the 15 other types is Error, so a String source
            // in the one-way table never yields Warning. Together with the String-target entries,
            // this makes every pair touching String an Error here.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Boolean), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.SByte), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Byte), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int16), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int32), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int64), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt16), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt32), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt64), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Single), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Double), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.DateTime), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Date), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Time), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.TimeOfDay), ErrorLevel.Error));
            // The DateTime group has 11 entries. Boolean, the integer types SByte through Int64
            // and UInt16, Single, Double and Time are Warning, and String is Error.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Time), ErrorLevel.Warning));
            // The Date group has exactly the same 11 targets and levels as the DateTime group. A
            // Date source and a DateTime source therefore give identical results for every target
            // in this table, including the same None results for unlisted targets.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Time), ErrorLevel.Warning));
            // The Time group has 13 entries. Besides Boolean, SByte, Byte, Int16, the three
            // unsigned types, Single and Double, it rates DateTime, Date and TimeOfDay as Warning,
            // and String as Error.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // TimeOfDay has the same 11 targets as DateTime and Date. Its one date/time target is
            // Time, rated Warning, and String is Error.
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableOneWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Time), ErrorLevel.Warning));
            // The builder goes to AsFrozen only after the last one-way Add, so the published field
            // sees the complete table. The field is static readonly, so no code outside this
            // constructor can point it at another table. To add an entry, insert an Add above this
            // assignment.
            VariableToVariableOneWayMap = variableToVariableOneWayData.AsFrozen();

            // The two-way table receives 226 Add calls. It contains every one-way pair at the same
            // level, plus extra pairs. A pair that gives None in the one-way table may give
            // Warning here, but no pair listed in the one-way table changes level in this one.
            var variableToVariableTwoWayData = new BindingTypeErrorMapCollection();
            // Unlike the one-way table, Boolean here has an entry for each of the 15 other types:
            // 14 as Warning and String as Error. GetErrorLevel(Boolean, Int32) therefore returns
            // Warning on this table and None on the one-way table.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // SByte now lists all 15 other types. Compared with its one-way group, the added
            // entries are Int16, Int32, Int64 and Time. This is why GetErrorLevel(SByte, Int32)
            // returns Warning here.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Int16), ErrorLevel.Warning));
            // SByte to Int32 is Warning in this table even though Int32 can hold every SByte
            // value. The one-way table leaves this pair unlisted.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.SByte, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Byte lists all 15 other types here. Compared with its one-way group, it adds UInt16,
            // UInt32, UInt64, DateTime, Date and TimeOfDay, for 15 entries in place of 9.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Byte, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Int16 adds Int32, Int64 and Time to its one-way targets and reaches all 15 other
            // types. All are Warning except String.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int16, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // The Int32 group has 14 entries, one more than its one-way group. The addition is
            // Int64, rated Warning.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Int16), ErrorLevel.Warning));
            // Int32 to Int64 gives Warning here and None in the one-way table. This is a worked
            // case of a widening integer pair that only the two-way table rates.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int32, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Int64 has the same 15 entries at the same levels as in the one-way table, so Int64
            // source lookups agree between the two tables.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Int64, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // UInt16 adds UInt32, UInt64, DateTime, Date and TimeOfDay to its one-way list,
            // covering all 15 other types. GetErrorLevel(UInt16, UInt32) therefore moves from None
            // to Warning.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // UInt32 adds UInt64 to its one-way list, for 12 entries. GetErrorLevel(UInt32,
            // UInt64) returns Warning here and None one-way.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt32, PrimitiveType.Time), ErrorLevel.Warning));
            // UInt64 has the same 15 entries at the same levels as in the one-way table.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt64, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Single adds Double, the one numeric target missing from its one-way group, and so
            // covers all 15 other types.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.UInt64), ErrorLevel.Warning));
            // Single to Double is Warning here, so in this table both directions between Single
            // and Double are Warning.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Single, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // Double has the same 15 entries at the same levels as in the one-way table.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.Time), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Double, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // String as source is Error for all 15 other types, the same as in the one-way table.
            // The two tables never differ for a String source.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Boolean), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.SByte), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Byte), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int16), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int32), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int64), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt16), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt32), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt64), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Single), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Double), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.DateTime), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Date), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Time), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.TimeOfDay), ErrorLevel.Error));
            // The DateTime group has 12 entries here. Compared with its one-way group, it adds
            // UInt64, rated Warning.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt16), ErrorLevel.Warning));
            // DateTime to UInt64 appears only in the two-way table, so a one-way lookup for the
            // same pair returns None.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Time), ErrorLevel.Warning));
            // The Date group has 12 entries. It again matches the DateTime group target for
            // target, with UInt64 added over its one-way list.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Date, PrimitiveType.Time), ErrorLevel.Warning));
            // The Time group has 14 entries. Compared with its one-way list, it adds Int64, and it
            // keeps DateTime, Date and TimeOfDay as Warning.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.DateTime), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.Date), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Time, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // The TimeOfDay group has 12 entries. Compared with its one-way list, it adds UInt64,
            // and it keeps Time as its one date/time target.
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Boolean), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.SByte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Byte), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int32), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Int64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.UInt16), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.UInt64), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Single), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Double), ErrorLevel.Warning));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.String), ErrorLevel.Error));
            variableToVariableTwoWayData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.TimeOfDay, PrimitiveType.Time), ErrorLevel.Warning));
            // This publishes the two-way table the same way as the one-way table: all Add calls
            // finish first, then AsFrozen runs and its result goes into the readonly field.
            VariableToVariableTwoWayMap = variableToVariableTwoWayData.AsFrozen();

            // The range converter table has 35 entries and is the only table that uses Decimal and
            // Enum. Apart from Boolean to String, only Decimal, String and DateTime appear as
            // sources. A lookup with any other source, such as GetErrorLevel(Int32, Double),
            // returns None on this table.
            var rangeConverterData = new BindingTypeErrorMapCollection();
            // Boolean to String is the only Boolean entry in this table. It is Error by the same
            // String rule as in the variable tables.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.String), ErrorLevel.Error));
            // Decimal as source has five entries. String is Error, and the four date/time targets
            // below are Warning. Decimal to any integer, floating point or Boolean type has no
            // entry and returns None.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Decimal, PrimitiveType.String), ErrorLevel.Error));
            // Decimal to DateTime is Warning. Decimal to Date, Time and TimeOfDay follow at the
            // same level.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Decimal, PrimitiveType.DateTime), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Decimal, PrimitiveType.Date), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Decimal, PrimitiveType.Time), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Decimal, PrimitiveType.TimeOfDay), ErrorLevel.Warning));
            // String as source is Error for the 15 types the variable tables use, plus Enum at the
            // end of this group, for 16 entries.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Boolean), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.SByte), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Byte), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int16), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int32), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int64), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt16), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt32), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt64), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Single), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Double), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.DateTime), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Date), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Time), ErrorLevel.Error));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.TimeOfDay), ErrorLevel.Error));
            // String to Enum is Error, keeping the rule that any pair touching String is Error.
            // DateTime to Enum, further below, is Warning.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Enum), ErrorLevel.Error));
            // The DateTime group has 13 entries. Boolean, every integer type including UInt32 and
            // UInt64, Single, Double and Enum are Warning, and String is Error. No date/time type
            // is a target of DateTime in this table.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Boolean), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.SByte), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Byte), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int16), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int32), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Int64), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt16), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt32), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.UInt64), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Single), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Double), ErrorLevel.Warning));
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.String), ErrorLevel.Error));
            // DateTime to Enum is Warning. With String to Enum, these are the only two entries in
            // any table that name Enum.
            rangeConverterData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.DateTime, PrimitiveType.Enum), ErrorLevel.Warning));
            // The range converter table is complete before AsFrozen runs, so the published field
            // holds all 35 entries.
            RangeConverterMap = rangeConverterData.AsFrozen();

            // The click trigger table has 17 entries, all Error, and each one has String on one
            // side. GetErrorLevel on ClickTriggerOperationMap therefore returns either Error or
            // None, never Warning.
            var clickTriggerData = new BindingTypeErrorMapCollection();
            // Only two non-String sources appear in this table, Boolean and UInt16, both going to
            // String.
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.Boolean, PrimitiveType.String), ErrorLevel.Error));
            // UInt16 to String is Error, while other numeric-to-String pairs such as Int32 to
            // String are absent and return None on this table.
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.UInt16, PrimitiveType.String), ErrorLevel.Error));
            // String to each of the 15 other variable-table types is Error. This is the same set
            // and the same levels as the String group in the one-way table.
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Boolean), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.SByte), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Byte), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int16), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int32), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Int64), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt16), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt32), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.UInt64), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Single), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Double), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.DateTime), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Date), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.Time), ErrorLevel.Error));
            clickTriggerData.Add(new BindingTypeErrorMap(new BindingTypeErrorMapKey(PrimitiveType.String, PrimitiveType.TimeOfDay), ErrorLevel.Error));
            // This publishes the last table. After this assignment, all four static fields are
            // set, which completes the static constructor's work.
            ClickTriggerOperationMap = clickTriggerData.AsFrozen();
        }
        /// <summary>
        /// The constructor is empty and private. The static constructor uses it to start each table
        /// empty before its Add calls.
        /// </summary>
        private BindingTypeErrorMapCollection()
        {
        }

        #region 메서드

        /// <summary>
        /// 지정된 요소에서 키를 추출합니다.
        /// </summary>
        /// <param name="value">
        /// 키를 추출할 요소.
        /// </param>
        /// <returns>
        /// <paramref name="value"/>에 대한 키 값인 BindingTypeErrorMapKey.
        /// </returns>
        protected override BindingTypeErrorMapKey GetKey(BindingTypeErrorMap value)
        {
            // Each entry is indexed by the key it already carries. This is the same
            // BindingTypeErrorMapKey type that GetErrorLevel builds from its two arguments, so a
            // lookup compares a freshly built key against this stored one.
            return value.BindingTypeErrorMapKey;
        }

        /// <summary>
        /// 키를 비교하는 데 사용할 IEqualityComparer 개체를 반환합니다.
        /// </summary>
        /// <returns>
        /// 항상 null을 반환하여 기본 비교자를 사용합니다.
        /// </returns>
        protected override IEqualityComparer<BindingTypeErrorMapKey> GetKeyComparer()
        {
            // Returning null leaves key comparison to the default comparer for
            // BindingTypeErrorMapKey, which uses that type's Equals and GetHashCode. GetErrorLevel
            // builds a new key on every call, so a lookup finds its entry only if two keys with
            // the same source and target compare equal.
            return null;
        }

        #endregion 메서드

        /// <summary>
        /// This lookup is shared by all four tables, and the instance it is called on decides whose
        /// rules apply. For example, VariableToVariableOneWayMap.GetErrorLevel(PrimitiveType.SByte,
        /// PrimitiveType.Int32) is None, while the same call on VariableToVariableTwoWayMap is
        /// Warning.
        /// </summary>
        public ErrorLevel GetErrorLevel(PrimitiveType sourceType, PrimitiveType targetType)
        {
            // This variable receives the matching entry. It is read only after TryGetValue reports
            // success.
            BindingTypeErrorMap foundElement;
            // A pair with no entry returns None without throwing, and this includes any type bound
            // to itself, such as Int32 to Int32. No table stores None, so a None result here
            // always means the pair is not listed.
            if (!TryGetValue(new BindingTypeErrorMapKey(sourceType, targetType), out foundElement))
                return ErrorLevel.None;

            // The stored level is returned unchanged: Error when String is on one side, Warning
            // otherwise. For example, (Double, Single) on the two-way table gives Warning, and
            // (String, Enum) on the range converter table gives Error.
            return foundElement.ErrorLevel;
        }
    }
}
