using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Domain.Core.Common
{
	/// <summary>
	/// Checks that a file the program loads or runs (the IOManager's communication interface
	/// library, the Lua compiler) carries a valid Authenticode signature. The check is the
	/// platform's trust verification (WinVerifyTrust); where it cannot be made, on another
	/// platform, the file is refused. No checksum list ships with the program, so a checksum check
	/// refuses too.
	/// </summary>
	internal sealed class SignatureValidator : ISignatureValidator
	{
		/// <summary>
		/// WINTRUST_ACTION_GENERIC_VERIFY_V2: verify the file's Authenticode signature and the
		/// chain of its signer.
		/// </summary>
		private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

		private const uint UiNone = 2;
		private const uint RevokeWholeChain = 1;
		private const uint ChoiceFile = 1;
		private const uint StateActionVerify = 1;
		private const uint StateActionClose = 2;

		public bool VerifySignature(string providedFilePath)
		{
			if (string.IsNullOrEmpty(providedFilePath) || !File.Exists(providedFilePath))
			{
				return false;
			}

			if (!OperatingSystem.IsWindows())
			{
				return false;
			}

			try
			{
				return VerifyTrust(Path.GetFullPath(providedFilePath));
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			catch (EntryPointNotFoundException)
			{
				return false;
			}
		}

		public bool VerifyChecksum()
		{
			return false;
		}

		public bool VerifyChecksum(string fileName)
		{
			return false;
		}

		private static bool VerifyTrust(string filePath)
		{
			var fileInfo = new WinTrustFileInfo
			{
				StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
				FilePath = filePath
			};
			var fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
			try
			{
				Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
				var data = new WinTrustData
				{
					StructSize = (uint)Marshal.SizeOf<WinTrustData>(),
					UiChoice = UiNone,
					RevocationChecks = RevokeWholeChain,
					UnionChoice = ChoiceFile,
					FileInfo = fileInfoPointer,
					StateAction = StateActionVerify
				};
				var action = GenericVerifyV2;
				var result = WinVerifyTrust(IntPtr.Zero, ref action, ref data);

				// The verification state is released whatever the result.
				data.StateAction = StateActionClose;
				WinVerifyTrust(IntPtr.Zero, ref action, ref data);
				return result == 0;
			}
			finally
			{
				Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
				Marshal.FreeHGlobal(fileInfoPointer);
			}
		}

		[DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
		private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid actionId, ref WinTrustData data);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WinTrustFileInfo
		{
			public uint StructSize;
			[MarshalAs(UnmanagedType.LPWStr)] public string FilePath;
			public IntPtr FileHandle;
			public IntPtr KnownSubject;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WinTrustData
		{
			public uint StructSize;
			public IntPtr PolicyCallbackData;
			public IntPtr SipClientData;
			public uint UiChoice;
			public uint RevocationChecks;
			public uint UnionChoice;
			public IntPtr FileInfo;
			public uint StateAction;
			public IntPtr StateData;
			public IntPtr UrlReference;
			public uint ProviderFlags;
			public uint UiContext;
			public IntPtr SignatureSettings;
		}
	}
}
