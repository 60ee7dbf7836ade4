/*
 * Converts between SecureString and plain strings, and compares or enumerates SecureString
 * contents by copying them into unmanaged BSTR or global buffers. Those buffers are zeroed and
 * freed in finally blocks, so each unmanaged copy lives only for one call or one enumeration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace Bellero.Shared
{
    public static class SecureStringHelper
    {
        /// <summary>
        /// Converts SecureString to plain string. Please be aware that if you use 
        /// this method you are destroying entire purpose of SecureString (i. e. security). 
        /// </summary>
        /// <param name="securePassword">SecureString password to convert</param>
        /// <returns>Plain string that represents SecureString</returns>
        public static string ConvertToUnSecureString(SecureString securePassword)
        {
            // Null maps to null without any unmanaged allocation.
            if (securePassword == null)
                return null;

            var unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, including when the conversion
                // throws.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public static SecureString ConvertToSecureString(string password)
        {
            // Empty input returns null rather than an empty SecureString, so "" sent through both
            // conversions comes back as null.
            if (string.IsNullOrEmpty(password))
                return null;

            using var securePassword = new SecureString();
            foreach (var c in password)
            {
                securePassword.AppendChar(c);
            }

            // A copy is returned because the using declaration disposes the original when the
            // method exits; the copy is neither disposed nor made read-only.
            return securePassword.Copy();
        }

        public static bool IsEqual(SecureString secureString1, SecureString secureString2)
        {
            var bstrA = IntPtr.Zero;
            var bstrB = IntPtr.Zero;

            try
            {
                bstrA = Marshal.SecureStringToBSTR(secureString1);
                bstrB = Marshal.SecureStringToBSTR(secureString2);

                // Compare the length of the SecureStrings
                var lengthA = Marshal.ReadInt32(bstrA, -4);
                // The four bytes before a BSTR pointer hold its length in bytes, not characters,
                // so "ab" gives 4 and the loop below walks every byte of both strings.
                var lengthB = Marshal.ReadInt32(bstrB, -4);

                if (lengthA == lengthB)
                {
                    // Now compare the content of the SecureStrings
                    for (var i = 0; i < lengthA; i++)
                    {
                        var charA = Marshal.ReadByte(bstrA, i);
                        var charB = Marshal.ReadByte(bstrB, i);
                        if (charA != charB)
                            return false;
                    }
                }
                else
                {
                    return false; // Special case: lengths aren't equal
                }

                return true;
            }
            finally
            {
                // Free the unmanaged memory that the marshaller allocated during conversion
                if (bstrB != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstrB);
                if (bstrA != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstrA);
            }
        }

        /// <summary>
        /// Works as an iterator: nothing is allocated until enumeration starts, and the BSTR is
        /// freed when the loop ends or the enumerator is disposed, which foreach does even when the
        /// caller stops early; each UTF-16 character yields two bytes.
        /// </summary>
        public static IEnumerable<byte> ToEnumerable(this SecureString secureString)
        {

            var bStr = IntPtr.Zero;

            try
            {
                bStr = Marshal.SecureStringToBSTR(secureString);

                var length = Marshal.ReadInt32(bStr, -4);

                for (var i = 0; i < length; i++)
                {
                    yield return Marshal.ReadByte(bStr, i);
                }
            }
            finally
            {
                if (bStr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bStr);
            }
        }

        public static bool IsNullOrEmpty(SecureString value)
        {
            // Checks only Length, without copying the contents anywhere.
            return value == null || value.Length == 0;
        }
    }
}
