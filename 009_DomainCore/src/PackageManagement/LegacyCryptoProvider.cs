/*
 * Reads legacy package streams, choosing a decoder from the first 10 bytes. Either fixed header
 * selects TripleDES decryption of the data after the header, and the second header also inflates
 * the result with Deflate. Any other start is copied unchanged from offset 0. Every decoder seeks,
 * so inputStream must be seekable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace Domain.Core.PackageManagement
{
    /// <summary>
    /// Support for old turf based encryption.
    /// </summary>
    internal class LegacyCryptoProvider
    {
        /// <summary>
        /// The header read moves inputStream's position, and each decoder then seeks to where its
        /// own data begins.
        /// </summary>
        internal static void DecryptStream( Stream inputStream, Stream outputStream )
        {
            GetLegacyStreamDecrypt( inputStream ).Decrypt( inputStream, outputStream );
        }

        private static IDecryptor GetLegacyStreamDecrypt( Stream inputStream )
        {
            // A stream shorter than 10 bytes leaves zeros at the end of this buffer. It cannot
            // then equal either header, whose last bytes are nonzero, so it is passed through.
            var legacyTripleDesHeader = new byte[10];
            // Dont need to seek here, just read byte to check codec before doing decryption
            inputStream.Read( legacyTripleDesHeader, offset: 0, count: 10 );

            // Codec Type
            if( legacyTripleDesHeader.SequenceEqual( CodecHeaders.TripleDesHeader ) )
            {
                return new TripleheaderDecryptor();
            }

            if( legacyTripleDesHeader.SequenceEqual( CodecHeaders.NewTripleDesHeader ) )
            {
                return new NewTripleheaderDecryptor();
            }

            return new Decryptor();
        }

        /// <summary>
        /// The two headers are 10 bytes each and differ only in their first byte. Property (24
        /// bytes) is used as the TripleDES key and Method (8 bytes, one block) as the IV.
        /// </summary>
        private static class CodecHeaders
        {
            internal static readonly byte[] Method = { 0x5F, 0x15, 0x2C, 0xFA, 0x70, 0x49, 0x72, 0x9B };
            internal static readonly byte[] TripleDesHeader = { 0x5C, 0x33, 0x75, 0x55, 0xBD, 0x4C, 0x58, 0xC8, 0xE7, 0x7F };
            internal static readonly byte[] NewTripleDesHeader = { 0x5D, 0x33, 0x75, 0x55, 0xBD, 0x4C, 0x58, 0xC8, 0xE7, 0x7F };

            internal static readonly byte[] Property =
            {
                0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17,
                0x18
            };
        }
        /// <summary>
        /// Interface for Legacy Decryption types.  This will always refer to one of the other decryptors in this class.
        /// </summary>
        private interface IDecryptor
        {
            void Decrypt( Stream inputStream, Stream outputStream );
        }

        private sealed class TripleheaderDecryptor : IDecryptor
        {
            public void Decrypt( Stream inputStream, Stream outputStream )
            {
                // Skips the 10-byte header; both headers have the same length.
                inputStream.Seek( CodecHeaders.NewTripleDesHeader.Length, SeekOrigin.Begin );

                // Uses the provider's default CBC mode and PKCS7 padding. Disposing the
                // CryptoStream closes inputStream.
                using( var key = new TripleDESCryptoServiceProvider() )
                using( var transform = key.CreateDecryptor( CodecHeaders.Property, CodecHeaders.Method ) )
                using( var stream = new CryptoStream( inputStream, transform, CryptoStreamMode.Read ) )
                {
                    stream.CopyTo( outputStream );
                }
            }
        }

        private sealed class NewTripleheaderDecryptor : IDecryptor
        {
            public void Decrypt( Stream inputStream, Stream outputStream )
            {
                inputStream.Seek( CodecHeaders.NewTripleDesHeader.Length, SeekOrigin.Begin );

                using( var key = new TripleDESCryptoServiceProvider() )
                using( var transform = key.CreateDecryptor( CodecHeaders.Property, CodecHeaders.Method ) )
                using( var stream = new CryptoStream( inputStream, transform, CryptoStreamMode.Read ) )
                using( var stream2 = new DeflateStream( stream, CompressionMode.Decompress, leaveOpen: true ) )
                {
                    // Decrypted bytes are inflated before they reach outputStream. Because of
                    // leaveOpen, disposing the Deflate stream leaves the CryptoStream open, and
                    // its own using disposes it.
                    stream2.CopyTo( outputStream );
                }
            }
        }

        private sealed class Decryptor : IDecryptor
        {
            public void Decrypt( Stream inputStream, Stream outputStream )
            {
                // Rewinds past the header read, so the whole stream, those 10 bytes included, is
                // copied. inputStream is left open.
                inputStream.Seek( 0, SeekOrigin.Begin );
                inputStream.CopyTo( outputStream );
            }
        }
    }
}
