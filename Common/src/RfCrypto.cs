/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a 256-bit key derived from a
 * passphrase by Rfc2898DeriveBytes, with Base64 text on the outside. The four-argument pair takes
 * the salt and IV, uses VIKey when the IV is null, and prefixes the plaintext with the marker
 * "IxreVex", which Decrypt checks and strips. The two-argument pair uses the built-in salt and IV
 * and adds no marker. Encryption pads with zero bytes and decryption trims trailing NUL
 * characters, so a plaintext that itself ends in NULs comes back shorter. Text must be decrypted
 * by the same pair, with the same parameters, that encrypted it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public static class RfCrypto
    {
        // It looks like it is possible to in the future have an encryptor that uses the
        // same client key as the client. Hence, we do not use a constant here. The intention
        // is that the same code should be used in the client, so that it can login with username
        // and password.

        // This salt needs to be the same on the server
        private static readonly string SaltKey = "SALT_KEY_PLACEHOLDER";

        // Rijndael's IV is one 16-byte block; like the salt, it must match the server's.
        private static readonly string VIKey = "VI_PLACEHOLDER16";

        /// <summary>
        /// salt must give at least 8 ASCII bytes or Rfc2898DeriveBytes throws, and VI must give
        /// exactly 16 ASCII bytes, one block. For example, "abc" becomes "IxreVexabc", which is 10
        /// bytes, zero-padded to one 16-byte block and returned as 24 Base64 characters.
        /// </summary>
        public static string Encrypt(string plainText, string HashKey, string salt, string VI)
        {
            plainText = "IxreVex" + plainText;

            if (VI == null)
            {
                VI = VIKey;
            }

            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var keyBytes = new Rfc2898DeriveBytes(HashKey, Encoding.ASCII.GetBytes(salt)).GetBytes(32);
            // Zeros padding fills the last block with zero bytes and adds nothing when the length
            // is already a multiple of 16. The decryptors rely on this and trim the trailing NULs.
            var symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC, Padding = PaddingMode.Zeros};
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VI));
            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // The array is read after FlushFinalBlock has written the final padded block;
                    // read earlier, it would lack that block.
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }

                memoryStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// This overload uses the built-in salt and IV and adds no marker, so only the two-argument
        /// Decrypt can read its output.
        /// </summary>
        public static string Encrypt(string plainText, string HashKey)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var keyBytes = new Rfc2898DeriveBytes(HashKey, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
            var symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC, Padding = PaddingMode.Zeros};
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }

                memoryStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string encryptedText, string hashKey, string salt, string iv)
        {
            if (iv == null)
            {
                iv = VIKey;
            }
            var cipherTextBytes = Convert.FromBase64String(encryptedText);
            var keyBytes = new Rfc2898DeriveBytes(hashKey, Encoding.ASCII.GetBytes(salt)).GetBytes(32);
            // PaddingMode.None keeps the zero padding in the output, where it is trimmed below; a
            // PKCS7 decryptor would reject zero-padded input.
            var symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC, Padding = PaddingMode.None};
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(iv));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // The plaintext is never longer than the ciphertext, so a buffer of the same length
            // holds it.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            var plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());

            // With None padding, a wrong key, salt or IV yields garbage rather than an error, so
            // this marker check is what detects it. The exception carries no message.
            if (!plainText.StartsWith("IxreVex"))
            {
                throw new Exception();
            }

            plainText = plainText.Remove(0, "IxreVex".Length);
            return plainText;
        }

        /// <summary>
        /// This overload has no marker check, so a wrong key returns garbage text instead of
        /// throwing.
        /// </summary>
        public static string Decrypt(string encryptedText, string hashKey)
        {
            var cipherTextBytes = Convert.FromBase64String(encryptedText);
            var keyBytes = new Rfc2898DeriveBytes(hashKey, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
            var symmetricKey = new RijndaelManaged {Mode = CipherMode.CBC, Padding = PaddingMode.None};
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
