using JaldeMex.SymbolSharing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// In charge of generating nextid for new symbols, data type, symbol groups and data types groups
    /// </summary>
    internal class UniqueIDGenerator
    {
        public const string SYMBOL_ID_PREFIX = "S";
        public const string SYMBOLS_GROUP_ID_PREFIX = "SG";
        public const string DATA_TYPE_ID_PREFIX = "D";
        public const string DATA_TYPES_GROUP_ID_PREFIX = "DG";
        public const string LINK_FORMAT_ID_PREFIX = "LF";
        public const string SYMBOLS_LINK_ID_PREFIX = "SL";
        public const string SYMBOLS_LINK_GROUP_ID_PREFIX = "SLG";
        private int _SymbolIDCounter = 0;
        private int _SymbolSubItemIDCounter = 0;
        private int _SymbolsGroupIDCounter = 0;
        private int _DataTypeIDCounter = 0;
        private int _DataTypeSubItemIDCounter = 0;
        private int _ArrayDimensionIDCounter = 0;
        private int _DataTypesGroupIDCounter = 0;
        /// <summary>
        /// True by default, so every Get/Use method returns a GUID string until a caller sets this
        /// to false; switching it mid-session mixes GUID and counter IDs in the same cache.
        /// </summary>
        private bool _ManageWithGUID = true;

        public bool ManageWithGUID
        {
            get { return _ManageWithGUID; }
            set { _ManageWithGUID = value; }
        }
        /// <summary>
        /// One dictionary per item kind, so the same ID string may be cached once in each
        /// dictionary without conflict.
        /// </summary>
        private Dictionary<string, Symbol> _SymbolIDCache = new Dictionary<string, Symbol>();
        private Dictionary<string, SymbolsListItem> _SymbolSubItemIDCache = new Dictionary<string, SymbolsListItem>();
        private Dictionary<string, SymbolsGroup> _SymbolsGroupIDCache = new Dictionary<string, SymbolsGroup>();
        private Dictionary<string, DataTypeBase> _DataTypeIDCache = new Dictionary<string, DataTypeBase>();
        private Dictionary<string, FieldListItem> _DataTypeSubItemIDCache = new Dictionary<string, FieldListItem>();
        private Dictionary<string, ArrayDimension> _ArrayDimensionIDCache =
                                new Dictionary<string, ArrayDimension>();
        private Dictionary<string, DataTypesGroup> _DataTypesGroupIDCache =
                                new Dictionary<string, DataTypesGroup>();

        /// <summary>
        /// CLear all the cache for symbols, datatypes, symbolssubitems, datatypesdubitems, symbolgroups, datatypegroups
        /// </summary>
        public void ClearCache()
        {
            // The counters are not reset here, so counter IDs keep
            // increasing after a clear.
            _SymbolIDCache.Clear();
            _SymbolsGroupIDCache.Clear();
            //Clear sub items cache also.
            _SymbolSubItemIDCache.Clear();
            _DataTypeIDCache.Clear();
            _DataTypesGroupIDCache.Clear();
            _DataTypeSubItemIDCache.Clear();
            _ArrayDimensionIDCache.Clear();
        }

        /// <summary>
        /// Replace the ID of an item by a another one
        /// </summary>
        /// <param name="PreviousID"></param>
        /// <param name="NewID"></param>
        /// <param name="CacheType"></param>
        public void ReplaceID(string PreviousID, string NewID, IDCacheType CacheType)
        {
            // Each case reads the item first, then releases the old ID, then caches it under the
            // new one; if PreviousID is not cached, the lookup yields null and the Cache call
            // throws, leaving the old ID already released.
            switch (CacheType)
            {
                case IDCacheType.Symbol:
                    // If NewID is already cached, CacheSymbolID throws after the old ID was
                    // removed, so the symbol is then in neither entry.
                    Symbol TheSymbol;
                    _SymbolIDCache.TryGetValue(PreviousID, out TheSymbol);
                    ReleaseSymbolID(PreviousID);
                    CacheSymbolID(NewID, TheSymbol);
                    break;
                case IDCacheType.SymbolGroup:
                    SymbolsGroup TheSymbolGroup = null;
                    _SymbolsGroupIDCache.TryGetValue(PreviousID, out TheSymbolGroup);
                    ReleaseSymbolsGroupID(PreviousID);
                    CacheSymbolsGroupID(NewID, TheSymbolGroup);
                    break;
                case IDCacheType.DataType:
                    DataTypeBase TheDataType;
                    _DataTypeIDCache.TryGetValue(PreviousID, out TheDataType);
                    ReleaseDataTypeID(PreviousID);
                    CacheDataTypeID(NewID, TheDataType);
                    break;
                case IDCacheType.DataTypeGroup:
                    DataTypesGroup TheDataTypeGroup = null;
                    _DataTypesGroupIDCache.TryGetValue(PreviousID, out TheDataTypeGroup);
                    ReleaseDataTypesGroupID(PreviousID);
                    CacheDataTypesGroupID(NewID, TheDataTypeGroup);
                    break;
                case IDCacheType.DataTypeSubItem:
                    FieldListItem TheDataTypeSubItem = null;
                    _DataTypeSubItemIDCache.TryGetValue(PreviousID, out TheDataTypeSubItem);
                    ReleaseDataTypeSubItemID(PreviousID);
                    CacheDataTypeSubItemID(NewID, TheDataTypeSubItem);
                    break;
                case IDCacheType.ArrayDimension:
                    ArrayDimension TheArrayDimension = null;
                    _ArrayDimensionIDCache.TryGetValue(PreviousID, out TheArrayDimension);
                    ReleaseArrayDimensionID(PreviousID);
                    CacheArrayDimensionID(NewID, TheArrayDimension);
                    break;
                // Symbol sub items are accepted but left untouched: the old ID stays cached and
                // NewID is not added.
                case IDCacheType.SymbolSubItem:
                    break;
                default:
                    // Link, format and link group IDs live in the static caches and are not
                    // handled by this method.
                    throw new ItemIDException("Type for ID replacement not supported");
            }
        }

        /// <summary>
        /// Genrate a new ID for an item and put it in cache
        /// </summary>
        /// <param name="TheItem"></param>
        /// <param name="CacheType"></param>
        /// <returns></returns>
        public string UseNextItemID(IItemCommonProperties TheItem, IDCacheType CacheType)
        {
            // Only symbol, symbols group, data type and data types group are handled; any other
            // cache type returns null and caches nothing.
            string TheID = null;
            switch (CacheType)
            {
                case IDCacheType.SymbolGroup:
                    TheID = GetNextSymbolsGroupID();
                    // The as cast yields null when TheItem is of another type, so a mismatched
                    // item makes the Cache call throw after the ID was generated.
                    CacheSymbolsGroupID(TheID, TheItem as SymbolsGroup);
                    break;
                case IDCacheType.Symbol:
                    TheID = GetNextSymbolID();
                    CacheSymbolID(TheID, TheItem as Symbol);
                    break;
                case IDCacheType.DataType:
                    TheID = GetNextDataTypeID();
                    CacheDataTypeID(TheID, TheItem as DataTypeBase);
                    break;
                case IDCacheType.DataTypeGroup:
                    TheID = GetNextDataTypesGroupID();
                    CacheDataTypesGroupID(TheID, TheItem as DataTypesGroup);
                    break;
            }
            return TheID;
        }

        /// <summary>
        /// Cache item, ID, and type
        /// </summary>
        /// <param name="TheID"></param>
        /// <param name="TheItem"></param>
        /// <param name="CacheType"></param>
        public void CacheItemID(string TheID, IItemCommonProperties TheItem, IDCacheType CacheType)
        {
            // The null check runs before the switch, so a null item throws even for cache types
            // the switch ignores.
            if (TheItem == null)
            {
                throw new ItemIDException("Trying using ID for a null object.");
            }
            // Unlike the typed Cache methods, this does not reject a null or empty ID, and a
            // mismatched item type is stored as null through the as cast; unlisted cache types are
            // silently ignored.
            switch (CacheType)
            {
                case IDCacheType.SymbolGroup:
                    if (_SymbolsGroupIDCache.ContainsKey(TheID))
                    {
                        throw new ItemIDException("Cache already contains the ID: " + TheID);
                    }
                    _SymbolsGroupIDCache[TheID] = TheItem as SymbolsGroup;
                    break;
                case IDCacheType.Symbol:
                    if (_SymbolIDCache.ContainsKey(TheID))
                    {
                        throw new ItemIDException("Cache already contains the ID: " + TheID);
                    }
                    _SymbolIDCache[TheID] = TheItem as Symbol;
                    break;
                case IDCacheType.DataType:
                    if (_DataTypeIDCache.ContainsKey(TheID))
                    {
                        throw new ItemIDException("Cache already contains the ID: " + TheID);
                    }
                    _DataTypeIDCache[TheID] = TheItem as DataTypeBase;
                    break;
                case IDCacheType.DataTypeGroup:
                    if (_DataTypesGroupIDCache.ContainsKey(TheID))
                    {
                        throw new ItemIDException("Cache already contains the ID: " + TheID);
                    }
                    _DataTypesGroupIDCache[TheID] = TheItem as DataTypesGroup;
                    break;
            }
        }

        /// <summary>
        /// VeriFy if one item ID exist in cache
        /// </summary>
        /// <param name="TheItemID"></param>
        /// <param name="CacheType"></param>
        /// <returns></returns>
        public bool ItemIDExist(string TheItemID, IDCacheType CacheType)
        {
            // SymbolSubItem and ArrayDimension are answered here even though UseNextItemID and
            // CacheItemID do not support them.
            switch (CacheType)
            {
                case IDCacheType.Symbol:
                    return _SymbolIDCache.ContainsKey(TheItemID);
                case IDCacheType.SymbolGroup:
                    return _SymbolsGroupIDCache.ContainsKey(TheItemID);
                case IDCacheType.SymbolSubItem:
                    return _SymbolSubItemIDCache.ContainsKey(TheItemID);
                case IDCacheType.DataType:
                    return _DataTypeIDCache.ContainsKey(TheItemID);
                case IDCacheType.DataTypeGroup:
                    return _DataTypesGroupIDCache.ContainsKey(TheItemID);
                case IDCacheType.DataTypeSubItem:
                    return _DataTypeSubItemIDCache.ContainsKey(TheItemID);
                case IDCacheType.ArrayDimension:
                    return _ArrayDimensionIDCache.ContainsKey(TheItemID);
                default:
                    throw new ItemIDException("Type for ID replacement not supported");
            }
        }

        /// <summary>
        /// Flat enumeration of symbols
        /// </summary>
        internal IEnumerator<Symbol> FlatEnumerator
        {
            // The enumerator is live over the dictionary, so adding or releasing a symbol while it
            // is being walked makes the next MoveNext throw.
            get
            { return _SymbolIDCache.Values.GetEnumerator(); }
        }


        /// <summary>
        /// Test if a symbolID exist in cache
        /// </summary>
        /// <param name="TheSymbolID"></param>
        /// <returns></returns>
        public bool SymbolIDExist(string TheSymbolID)
        {
            return _SymbolIDCache.ContainsKey(TheSymbolID);
        }

        /// <summary>
        /// Get a symbol associated to an ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public Symbol GetSymbolAssociatedToID(string TheID)
        {
            Symbol TheSymbol;
            _SymbolIDCache.TryGetValue(TheID, out TheSymbol);
            return TheSymbol;
        }

        /// <summary>
        /// Generate next symbol ID. ID as S$ format unless auto ID use.
        /// </summary>
        /// <returns></returns>
        public string GetNextSymbolID()
        {
            string TheSymbolID = "";
            // GUID mode retries until the string is not cached, so the returned ID is free at the
            // time of the call but is not reserved until it is cached.
            if (ManageWithGUID)
            {
                TheSymbolID = Guid.NewGuid().ToString();
                while (_SymbolIDCache.ContainsKey(TheSymbolID))
                {
                    TheSymbolID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                // Counter mode pre-increments, so the first ID is "S1"; existing keys such as "S1"
                // and "S2" loaded from a file are skipped, giving "S3". The counter is never
                // decremented, so a released ID is not handed out again by this generator.
                _SymbolIDCounter++;
                String DLValue = UniqueIDGenerator.SYMBOL_ID_PREFIX + _SymbolIDCounter.ToString();
                while (_SymbolIDCache.ContainsKey(DLValue))
                {
                    _SymbolIDCounter++;
                    DLValue = UniqueIDGenerator.SYMBOL_ID_PREFIX + _SymbolIDCounter.ToString(); // Internal name
                }
                // Rebuilds the same string as DLValue from the final counter value.
                TheSymbolID = UniqueIDGenerator.SYMBOL_ID_PREFIX + _SymbolIDCounter.ToString();
            }
            return TheSymbolID;
        }

        /// <summary>
        /// Create next id for a symbol and cache it with the ID
        /// </summary>
        /// <param name="ForSymbol"></param>
        /// <returns></returns>
        public string UseNextSymbolID(Symbol ForSymbol)
        {
            // Generation and caching are separate steps, so a null symbol makes CacheSymbolID
            // throw after the counter has already advanced.
            string TheSymbolID = GetNextSymbolID();
            CacheSymbolID(TheSymbolID, ForSymbol);
            return TheSymbolID;
        }

        /// <summary>
        /// Cache a symbol associated to an id
        /// </summary>
        /// <param name="TheSymbolID"></param>
        /// <param name="TheSymbol"></param>
        public void CacheSymbolID(string TheSymbolID, Symbol TheSymbol)
        {
            // The duplicate check comes before the null check, so a duplicate ID is reported even
            // when the symbol is also null.
            if (_SymbolIDCache.ContainsKey(TheSymbolID))
            {
                throw new ItemIDException("SymbolIDCache already contains symbol ID: " + TheSymbolID);
            }
            if (TheSymbol == null)
            {
                // The text is passed as the parameter name of ArgumentNullException, not as its
                // message.
                throw new ArgumentNullException("Trying using ID for a null object.");
            }
            _SymbolIDCache[TheSymbolID] = TheSymbol;
        }

        /// <summary>
        /// Remove a symbol associated to an ID from the cache
        /// </summary>
        /// <param name="TheSymbolID"></param>
        public void ReleaseSymbolID(string TheSymbolID)
        {
            // Releasing an unknown ID is a no-op rather than an error.
            if (_SymbolIDCache.ContainsKey(TheSymbolID))
            {
                _SymbolIDCache.Remove(TheSymbolID);
            }
        }

        /// <summary>
        /// GEt all symbols in cache
        /// </summary>
        /// <returns></returns>
        public Symbol[] GetAllSymbols()
        {
            // The array order follows dictionary enumeration order, which is not guaranteed to
            // match insertion order.
            Symbol[] Symbols = new Symbol[_SymbolIDCache.Count];
            int SymbolsCounter = 0;
            foreach (Symbol TheSymbol in _SymbolIDCache.Values)
            {
                Symbols[SymbolsCounter] = TheSymbol;
                SymbolsCounter++;
            }
            return Symbols;
        }

        /// <summary>
        /// TELL IF A SYMBOL GROUP ID EXIST
        /// </summary>
        /// <param name="TheSymbolsGroupID"></param>
        /// <returns></returns>
        public bool SymbolsGroupIDExist(string TheSymbolsGroupID)
        {
            return _SymbolsGroupIDCache.ContainsKey(TheSymbolsGroupID);
        }

        /// <summary>
        /// GEt symbols group  assocaited to an ID
        /// </summary>
        /// <param name="WithTheID"></param>
        /// <returns></returns>
        internal SymbolsGroup GetSymbolsGroupAssociatedToID(string WithTheID)
        {
            SymbolsGroup TheSymbolsGroup;
            _SymbolsGroupIDCache.TryGetValue(WithTheID, out TheSymbolsGroup);
            return TheSymbolsGroup;
        }

        /// <summary>
        /// Get the next symbols group id
        /// </summary>
        /// <returns></returns>
        public string GetNextSymbolsGroupID()
        {
            string TheSymbolGroupID = "";
            if (ManageWithGUID)
            {
                TheSymbolGroupID = Guid.NewGuid().ToString();
                while (_SymbolsGroupIDCache.ContainsKey(TheSymbolGroupID))
                {
                    TheSymbolGroupID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                _SymbolsGroupIDCounter++;
                String DLGValue = UniqueIDGenerator.SYMBOLS_GROUP_ID_PREFIX + _SymbolsGroupIDCounter.ToString();
                while (_SymbolsGroupIDCache.ContainsKey(DLGValue))
                {
                    _SymbolsGroupIDCounter++;
                    DLGValue = UniqueIDGenerator.SYMBOLS_GROUP_ID_PREFIX + _SymbolsGroupIDCounter.ToString(); // Internal name
                }
                TheSymbolGroupID = UniqueIDGenerator.SYMBOLS_GROUP_ID_PREFIX + _SymbolsGroupIDCounter.ToString();
            }
            return TheSymbolGroupID;
        }

        /// <summary>
        /// Create next id for a symbolsgroup and cache it with the ID
        /// </summary>
        /// <param name="ForSymbolsGroup"></param>
        /// <returns></returns>
        public string UseNextSymbolsGroupID(SymbolsGroup ForSymbolsGroup)
        {
            string TheSymbolGroupID = GetNextSymbolsGroupID();
            CacheSymbolsGroupID(TheSymbolGroupID, ForSymbolsGroup);
            return TheSymbolGroupID;
        }

        /// <summary>
        /// Cache a symbols group associated to an ID
        /// </summary>
        /// <param name="TheSymbolsGroupID"></param>
        /// <param name="TheSymbolsGroup"></param>
        public void CacheSymbolsGroupID(string TheSymbolsGroupID, SymbolsGroup TheSymbolsGroup)
        {
            if (_SymbolsGroupIDCache.ContainsKey(TheSymbolsGroupID))
            {
                throw new ItemIDException("SymbolsGroupIDCache already contains symbol group ID: " + TheSymbolsGroupID);
            }
            if (TheSymbolsGroup == null)
            {
                throw new ArgumentNullException("Trying using ID for a null object.");
            }
            _SymbolsGroupIDCache[TheSymbolsGroupID] = TheSymbolsGroup;
        }

        /// <summary>
        /// Remove symbols group associated to ID from the cahche
        /// </summary>
        /// <param name="TheSymbolsGroupID"></param>
        public void ReleaseSymbolsGroupID(string TheSymbolsGroupID)
        {
            if (_SymbolsGroupIDCache.ContainsKey(TheSymbolsGroupID))
            {
                _SymbolsGroupIDCache.Remove(TheSymbolsGroupID);
            }
        }

        /// <summary>
        /// Find a symbols group from its name
        /// </summary>
        /// <param name="WithName"></param>
        /// <returns></returns>
        public SymbolsGroup FindSymbolsGroup(string WithName)
        {
            // Returns the first group whose name matches exactly and case-sensitively; with
            // duplicate names, which one is found depends on enumeration order, and null means no
            // match.
            foreach (SymbolsGroup t in _SymbolsGroupIDCache.Values)
            {
                if (t.Name == WithName)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Get all symbols groups from cache
        /// </summary>
        /// <returns></returns>
        public SymbolsGroup[] GetAllSymbolsGroups()
        {
            SymbolsGroup[] SymbolsGroups = new SymbolsGroup[_SymbolsGroupIDCache.Count];
            int SymbolsGroupsCounter = 0;
            foreach (SymbolsGroup t in _SymbolsGroupIDCache.Values)
            {
                SymbolsGroups[SymbolsGroupsCounter] = t;
                SymbolsGroupsCounter++;
            }
            return SymbolsGroups;
        }

        #region SymbolSubItems
        /// <summary>
        /// Test if a symbol sub item id is cached
        /// </summary>
        /// <param name="TheSymbolSubItemID"></param>
        /// <returns></returns>
        public bool SymbolSubItemIDExist(string TheSymbolSubItemID)
        {
            return _SymbolSubItemIDCache.ContainsKey(TheSymbolSubItemID);
        }

        /// <summary>
        /// GEt symbol sub item associated to an ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public SymbolsListItem GetSymbolSubItemAssociatedToID(string TheID)
        {
            SymbolsListItem TheSymbolSubItem;
            _SymbolSubItemIDCache.TryGetValue(TheID, out TheSymbolSubItem);
            return TheSymbolSubItem;
        }

        /// <summary>
        /// GEt the next id available where to add symbols sub item
        /// </summary>
        /// <param name="RootID"></param>
        /// <returns></returns>
        public string GetNextSymbolSubItemID(string RootID)
        {
            string TheSymbolSubItemID = "";
            if (ManageWithGUID)
            {
                TheSymbolSubItemID = Guid.NewGuid().ToString();
                while (_SymbolSubItemIDCache.ContainsKey(TheSymbolSubItemID))
                {
                    TheSymbolSubItemID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                // In counter mode the sub item ID is the root plus ".S" plus a counter shared by
                // all roots, e.g. root "S4" with counter 6 gives "S4.S7"; numbers therefore are
                // not consecutive within one root. A null root gives ".S7".
                RootID = RootID + ".S";
                _SymbolSubItemIDCounter++;
                String DLValue = RootID + _SymbolSubItemIDCounter.ToString();
                while (_SymbolSubItemIDCache.ContainsKey(DLValue))
                {
                    _SymbolSubItemIDCounter++;
                    DLValue = RootID + _SymbolSubItemIDCounter.ToString(); // Internal name
                }
                TheSymbolSubItemID = RootID + _SymbolSubItemIDCounter.ToString();
            }
            return TheSymbolSubItemID;
        }
        /// <summary>
        /// Create next id and cache it with th symbol symbol item associated
        /// </summary>
        /// <param name="RootID"></param>
        /// <param name="ForSymbolSubItem"></param>
        /// <returns></returns>
        public string UsesNextSymbolSubItemID(string RootID, SymbolsListItem ForSymbolSubItem)
        {
            string TheSymbolSubItemID = GetNextSymbolSubItemID(RootID);
            CacheSymbolSubItemID(TheSymbolSubItemID, ForSymbolSubItem);
            return TheSymbolSubItemID;
        }

        /// <summary>
        /// Cache a symnol sub item associated to an ID
        /// </summary>
        /// <param name="TheSymbolSubItemID"></param>
        /// <param name="TheSymbolSubItem"></param>
        public void CacheSymbolSubItemID(string TheSymbolSubItemID, SymbolsListItem TheSymbolSubItem)
        {
            // Null item is checked before the ID, and an empty ID is rejected, unlike the symbol
            // and group caches.
            if (TheSymbolSubItem == null)
            {
                throw new ItemIDException("Trying using ID for a null object.");
            }
            if (String.IsNullOrEmpty(TheSymbolSubItemID))
            {
                throw new ArgumentNullException("TheDataTypeID can't be null or empty");
            }
            if (_SymbolSubItemIDCache.ContainsKey(TheSymbolSubItemID))
            {
                throw new ItemIDException("SymbolSubItemIDCache already contains SubItem ID: " + TheSymbolSubItemID);
            }
            _SymbolSubItemIDCache[TheSymbolSubItemID] = TheSymbolSubItem;
        }

        /// <summary>
        /// Remove a symbol sub item from the cache
        /// </summary>
        /// <param name="TheSymbolSubItemID"></param>
        public void ReleaseSymbolSubItemID(string TheSymbolSubItemID)
        {
            if (_SymbolSubItemIDCache.ContainsKey(TheSymbolSubItemID))
            {
                _SymbolSubItemIDCache.Remove(TheSymbolSubItemID);
            }
        }
        #endregion

        /// <summary>
        /// Test if an ID exist in the data types or data types groups cache
        /// </summary>
        /// <param name="WithTheId"></param>
        /// <returns></returns>
        public bool DataTypeListItemExist(string WithTheId)
        {
            // An empty or null ID throws here, whereas the other Exist methods pass null through
            // to the dictionary.
            if (String.IsNullOrEmpty(WithTheId))
            {
                throw new ItemIDException("Trying to find an empty ID");
            }
            // Data types and data types groups share this lookup, so an ID in either cache counts
            // as taken.
            return _DataTypeIDCache.ContainsKey(WithTheId) || _DataTypesGroupIDCache.ContainsKey(WithTheId);
        }

        #region DataTypes

        /// <summary>
        /// Test if a data type ID exist in cache
        /// </summary>
        /// <param name="TheDataTypeID"></param>
        /// <returns></returns>
        public bool DataTypeIDExist(string TheDataTypeID)
        {
            return _DataTypeIDCache.ContainsKey(TheDataTypeID);
        }

        /// <summary>
        /// GEt a data type from cache associated to an ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public DataTypeBase GetDataTypeAssociatedToID(string TheID)
        {
            DataTypeBase TheDataType;
            _DataTypeIDCache.TryGetValue(TheID, out TheDataType);

            return TheDataType;
        }

        /// <summary>
        /// Generate an ID for a new data type
        /// </summary>
        /// <returns></returns>
        public string GetNextDataTypeID()
        {
            string TheDataTypeID = "";
            if (ManageWithGUID)
            {
                TheDataTypeID = Guid.NewGuid().ToString();
                while (_DataTypeIDCache.ContainsKey(TheDataTypeID))
                {
                    TheDataTypeID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                // Counter mode yields "D1", "D2" and so on, skipping IDs already cached.
                _DataTypeIDCounter++;
                String DTValue = DATA_TYPE_ID_PREFIX + _DataTypeIDCounter.ToString();
                while (_DataTypeIDCache.ContainsKey(DTValue))
                {
                    _DataTypeIDCounter++;
                    DTValue = DATA_TYPE_ID_PREFIX + _DataTypeIDCounter.ToString(); // Internal name
                }
                TheDataTypeID = DATA_TYPE_ID_PREFIX + _DataTypeIDCounter.ToString();
            }
            return TheDataTypeID;
        }


        /// <summary>
        /// Create next data type id and cache it with the associated data type
        /// </summary>
        /// <param name="ForDataType"></param>
        /// <returns></returns>
        public string UsesNextDataTypeID(DataTypeBase ForDataType)
        {
            string TheDataTypeID = GetNextDataTypeID();
            CacheDataTypeID(TheDataTypeID, ForDataType);
            return TheDataTypeID;
        }

        /// <summary>
        /// Cache a data type associated to an ID
        /// </summary>
        /// <param name="TheDataTypeID"></param>
        /// <param name="TheDataType"></param>
        public void CacheDataTypeID(string TheDataTypeID, DataTypeBase TheDataType)
        {
            // Data type caching checks null item, then null or empty ID, then duplicate, so the
            // exception raised depends on this order.
            if (TheDataType == null)
            {
                throw new ItemIDException("Trying using ID for a null object.");
            }
            if (String.IsNullOrEmpty(TheDataTypeID))
            {
                throw new ArgumentNullException("TheDataTypeID can't be null or empty");
            }
            if (_DataTypeIDCache.ContainsKey(TheDataTypeID))
            {
                throw new ItemIDException("DataTypeIDCache already contains data type ID: " + TheDataTypeID);
            }
            _DataTypeIDCache[TheDataTypeID] = TheDataType;
        }

        /// <summary>
        /// Release an ID associated to a data type
        /// </summary>
        /// <param name="TheDataTypeID"></param>
        public void ReleaseDataTypeID(string TheDataTypeID)
        {
            if (_DataTypeIDCache.ContainsKey(TheDataTypeID))
            {
                _DataTypeIDCache.Remove(TheDataTypeID);
            }
        }

        /// <summary>
        /// Get all data types from cache
        /// </summary>
        /// <returns></returns>
        public DataTypeBase[] GetAllDataTypes()
        {
            DataTypeBase[] DataTypes = new DataTypeBase[_DataTypeIDCache.Count];
            int DataTypesCounter = 0;
            foreach (DataTypeBase TheDataType in _DataTypeIDCache.Values)
            {
                DataTypes[DataTypesCounter] = TheDataType;
                DataTypesCounter++;
            }
            return DataTypes;
        }
        #endregion

        #region DataTypesGroups

        /// <summary>
        /// Test if a data types group ID exist in cache
        /// </summary>
        /// <param name="TheDataTypesGroupID"></param>
        /// <returns></returns>
        public bool DataTypesGroupIDExist(string TheDataTypesGroupID)
        {
            return _DataTypesGroupIDCache.ContainsKey(TheDataTypesGroupID);
        }

        /// <summary>
        /// Get the data types group associated to an ID
        /// </summary>
        /// <param name="WithTheID"></param>
        /// <returns></returns>
        public DataTypesGroup GetDataTypesGroupAssociatedToID(string WithTheID)
        {
            DataTypesGroup TheDataTypesGroup;
            _DataTypesGroupIDCache.TryGetValue(WithTheID, out TheDataTypesGroup);
            return TheDataTypesGroup;
        }

        /// <summary>
        /// Generate a new data types group id
        /// </summary>
        /// <returns></returns>
        public string GetNextDataTypesGroupID()
        {
            string TheDataTypesGroupID = "";
            if (ManageWithGUID)
            {
                TheDataTypesGroupID = Guid.NewGuid().ToString();
                while (_DataTypesGroupIDCache.ContainsKey(TheDataTypesGroupID))
                {
                    TheDataTypesGroupID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                _DataTypesGroupIDCounter++;
                String DLGValue = DATA_TYPES_GROUP_ID_PREFIX + _DataTypesGroupIDCounter.ToString();
                while (_DataTypesGroupIDCache.ContainsKey(DLGValue))
                {
                    _DataTypesGroupIDCounter++;
                    DLGValue = DATA_TYPES_GROUP_ID_PREFIX + _DataTypesGroupIDCounter.ToString(); // Internal name
                }
                TheDataTypesGroupID = DATA_TYPES_GROUP_ID_PREFIX + _DataTypesGroupIDCounter.ToString();
            }
            return TheDataTypesGroupID;
        }

        /// <summary>
        /// Create next id for data type group and cache it with the dat type group
        /// </summary>
        /// <param name="ForDataTypesGroup"></param>
        /// <returns></returns>
        public string UsesNextDataTypesGroupID(DataTypesGroup ForDataTypesGroup)
        {
            string TheDataTypesGroupID = GetNextDataTypesGroupID();
            CacheDataTypesGroupID(TheDataTypesGroupID, ForDataTypesGroup);
            return TheDataTypesGroupID;
        }

        /// <summary>
        /// Cache a data types group associated to an ID
        /// </summary>
        /// <param name="TheDataTypesGroupID"></param>
        /// <param name="TheDataTypesGroup"></param>
        public void CacheDataTypesGroupID(string TheDataTypesGroupID, DataTypesGroup TheDataTypesGroup)
        {
            if (_DataTypesGroupIDCache.ContainsKey(TheDataTypesGroupID))
            {
                throw new ItemIDException("DataTypesGroupIDCache already contains data type group ID: " + TheDataTypesGroupID);
            }
            if (TheDataTypesGroup == null)
            {
                throw new ArgumentNullException("Trying using ID for a null object.");
            }
            _DataTypesGroupIDCache[TheDataTypesGroupID] = TheDataTypesGroup;
        }

        /// <summary>
        /// Desassociate an ID from data types group cach
        /// </summary>
        /// <param name="TheDataTypesGroupID"></param>
        public void ReleaseDataTypesGroupID(string TheDataTypesGroupID)
        {
            if (_DataTypesGroupIDCache.ContainsKey(TheDataTypesGroupID))
            {
                _DataTypesGroupIDCache.Remove(TheDataTypesGroupID);
            }
        }

        /// <summary>
        /// Get a data types group from name 
        /// </summary>
        /// <param name="WithName"></param>
        /// <returns></returns>
        public DataTypesGroup FindDataTypesGroup(string WithName)
        {
            // First exact, case-sensitive name match wins; null when none matches.
            foreach (DataTypesGroup t in _DataTypesGroupIDCache.Values)
            {
                if (t.Name == WithName)
                {
                    return t;
                }
            }
            return null;

        }

        /// <summary>
        /// Get all data types group from cache
        /// </summary>
        /// <returns></returns>
        public DataTypesGroup[] GetAllDataTypesGroups()
        {
            DataTypesGroup[] DataTypesGroups = new DataTypesGroup[_DataTypesGroupIDCache.Count];
            int DataTypesGroupsCounter = 0;
            foreach (DataTypesGroup t in _DataTypesGroupIDCache.Values)
            {
                DataTypesGroups[DataTypesGroupsCounter] = t;
                DataTypesGroupsCounter++;
            }
            return DataTypesGroups;
        }
        #endregion

        /// <summary>
        /// Test if a data type sub item id exist in cache
        /// </summary>
        /// <param name="TheDataTypeSubItemID"></param>
        /// <returns></returns>
        public bool DataTypeSubItemIDExist(string TheDataTypeSubItemID)
        {
            return _DataTypeSubItemIDCache.ContainsKey(TheDataTypeSubItemID);
        }

        /// <summary>
        /// Get a data type sub item from ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public FieldListItem GetDataTypeSubItemAssociatedToID(string TheID)
        {
            FieldListItem TheDataTypeSubItem;
            _DataTypeSubItemIDCache.TryGetValue(TheID, out TheDataTypeSubItem);
            return TheDataTypeSubItem;
        }

        /// <summary>
        /// Generate new ID for a data type sub item
        /// </summary>
        /// <param name="RootID"></param>
        /// <returns></returns>
        public string GetNextDataTypeSubItemID(string RootID)
        {
            string TheDataTypeSubItemID = "";
            if (ManageWithGUID)
            {
                TheDataTypeSubItemID = Guid.NewGuid().ToString();
                while (_DataTypeSubItemIDCache.ContainsKey(TheDataTypeSubItemID))
                {
                    TheDataTypeSubItemID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                // No dot is added here, unlike symbol sub items: root "D2" with counter 5 gives
                // "D2S6" on the next call.
                RootID = RootID + "S";
                _DataTypeSubItemIDCounter++;
                String DLValue = RootID + _DataTypeSubItemIDCounter.ToString();
                while (_DataTypeSubItemIDCache.ContainsKey(DLValue))
                {
                    _DataTypeSubItemIDCounter++;
                    DLValue = RootID + _DataTypeSubItemIDCounter.ToString(); // Internal name
                }
                TheDataTypeSubItemID = RootID + _DataTypeSubItemIDCounter.ToString();
            }


            return TheDataTypeSubItemID;
        }

        /// <summary>
        /// Create next id for the data type sub item and cache it
        /// </summary>
        /// <param name="RootID"></param>
        /// <param name="ForDataTypeSubItem"></param>
        /// <returns></returns>
        public string UsesNextDataTypeSubItemID(string RootID, FieldListItem ForDataTypeSubItem)
        {
            string TheDataTypeSubItemID = GetNextDataTypeSubItemID(RootID);
            CacheDataTypeSubItemID(TheDataTypeSubItemID, ForDataTypeSubItem);
            return TheDataTypeSubItemID;
        }

        /// <summary>
        /// Cache a data type sub item associated to an ID
        /// </summary>
        /// <param name="TheDataTypeSubItemID"></param>
        /// <param name="TheDataTypeSubItem"></param>
        public void CacheDataTypeSubItemID(string TheDataTypeSubItemID, FieldListItem TheDataTypeSubItem)
        {
            if (TheDataTypeSubItem == null)
            {
                throw new ItemIDException("Trying using ID for a null object.");
            }
            if (String.IsNullOrEmpty(TheDataTypeSubItemID))
            {
                throw new ArgumentNullException("TheDataTypeID can't be null or empty");
            }
            if (_DataTypeSubItemIDCache.ContainsKey(TheDataTypeSubItemID))
            {
                throw new ItemIDException("DataTypeIDCache already contains data type ID: " + TheDataTypeSubItemID);
            }
            _DataTypeSubItemIDCache[TheDataTypeSubItemID] = TheDataTypeSubItem;
        }

        /// <summary>
        /// Release a data type subitem from cache corresponding to an ID
        /// </summary>
        /// <param name="TheDataTypeSubItemID"></param>
        public void ReleaseDataTypeSubItemID(string TheDataTypeSubItemID)
        {
            if (_DataTypeSubItemIDCache.ContainsKey(TheDataTypeSubItemID))
            {
                _DataTypeSubItemIDCache.Remove(TheDataTypeSubItemID);
            }
        }

        #region ArrayDimension

        /// <summary>
        /// TEst if an array dimension exist in the array dimensions cache pointed by ID
        /// </summary>
        /// <param name="TheArrayDimensionID"></param>
        /// <returns></returns>
        public bool ArrayDimensionIDExist(string TheArrayDimensionID)
        {
            return _ArrayDimensionIDCache.ContainsKey(TheArrayDimensionID);
        }

        /// <summary>
        /// Get an array dimension cached pointed by an ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public ArrayDimension GetArrayDimensionAssociatedToID(string TheID)
        {
            ArrayDimension TheArrayDimension;
            _ArrayDimensionIDCache.TryGetValue(TheID, out TheArrayDimension);

            return TheArrayDimension;
        }

        /// <summary>
        /// Generate new ID for an array dimension
        /// </summary>
        /// <param name="RootID"></param>
        /// <returns></returns>
        public string GetNextArrayDimensionID(string RootID)
        {
            string TheArrayDimensionID = "";
            if (ManageWithGUID)
            {
                TheArrayDimensionID = Guid.NewGuid().ToString();
                while (_ArrayDimensionIDCache.ContainsKey(TheArrayDimensionID))
                {
                    TheArrayDimensionID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                // Same scheme with "D": root "D2" and counter 0 give "D2D1".
                RootID = RootID + "D";
                _ArrayDimensionIDCounter++;
                String DDValue = RootID + _ArrayDimensionIDCounter.ToString();
                while (_ArrayDimensionIDCache.ContainsKey(DDValue))
                {
                    _ArrayDimensionIDCounter++;
                    DDValue = RootID + _ArrayDimensionIDCounter.ToString(); // Internal name
                }
                TheArrayDimensionID = RootID + _ArrayDimensionIDCounter.ToString();
            }
            return TheArrayDimensionID;
        }

        /// <summary>
        /// Create new ID for an array dimension and cache it with the array dimension
        /// </summary>
        /// <param name="RootID"></param>
        /// <param name="ForArrayDimension"></param>
        /// <returns></returns>
        public string UsesNextArrayDimensionID(string RootID, ArrayDimension ForArrayDimension)
        {
            string TheArrayDimensionID = GetNextArrayDimensionID(RootID);
            CacheArrayDimensionID(TheArrayDimensionID, ForArrayDimension);
            return TheArrayDimensionID;
        }

        /// <summary>
        /// Cache an array dimension associated to an ID
        /// </summary>
        /// <param name="TheArrayDimensionID"></param>
        /// <param name="TheArrayDimension"></param>
        public void CacheArrayDimensionID(string TheArrayDimensionID, ArrayDimension TheArrayDimension)
        {
            if (TheArrayDimension == null)
            {
                throw new ItemIDException("Trying using ID for a null object.");
            }
            if (String.IsNullOrEmpty(TheArrayDimensionID))
            {
                throw new ArgumentNullException("TheArrayDimensionID can't be null or empty");
            }
            if (_ArrayDimensionIDCache.ContainsKey(TheArrayDimensionID))
            {
                throw new ItemIDException("ArrayDimensionIDCache already contains data type ID: " + TheArrayDimensionID);
            }
            _ArrayDimensionIDCache[TheArrayDimensionID] = TheArrayDimension;
        }

        /// <summary>
        /// Release an ID from the array dimension cache
        /// </summary>
        /// <param name="TheArrayDimensionID"></param>
        public void ReleaseArrayDimensionID(string TheArrayDimensionID)
        {
            if (_ArrayDimensionIDCache.ContainsKey(TheArrayDimensionID))
            {
                _ArrayDimensionIDCache.Remove(TheArrayDimensionID);
            }
        }
        #endregion


        #region Static Cache


        #region FormatsCache
        /// <summary>
        /// A cache of all format of data type format
        /// </summary>
        private static Dictionary<string, LinkFormat> _LinkFormatIDCache =
                            new Dictionary<string, LinkFormat>();

        /// <summary>
        /// determine if the id of format exist in the cache
        /// </summary>
        /// <param name="TheLinkFormatID"></param>
        /// <returns></returns>
        public static bool LinkFormatIDExist(string TheLinkFormatID)
        {
            return _LinkFormatIDCache.ContainsKey(TheLinkFormatID);
        }

        /// <summary>
        /// Get data type format pointed by an ID in cache
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public static LinkFormat GetLinkFormatAssociatedToID(string TheID)
        {
            LinkFormat TheDataTypeFormat;
            _LinkFormatIDCache.TryGetValue(TheID, out TheDataTypeFormat);

            return TheDataTypeFormat;
        }

        /// <summary>
        /// Add a data type format associated to an id in cache
        /// </summary>
        /// <param name="TheLinkFormatID"></param>
        /// <param name="TheLinkFormat"></param>
        public static void CacheLinkFormatID(string TheLinkFormatID, LinkFormat TheLinkFormat)
        {
            // Null formats are accepted, and the only check is for duplicate IDs.
            if (_LinkFormatIDCache.ContainsKey(TheLinkFormatID))
            {
                throw new ItemIDException("Symbol Format already defined for format ID: " + TheLinkFormatID);
            }
            _LinkFormatIDCache[TheLinkFormatID] = TheLinkFormat;
        }

        /// <summary>
        /// Delete an ID associated to a data type format from cache
        /// </summary>
        /// <param name="TheLinkFormatID"></param>
        public static void ReleaseLinkFormatID(string TheLinkFormatID)
        {
            if (_LinkFormatIDCache.ContainsKey(TheLinkFormatID))
            {
                _LinkFormatIDCache.Remove(TheLinkFormatID);
            }
        }
        #endregion

        #region LinksCache

        /// <summary>
        /// Static and with no setter, so link IDs are always generated as GUIDs.
        /// </summary>
        private static bool _ManageLinkWithGUID = true;
        /// <summary>
        /// The cache whare are saved every kind of link between variables in the model
        /// </summary>
        private static Dictionary<string, ISymbolsLink> _SymbolsLinkIDCache = new Dictionary<string, ISymbolsLink>();
        /// <summary>
        /// Counter to manage unique IDs of the model
        /// </summary>
        private static int _SymbolsLinkIDCounter = 0;

        /// <summary>
        /// determin if a link ID exist in its cache
        /// </summary>
        /// <param name="TheSymbolsLinkID"></param>
        /// <returns></returns>
        public static bool SymbolsLinkIDExist(string TheSymbolsLinkID)
        {
            return _SymbolsLinkIDCache.ContainsKey(TheSymbolsLinkID);
        }


        /// <summary>
        /// Get the next link ID availlabe to be use for a new one
        /// </summary>
        /// <returns></returns>
        public static string GetNextSymbolsLinkID()
        {
            string TheLinkID = "";
            if (_ManageLinkWithGUID)
            {
                TheLinkID = Guid.NewGuid().ToString();
                while (_SymbolsLinkIDCache.ContainsKey(TheLinkID))
                {
                    TheLinkID = Guid.NewGuid().ToString();
                }
            }
            else
            {
                _SymbolsLinkIDCounter++;
                String DLValue = UniqueIDGenerator.SYMBOLS_LINK_ID_PREFIX + _SymbolsLinkIDCounter.ToString();
                while (_SymbolsLinkIDCache.ContainsKey(DLValue))
                {
                    _SymbolsLinkIDCounter++;
                    DLValue = UniqueIDGenerator.SYMBOLS_LINK_ID_PREFIX + _SymbolsLinkIDCounter.ToString(); // Internal name
                }
                TheLinkID = UniqueIDGenerator.SYMBOLS_LINK_ID_PREFIX + _SymbolsLinkIDCounter.ToString();
            }

            return TheLinkID;
        }

        /// <summary>
        /// Get next link ID available and cache it with associated link
        /// </summary>
        /// <param name="TheSymbolsLink"></param>
        /// <returns></returns>
        public static string UseNextSymbolsLinkID(ISymbolsLink TheSymbolsLink)
        {
            string TheLinkID = GetNextSymbolsLinkID();
            // Add throws ArgumentException instead of ItemIDException if the ID is already cached.
            _SymbolsLinkIDCache.Add(TheLinkID, TheSymbolsLink);
            return TheLinkID;
        }

        /// <summary>
        /// Cache a link associated to an ID
        /// </summary>
        /// <param name="TheSymbolsLinkID"></param>
        /// <param name="TheSymbolsLink"></param>
        public static void CacheSymbolsLinkID(string TheSymbolsLinkID, ISymbolsLink TheSymbolsLink)
        {
            if (_SymbolsLinkIDCache.ContainsKey(TheSymbolsLinkID))
            {
                throw new ItemIDException("SymbolsLinkIDCache already contains symbols link ID: " + TheSymbolsLinkID);
            }
            // Null links are stored without complaint.
            _SymbolsLinkIDCache[TheSymbolsLinkID] = TheSymbolsLink;
        }

        /// <summary>
        /// Get a link pointed by an ID in the cache
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public static ISymbolsLink GetSymbolLinkAssociatedToID(string TheID)
        {
            ISymbolsLink TheSymbolLink;
            _SymbolsLinkIDCache.TryGetValue(TheID, out TheSymbolLink);

            return TheSymbolLink;
        }

        /// <summary>
        /// Delete an ID from Symbols Link Cache
        /// </summary>
        /// <param name="TheSymbolsLinkID"></param>
        public static void ReleaseSymbolsLinkID(string TheSymbolsLinkID)
        {
            if (_SymbolsLinkIDCache.ContainsKey(TheSymbolsLinkID))
            {
                _SymbolsLinkIDCache.Remove(TheSymbolsLinkID);
            }
        }

        /// <summary>
        /// Clear only the cache of links
        /// </summary>
        public static void ClearSymbolsLinkCache()
        {
            _SymbolsLinkIDCache.Clear();
        }

        /// <summary>
        /// Clear only cache of formats
        /// </summary>
        public static void ClearFormatsCache()
        {
            _LinkFormatIDCache.Clear();
        }

        /// <summary>
        /// Clear the caches of links and links groups
        /// </summary>
        public static void ClearAllCaches()
        {
            // Formats are not cleared here; ClearStaticCache also clears them.
            _SymbolsLinkIDCache.Clear();
            _SymbolsLinkGroupIDCache.Clear();
        }
        #endregion

        #region SymbolsLinkGroup
        /// <summary>
        /// Caches a Links Group pointed by an ID
        /// </summary>
        private static Dictionary<string, SymbolsLinkGroup> _SymbolsLinkGroupIDCache =
                        new Dictionary<string, SymbolsLinkGroup>();
        /// <summary>
        /// The link group counter is never reset, even by the Clear methods, so IDs keep growing
        /// across projects.
        /// </summary>
        private static int _SymbolsLinkGroupIDCounter = 0;

        /// <summary>
        /// Determine if an ID exist in Links Group caches
        /// </summary>
        /// <param name="TheSymbolsLinkGroupID"></param>
        /// <returns></returns>
        public static bool SymbolsLinkGroupIDExist(string TheSymbolsLinkGroupID)
        {
            return _SymbolsLinkGroupIDCache.ContainsKey(TheSymbolsLinkGroupID);
        }

        /// <summary>
        /// Get the next link group ID availble to be used by aa new Link Group
        /// </summary>
        /// <returns></returns>
        public static string GetNextSymbolsLinkGroupID()
        {
            // Link group IDs are always counter based, with no GUID mode: "SLG1", "SLG2" and so
            // on, skipping cached IDs.
            _SymbolsLinkGroupIDCounter++;
            while (_SymbolsLinkGroupIDCache.ContainsKey(UniqueIDGenerator.SYMBOLS_LINK_GROUP_ID_PREFIX
                + _SymbolsLinkGroupIDCounter.ToString()))
            {
                _SymbolsLinkGroupIDCounter++;
            }


            return UniqueIDGenerator.SYMBOLS_LINK_GROUP_ID_PREFIX + _SymbolsLinkGroupIDCounter.ToString();
        }

        /// <summary>
        /// Get a link group from cache pointed by an ID
        /// </summary>
        /// <param name="TheID"></param>
        /// <returns></returns>
        public static SymbolsLinkGroup GetLinkGroupAssociatedToID(string TheID)
        {
            SymbolsLinkGroup TheLink;
            _SymbolsLinkGroupIDCache.TryGetValue(TheID, out TheLink);

            return TheLink;
        }

        /// <summary>
        /// Add a link group associated to an ID in cache
        /// </summary>
        /// <param name="TheSymbolsLinkGroupID"></param>
        /// <param name="TheSymbolsLinkGroup"></param>
        public static void CacheSymbolsLinkGroupID(string TheSymbolsLinkGroupID, SymbolsLinkGroup TheSymbolsLinkGroup)
        {
            if (_SymbolsLinkGroupIDCache.ContainsKey(TheSymbolsLinkGroupID))
            {
                throw new ItemIDException("SymbolsLinkGroupIDCache already contains symbols link group ID: " +
                    TheSymbolsLinkGroupID);
            }
            _SymbolsLinkGroupIDCache[TheSymbolsLinkGroupID] = TheSymbolsLinkGroup;
        }

        /// <summary>
        /// Delete an ID from Links Group Cache
        /// </summary>
        /// <param name="TheSymbolsLinkGroupID"></param>
        public static void ReleaseSymbolsLinkGroupID(string TheSymbolsLinkGroupID)
        {
            if (_SymbolsLinkGroupIDCache.ContainsKey(TheSymbolsLinkGroupID))
            {
                _SymbolsLinkGroupIDCache.Remove(TheSymbolsLinkGroupID);
            }
        }

        /// <summary>
        /// Desaffect all links and groups cache. Must be call when open a new packageProject
        /// </summary>
        public static void ClearStaticCache()
        {
            // The link and link group counters are not reset, so counter IDs continue after a
            // clear.
            _LinkFormatIDCache.Clear();
            _SymbolsLinkIDCache.Clear();
            _SymbolsLinkGroupIDCache.Clear();
        }

        #endregion

        #endregion
    }
}
