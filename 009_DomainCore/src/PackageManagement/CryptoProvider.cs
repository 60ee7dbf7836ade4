/*
 * Encrypts and decrypts package streams with AES in CBC mode under a key derived from a password
 * by PBKDF2. It also signs and checks a stream with HMAC-SHA512 under a second key derived with
 * its own salt. Encrypt creates a fresh salt and IV and returns them in an EncryptionInfo.
 * Decrypt, GenerateSignature and ValidateSignature all read that EncryptionInfo back, and the
 * signature also covers its IV. No state is kept between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using static Bellero.Shared.Exceptions;
using static Bellero.Shared.SecureStringHelper;

namespace Domain.Core.PackageManagement
{
    public class CryptoProvider
    {
        /// <summary>
        /// Rebuilds the key from the stored Salt and SpinCount, using BlockSize as the key length
        /// (16 bytes by default). It then streams the ciphertext from inputStream's current
        /// position. Invalid Base64 in Salt or Iv throws FormatException before any data is read.
        /// </summary>
        public void Decrypt( Stream inputStream, Stream outputStream, EncryptionInfo encryptionInfo, SecureString password )
        {
            if( inputStream == null )
            {
                throw ArgumentNull( nameof( inputStream ) );
            }

            if( outputStream == null )
            {
                throw ArgumentNull( nameof( outputStream ) );
            }

            if( encryptionInfo == null )
            {
                throw ArgumentNull( nameof( encryptionInfo ) );
            }

            if( password == null )
            {
                throw ArgumentNull( nameof( password ) );
            }

            byte[] derivedPassword = DerivePassword(
                password,
                Convert.FromBase64String( encryptionInfo.Salt ),
                encryptionInfo.BlockSize,
                encryptionInfo.SpinCount );

            byte[] iv = Convert.FromBase64String( encryptionInfo.Iv );

            // CreateAlgorithm throws NotSupportedException for any EncryptionAlgorithm other than
            // the one name it knows. Disposing the CryptoStream also closes inputStream.
            using( SymmetricAlgorithm algorithm = CreateAlgorithm( encryptionInfo ) )
            using( ICryptoTransform decryptor = algorithm.CreateDecryptor( derivedPassword, iv ) )
            using( CryptoStream cryptoStream = new CryptoStream( inputStream, decryptor, CryptoStreamMode.Read ) )
            {
                cryptoStream.CopyTo( outputStream );
            }
        }

        /// <summary>
        /// Salt length comes from KeySize and key length from BlockSize, 16 bytes each by default.
        /// These match what Decrypt derives from the same defaults.
        /// </summary>
        public EncryptionInfo Encrypt( Stream inputStream, Stream outputStream, SecureString password )
        {
            if( inputStream == null )
            {
                throw ArgumentNull( nameof( inputStream ) );
            }

            if( outputStream == null )
            {
                throw ArgumentNull( nameof( outputStream ) );
            }

            if( password == null )
            {
                throw ArgumentNull( nameof( password ) );
            }

            EncryptionInfo encryptionInfo = new EncryptionInfo();
            byte[] salt = CreateSalt( encryptionInfo.KeySize );
            encryptionInfo.Salt = Convert.ToBase64String( salt );
            byte[] derivedPassword = DerivePassword( password, salt, encryptionInfo.BlockSize, encryptionInfo.SpinCount );

            using( SymmetricAlgorithm algorithm = CreateAlgorithm() )
            {
                // Reading IV from a new Aes instance gives a random IV. The same bytes are stored
                // in the info and passed to the encryptor, so Decrypt gets the IV the data was
                // encrypted with.
                byte[] iv1 = algorithm.IV;
                encryptionInfo.Iv = Convert.ToBase64String( algorithm.IV );

                using( ICryptoTransform encryptor = algorithm.CreateEncryptor( derivedPassword, iv1 ) )
                using( CryptoStream cryptoStream = new CryptoStream( outputStream, encryptor, CryptoStreamMode.Write ) )
                {
                    // Rewinds first, so inputStream must be seekable and is encrypted whole
                    // whatever its earlier position.
                    inputStream.Position = 0;
                    inputStream.CopyTo( cryptoStream );

                    // The value is returned before the using blocks end. Disposing the
                    // CryptoStream then writes the final PKCS7-padded block and closes
                    // outputStream, so the output is complete only once Encrypt has returned.
                    return encryptionInfo;
                }
            }
        }

        /// <summary>
        /// A new random salt is drawn on each call, so two signatures of the same data differ;
        /// ValidateSignature reuses the salt stored here. From encryptionInfo only the Iv is used.
        /// </summary>
        public SignatureInfo GenerateSignature( Stream inputStream, EncryptionInfo encryptionInfo, SecureString password )
        {
            if( inputStream == null )
            {
                throw ArgumentNull( nameof( inputStream ) );
            }

            if( encryptionInfo == null )
            {
                throw ArgumentNull( nameof( encryptionInfo ) );
            }

            if( password == null )
            {
                throw ArgumentNull( nameof( password ) );
            }

            SignatureInfo signatureInfo = new SignatureInfo();

            using( HMACSHA512 hash = new HMACSHA512() )
            {
                var salt = CreateSalt( signatureInfo.SaltSize );
                // Key length is KeySize / 8; with the default KeySize of 32 that is 4 bytes.
                var derivedPassword = DerivePassword( password, salt, signatureInfo.KeySize / 8, signatureInfo.SpinCount );
                hash.Key = derivedPassword;
                signatureInfo.Salt = Convert.ToBase64String( salt );

                // The fixed bytes {0, 1} and then the IV are appended after the data's HMAC.
                // ValidateSignature uses the same bytes in the same order, and any change here
                // breaks every stored signature.
                var info = new byte[] { 0, 1 };
                var signature = ComputeHash( hash, inputStream, info, Convert.FromBase64String( encryptionInfo.Iv ) );
                signatureInfo.Signature = Convert.ToBase64String( signature );
                return signatureInfo;
            }
        }

        /// <summary>
        /// Recomputes the HMAC with the salt, key size and spin count from signatureInfo and the IV
        /// from encryptionInfo. Hashing starts at the stream's current position, so the stream must
        /// be positioned as it was when signed.
        /// </summary>
        public bool ValidateSignature( Stream inputStream, SecureString password, EncryptionInfo encryptionInfo, SignatureInfo signatureInfo )
        {
            if( inputStream == null )
            {
                throw ArgumentNull( nameof( inputStream ) );
            }

            if( encryptionInfo == null )
            {
                throw ArgumentNull( nameof( encryptionInfo ) );
            }

            if( signatureInfo == null )
            {
                throw ArgumentNull( nameof( signatureInfo ) );
            }

            if( password == null )
            {
                throw ArgumentNull( nameof( password ) );
            }

            byte[] validSignatureHash;

            using( HMACSHA512 hash = new HMACSHA512() )
            {
                var derivedPassword = DerivePassword(
                    password,
                    Convert.FromBase64String( signatureInfo.Salt ),
                    signatureInfo.KeySize / 8,
                    signatureInfo.SpinCount );

                hash.Key = derivedPassword;

                var info = new byte[] { 0, 1 };
                validSignatureHash = ComputeHash( hash, inputStream, info, Convert.FromBase64String( encryptionInfo.Iv ) );
            }

            // A stored signature of a different length returns false; invalid Base64 throws
            // FormatException.
            return CryptoGraphicEquals( validSignatureHash, Convert.FromBase64String( signatureInfo.Signature ) );
        }

        /// <summary>
        /// With info, the algorithm name is checked first. Without it, as Encrypt calls it, the
        /// default AES setup is returned directly.
        /// </summary>
        private static SymmetricAlgorithm CreateAlgorithm( EncryptionInfo encryptionInfo = null )
        {
            SymmetricAlgorithm algorithm;

            if( encryptionInfo != null )
            {
                if( encryptionInfo.EncryptionAlgorithm != "Aes256CbcPkcs7" )
                {
                    throw new NotSupportedException( "Algorithm not supported." );
                }

                algorithm = CreateAes256CbcPkcs7();
            }
            else
            {
                algorithm = CreateAes256CbcPkcs7();
            }

            return algorithm;
        }

        /// <summary>
        /// CBC with PKCS7 padding, so ciphertext is always a whole number of 16-byte blocks.
        /// </summary>
        private static SymmetricAlgorithm CreateAes256CbcPkcs7()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.KeySize = 256;
            aes.Padding = PaddingMode.PKCS7;

            return aes;
        }

        /// <summary>
        /// Fills a buffer of the given length from the cryptographic RNG. A length below 8 gives a
        /// salt that Rfc2898DeriveBytes rejects with ArgumentException.
        /// </summary>
        private static byte[] CreateSalt( int byteLength )
        {
            byte[] data = new byte[byteLength];

            using( RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider() )
            {
                rng.GetBytes( data );

                return data;
            }
        }

        /// <summary>
        /// HMAC.ComputeHash reads the stream to its end and resets the HMAC. The TransformBlock
        /// calls that follow therefore start a second HMAC over the first result and each extra
        /// array in order. The result is HMAC(HMAC(data) || extras).
        /// </summary>
        private static byte[] ComputeHash( HMAC hmac, Stream inputStream, params byte[][] additionalBytes )
        {
            var dataHash = hmac.ComputeHash( inputStream );
            hmac.TransformBlock( dataHash, 0, dataHash.Length, null, 0 );

            foreach( var additionalByte in additionalBytes )
            {
                hmac.TransformBlock( additionalByte, 0, additionalByte.Length, null, 0 );
            }

            hmac.TransformFinalBlock( Array.Empty<byte>(), 0, 0 );

            return hmac.Hash;
        }

        // Careful. For some reason, Comparing two byte[] using the double equal sign, wasn't working.
        private static bool CryptoGraphicEquals( byte[] data1, byte[] data2 )
        {
            // Equal-length arrays are compared over every byte without stopping early. Any
            // differing pair leaves a nonzero difference in compareLog through OR; for example, 5
            // - 7 = -2 makes the result false.
            int compareLog = 0;

            if( data1.Length != data2.Length )
            {
                return false;
            }

            for( int i = 0; i < data1.Length; i++ )
            {
                compareLog |= data1[i] - data2[i];
            }

            return compareLog == 0;
        }

        /// <summary>
        /// Rfc2898DeriveBytes with this constructor runs PBKDF2 with HMAC-SHA1 for spinCount
        /// iterations. keySize is the number of bytes returned.
        /// </summary>
        private static byte[] DerivePassword( SecureString password, byte[] salt, int keySize, int spinCount )
        {
            using( Rfc2898DeriveBytes rfcKey = new Rfc2898DeriveBytes( password.ToEnumerable().ToArray(), salt, spinCount ) )
            {
                return rfcKey.GetBytes( keySize );
            }
        }
    }
}
