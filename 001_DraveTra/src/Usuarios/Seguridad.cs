/*
 * Provides two pairs of string helpers. Encriptar and DesEncriptar are extension methods that turn
 * a string into the Base64 of its UTF-16 bytes and back, so no key is involved. Encrypt and
 * Decrypt run text through Rijndael in CBC mode, carrying the ciphertext as Base64. Their key is
 * derived from a passphrase, and both use the same fixed IV. A value must be read back with the
 * pair that produced it, and Decrypt needs the passphrase Encrypt used.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DraveTra.Usuarios
{
    public static class  Seguridad
    {
        public static string Encriptar(this string _cadenaAencriptar)
        {
            string result = string.Empty;
            // Example: "A" becomes the UTF-16 bytes 41 00, which Base64-encode to "QQA=".
            byte[] encryted = System.Text.Encoding.Unicode.GetBytes(_cadenaAencriptar);
            result = Convert.ToBase64String(encryted);
            return result;
        }

        public static string DesEncriptar(this string _cadenaAdesencriptar)
        {
            string result = string.Empty;
            // Input that is not valid Base64 makes FromBase64String throw a FormatException.
            byte[] decryted = Convert.FromBase64String(_cadenaAdesencriptar);
            result = System.Text.Encoding.Unicode.GetString(decryted);
            return result;
        }

        /// <summary>
        /// A value in bits: divided by 8 it gives the 32-byte key requested from
        /// PasswordDeriveBytes.
        /// </summary>
        private const int keysize = 256;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            // With a null salt, the same passphrase always derives the same key, which is what
            // lets Decrypt rebuild the key Encrypt used.
            using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                byte[] keyBytes = password.GetBytes(keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // Writes the padded last block; without it, ToArray would miss the
                                // final block. Example: 5 plaintext bytes pad to 16 cipher bytes,
                                // which become 24 Base64 characters.
                                cryptoStream.FlushFinalBlock();
                                return Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The 16 ASCII characters give 16 bytes, matching the 128-bit block size Rijndael uses by
        /// default.
        /// </summary>
        private static readonly byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes("tu89geji340t89u2");
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                byte[] keyBytes = password.GetBytes(keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // Sized to the ciphertext, since decrypted text with padding
                                // removed is never longer.
                                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                                int decryptedByteCount = 0;
                                int read;
                                // Read may return fewer bytes than asked, so the loop keeps
                                // reading until it returns 0.
                                while ((read = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                                {
                                    decryptedByteCount += read;
                                }
                                // Only the bytes actually decrypted are decoded, which drops the
                                // unused tail of the buffer.
                                return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }
    }
}
