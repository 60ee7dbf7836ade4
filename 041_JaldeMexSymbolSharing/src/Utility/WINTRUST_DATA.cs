/*
 * Lays out, field by field, the trust-data structure WinVerifyTrust reads, plus classes of
 * constants for its choice and flag fields. The constructor fills it for a silent file check: no
 * UI, no revocation, a verify action, and a copy of the given WINTRUST_FILE_INFO marshalled into a
 * new HGlobal block that Dispose releases. Field order must match the native layout, because a
 * struct is sequential by default and StructureToPtr copies fields in that order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace JaldeMex.SymbolSharing.Utility
{
    internal struct WINTRUST_DATA : IDisposable
    {
        /// <summary>
        /// Holds the structure's own marshalled size, which the API reads to tell which form of the
        /// structure it got.
        /// </summary>
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UInt32 dwUIChoice;
        public UInt32 dwRevocationChecks;
        public UInt32 dwUnionChoice;
        /// <summary>
        /// Points at the file-info copy while dwUnionChoice is WTD_CHOICE_FILE; Dispose relies on
        /// that pairing.
        /// </summary>
        public IntPtr pInfoStruct;
        public UInt32 dwStateAction;
        public IntPtr hWVTStateData;
        /// <summary>
        /// Private, yet still marshalled, since StructureToPtr copies private fields too; the
        /// constructor leaves it zero.
        /// </summary>
        private IntPtr pwszURLReference;
        public UInt32 dwProvFlags;
        public UInt32 dwUIContext;

        // constructor for silent WinTrustVerifyAction
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            // WTD_UI_NONE - because we are using this for reading silently files from DLL
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = WINTRUST_DATA_UICHOICE.WTD_UI_NONE;
            dwRevocationChecks = WINTRUST_DATA_REVOCATION_CHECKS.WTD_REVOKE_NONE;
            // we always work with file
            dwUnionChoice = WINTRUST_DATA_UNIONCCHOICE.WTD_CHOICE_FILE;
            // struct with information about our file
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // false: the block is new, so there is no old content to release first.
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            // no state on first call
            dwStateAction = WINTRUST_DATA_STATEACTION.WTD_STATEACTION_VERIFY;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            // we do not need revocation information
            dwProvFlags = WINTRUST_DATA_PROVIDER_FLAGS.WTD_REVOCATION_CHECK_NONE | WINTRUST_DATA_PROVIDER_FLAGS.WTD_SAFER_FLAG;
            dwUIContext = WINTRUST_DATA_UI_CONTEXT.WTD_UICONTEXT_EXECUTE;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Only the file choice owns pInfoStruct; DestroyStructure frees the marshalled path
            // string inside it before FreeHGlobal releases the block.
            if (dwUnionChoice == WINTRUST_DATA_UNIONCCHOICE.WTD_CHOICE_FILE)
            {
                if (pInfoStruct != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(pInfoStruct);
                }
            }
        }
    }

    /// <summary>
    /// Values for dwUIChoice; the constructor uses WTD_UI_NONE (2).
    /// </summary>
    internal class WINTRUST_DATA_UICHOICE
    {
        public const UInt32 WTD_UI_ALL = 1;
        public const UInt32 WTD_UI_NOBAD = 3;
        public const UInt32 WTD_UI_NOGOOD = 4;
        public const UInt32 WTD_UI_NONE = 2;
    }

    /// <summary>
    /// Values for dwRevocationChecks.
    /// </summary>
    internal class WINTRUST_DATA_REVOCATION_CHECKS
    {
        public const UInt32 WTD_REVOKE_NONE = 0x00000000;
        public const UInt32 WTD_REVOKE_WHOLECHAIN = 0x00000001;
    }

    /// <summary>
    /// Values for dwUnionChoice, which says what pInfoStruct points to.
    /// </summary>
    internal class WINTRUST_DATA_UNIONCCHOICE
    {
        public const UInt32 WTD_CHOICE_FILE = 1;
        public const UInt32 WTD_CHOICE_CATALOG = 2;
        public const UInt32 WTD_CHOICE_BLOB = 3;
        public const UInt32 WTD_CHOICE_SIGNER = 4;
        public const UInt32 WTD_CHOICE_CERT = 5;
    }

    /// <summary>
    /// Values for dwStateAction; the constructor uses VERIFY (1) with no state handle.
    /// </summary>
    internal class WINTRUST_DATA_STATEACTION
    {
        public const UInt32 WTD_STATEACTION_IGNORE = 0x00000000;
        public const UInt32 WTD_STATEACTION_VERIFY = 0x00000001;
        public const UInt32 WTD_STATEACTION_CLOSE = 0x00000002;
        public const UInt32 WTD_STATEACTION_AUTO_CACHE = 0x00000003;
        public const UInt32 WTD_STATEACTION_AUTO_CACHE_FLUSH = 0x00000004;
    }

    /// <summary>
    /// Bit flags ORed together into dwProvFlags.
    /// </summary>
    internal class WINTRUST_DATA_PROVIDER_FLAGS
    {
        public const UInt32 WTD_USE_IE4_TRUST_FLAG = 0x00000001;
        public const UInt32 WTD_NO_IE4_CHAIN_FLAG = 0x00000002;
        public const UInt32 WTD_NO_POLICY_USAGE_FLAG = 0x00000004;
        public const UInt32 WTD_REVOCATION_CHECK_NONE = 0x00000010;
        public const UInt32 WTD_REVOCATION_CHECK_END_CERT = 0x00000020;
        public const UInt32 WTD_REVOCATION_CHECK_CHAIN = 0x00000040;
        public const UInt32 WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 0x00000080;
        public const UInt32 WTD_SAFER_FLAG = 0x00000100;
    }

    /// <summary>
    /// Values for dwUIContext.
    /// </summary>
    internal class WINTRUST_DATA_UI_CONTEXT
    {
        public const UInt32 WTD_UICONTEXT_EXECUTE = 0;
        public const UInt32 WTD_UICONTEXT_INSTALL = 1;
    }
}
