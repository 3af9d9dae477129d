/*
 * Password-based AES-256 in CBC mode with PKCS7 padding, for strings as base64 and for files. Each
 * encryption draws a fresh random 16-byte salt, derives the key from the password with PBKDF2,
 * generates a new IV and writes salt, then IV, then ciphertext. Decryption reads that same layout
 * back, so the encrypting and decrypting methods must keep this order. Every method replaces an
 * empty password with one fixed built-in password, so callers that pass none all share one key
 * source.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace StaticResource
{
    public class AesEncryption
    {
        private static byte[] GenerateKeyFromPassword(string password, byte[] salt)
        {
            // PBKDF2 with SHA-256 and 100000 iterations yields 32 bytes, which makes the Aes
            // instance use a 256-bit key. The same password and salt always give the same key.
            using (var keyDerivationFunction = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
            {
                return keyDerivationFunction.GetBytes(32);
            }
        }

        public static string EncryptToString(string plainText, string password = "")
        {
            if (password == string.Empty) password = "<encryption-password>";
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                // A new salt on each call means the same text encrypts differently each time.
                byte[] salt = RandomNumberGenerator.GetBytes(16);
                aesAlg.Key = GenerateKeyFromPassword(password, salt);
                aesAlg.GenerateIV();

                using (var msEncrypt = new MemoryStream())
                {
                    // Prepend salt and IV to the encrypted content
                    msEncrypt.Write(salt, 0, salt.Length);
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt, Encoding.UTF8))
                    {
                        swEncrypt.Write(plainText);
                    }

                    // Closing the CryptoStream above writes the final padded block, so the array
                    // is read only after the inner usings end. For example, 5 plaintext bytes pad
                    // to 16; adding 32 bytes of salt and IV gives 48 bytes, or 64 base64
                    // characters.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        public static string DecryptFromString(string encryptedText, string password = "")
        {
            if (password == string.Empty) password = "<encryption-password>";
            // Invalid base64 throws a FormatException, and a decoded array shorter than 32 bytes
            // fails in the copies below.
            byte[] fullCipher = Convert.FromBase64String(encryptedText);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                byte[] salt = new byte[16];
                Array.Copy(fullCipher, 0, salt, 0, salt.Length);
                aesAlg.Key = GenerateKeyFromPassword(password, salt);

                byte[] iv = new byte[16];
                Array.Copy(fullCipher, salt.Length, iv, 0, iv.Length);
                aesAlg.IV = iv;

                // The ciphertext is everything after the first 32 bytes: in the 48-byte example,
                // the 16 bytes starting at offset 32.
                using (var msDecrypt = new MemoryStream(fullCipher, salt.Length + iv.Length, fullCipher.Length - salt.Length - iv.Length))
                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }

        public static void EncryptToFile(byte[] data, string filePath, string password = "")
        {
            if (password == string.Empty) password = "<encryption-password>";
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                // Generate a salt and derive a strong key from the password
                byte[] salt = RandomNumberGenerator.GetBytes(16);
                aesAlg.Key = GenerateKeyFromPassword(password, salt);
                aesAlg.GenerateIV();

                // FileMode.Create replaces an existing file; the CryptoStream writes the padded
                // final block when it is disposed.
                using (var fsEncrypt = new FileStream(filePath, FileMode.Create))
                {
                    // Prepend salt and IV to the file
                    fsEncrypt.Write(salt, 0, salt.Length);
                    fsEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                    using (var csEncrypt = new CryptoStream(fsEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(data, 0, data.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the raw decrypted bytes; for License.bin these are the UTF-8 JSON bytes written
        /// during activation.
        /// </summary>
        public static byte[] DecryptFromFile(string filePath, string password = "")
        {
            if (password == string.Empty) password = "<encryption-password>";
            using (var fsDecrypt = new FileStream(filePath, FileMode.Open))
            {
                // Read salt and IV from the file
                byte[] salt = new byte[16];
                // The salt is read before the IV, matching the order EncryptToFile writes them,
                // which leaves the stream positioned at the ciphertext.
                fsDecrypt.Read(salt, 0, salt.Length);

                using (var aesAlg = Aes.Create())
                {
                    aesAlg.Mode = CipherMode.CBC;
                    aesAlg.Padding = PaddingMode.PKCS7;

                    aesAlg.Key = GenerateKeyFromPassword(password, salt);

                    byte[] iv = new byte[16];
                    fsDecrypt.Read(iv, 0, iv.Length);
                    aesAlg.IV = iv;

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                        using (var csDecrypt = new CryptoStream(fsDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            csDecrypt.CopyTo(memoryStream); // Read the rest of the file
                            return memoryStream.ToArray();
                        }
                    }
                }
            }
        }

    }
}
