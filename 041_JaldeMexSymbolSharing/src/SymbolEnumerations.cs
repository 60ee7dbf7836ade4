namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Kind of indirection used to access an element
    /// </summary>
    public enum IndirectAccessMode
    {
        /// <summary>
        /// Direct access
        /// </summary>
        Direct,
        /// <summary>
        /// Access through an IEC pointer
        /// </summary>
        IECPointer,
        /// <summary>
        /// Access through an indirect address
        /// </summary>
        IndirectAddress,
        /// <summary>
        /// The parent element has an indirection
        /// </summary>
        ParentHasIndirection,
        /// <summary>
        /// The parent element has an indirection and the element itself is an indirect address
        /// </summary>
        ParentHasIndirectionAndLocalIsIndirectAddress,
        // Names the format modules use for these values (one value where two names mean one thing).
        DirectAccess = Direct, NoIndirection = Direct, None = Direct,
        Pointer = IECPointer, Pointer_Simple = IECPointer, UsesPointer = IECPointer, FirstLocalizedInTree = IECPointer,
        IndirectAccess = IndirectAddress, PreDefinedIndirect = IndirectAddress,
        IndirectFollowingLocatedAccessInTree = ParentHasIndirection,
        IndirectAccessLackLocalizedAccess = ParentHasIndirectionAndLocalIsIndirectAddress
    }

    /// <summary>
    /// Locating kind of an element
    /// </summary>
    public enum LocatingType
    {
        /// <summary>
        /// Located elements
        /// </summary>
        Located,
        /// <summary>
        /// Unlocated elements
        /// </summary>
        UnLocated,
        /// <summary>
        /// Located and unlocated elements
        /// </summary>
        Both,
        // Names the format modules use for these values (one value where two names mean one thing).
        Direct = Located, LocatedOnly = Located, NetworkOnly = Located, NetworkedOnly = Located, NetworkValueBased = Located, LocatedNetworkAddress = Located,
        Unlocated = UnLocated, NotLocated = UnLocated, UnlocatedOnly = UnLocated, UnlocatedAddress = UnLocated, UnlocatedByName = UnLocated, ApplicationOnly = UnLocated, DerivedFromParentGroup = UnLocated, Parameterized = UnLocated, LocatedUnlocatedAddress = UnLocated, eSymbolic = UnLocated, MemoryMapped = UnLocated,
        BothAddress = Both, BothAddresses = Both, LocatedAndNetworked = Both, Full = Both, Mixed = Both,
        // A DMA-mapped element has a direct address and the unlocated (named) address the module sets beside it.
        DmaMapped = Both
    }

    /// <summary>
    /// Bounds inclusion of a range
    /// </summary>
    public enum RangeSetType
    {
        /// <summary>
        /// Minimum and maximum included
        /// </summary>
        MinInclusiveMaxInclusive,
        /// <summary>
        /// Minimum included, maximum excluded
        /// </summary>
        MinInclusiveMaxExclusive,
        /// <summary>
        /// Minimum excluded, maximum included
        /// </summary>
        MinExclusiveMaxInclusive,
        /// <summary>
        /// Minimum and maximum excluded
        /// </summary>
        MinExclusiveMaxExclusive,
        // Names the format modules use for these values (one value where two names mean one thing).
        Bounded = MinInclusiveMaxInclusive, UnSigned = MinInclusiveMaxInclusive
    }

    /// <summary>
    /// How often a value is modified
    /// </summary>
    public enum ValueModificationRateType
    {
        /// <summary>
        /// Rate not defined
        /// </summary>
        NotDefined,
        /// <summary>
        /// The value is constant
        /// </summary>
        Constant,
        /// <summary>
        /// The value is modified on event
        /// </summary>
        OnEvent,
        /// <summary>
        /// The value is modified on IO scan
        /// </summary>
        IOScan,
        /// <summary>
        /// The value is modified cyclically
        /// </summary>
        Cyclic,
        // Names the format modules use for these values (one value where two names mean one thing).
        Undefined = NotDefined, NotSpecified = NotDefined,
        Static = Constant,
        ReadOnAccess = OnEvent,
        ShortTermFastest = IOScan,
        Cyclical = Cyclic, ShortTermNormal = Cyclic,
        // A rate of its own: the SMBP module gives it another time base than the short-term normal rate.
        MediumTermNormal = 5
    }
}
