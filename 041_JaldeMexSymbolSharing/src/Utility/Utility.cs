using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Windows;

namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// The AddressCopyResolver
    /// </summary>
    /// <param name="OwnerItem">The Item Values Provider</param>
    /// <param name="SourceAddress">The source address</param>
    /// <param name="DestinationAddress">The destination Address</param>
    /// <returns>True if the copy took place</returns>
    public delegate bool AddressCopyResolver(IItemCommonProperties OwnerItem, SymbolAddress SourceAddress, SymbolAddress DestinationAddress);

    /// <summary>
    /// DataTypeCopyResolver
    /// </summary>
    /// <param name="SourceID">The source data type ID</param>
    /// <param name="DestinationDataType">The destination DataType</param>
    /// <returns>True if we can create an correct mapping reference</returns>
    public delegate bool DataTypeCopyResolver(string SourceID, out DataTypeBase DestinationDataType);

    #region AssemblySignInformation
    #region Enum declaration for intreop calls
    /// <summary>
    /// Interop enum: its values are passed as integers to the Windows trust verification API, so
    /// members must keep their values and order. All starts at 1 and the following members count up
    /// from it.
    /// </summary>
    internal enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    /// <summary>
    /// Selects which union member of the trust data structure is filled; File is 1 and the
    /// following members count up from it, so reordering changes the meaning of the passed value.
    /// </summary>
    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    /// <summary>
    /// None is 0 and WholeChain is 1; the value is passed to native code as is.
    /// </summary>
    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    }

    /// <summary>
    /// Values are given explicitly because the native call expects these exact numbers. A Verify
    /// call must be followed by a Close call with the same state to release native state.
    /// </summary>
    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// Bit flags that can be combined with OR; each value is a distinct bit expected by the native
    /// call.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    /// <summary>
    /// Execute is 0 and Install is 1; passed to native code as is.
    /// </summary>
    internal enum UIContext
    {
        Execute = 0,
        Install
    }
    
    /// <summary>
    /// Tells how a native buffer was allocated, so it is freed with the matching method (HGlobal or
    /// CoTaskMem).
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal = 0,
        CoTaskMem,
    }
    #endregion
    #endregion
}
