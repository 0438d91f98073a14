/*
 * Encrypts and decrypts strings with AES behind the ICrypto contract. CreaAes turns the shared
 * secret and a salt into an AES key with Rfc2898DeriveBytes at 10000 iterations. EncryptStringAES
 * draws a fresh random salt, so the same text and secret give a different result each call.
 * DecryptStringAES reads the salt and IV back from the same offsets and rebuilds the key. Both
 * sides must agree on SaltSize and the iteration count, or decryption cannot recover the key.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MagicCrypto
{
    public interface ICrypto
    {
        string EncryptStringAES(string plainText, string sharedSecret);
        string DecryptStringAES(string cipherText, string sharedSecret);
    }

    /// <summary>
    /// AES with a key derived from the shared secret; salt and IV travel in front of the cipher text, all in Base64.
    /// </summary>
    public class Crypto : ICrypto
    {
        private const int SaltSize = 16;

        private static Aes CreaAes(string sharedSecret, byte[] salt)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt, 10000))
            {
                // With the default 256-bit AES key size this takes 256 / 8 = 32 bytes from the
                // derivation.
                aes.Key = key.GetBytes(aes.KeySize / 8);
            }
            return aes;
        }

        public string EncryptStringAES(string plainText, string sharedSecret)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (Aes aes = CreaAes(sharedSecret, salt))
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(salt, 0, salt.Length);
                // The IV is the random one Aes.Create generated, 16 bytes for AES's 128-bit block.
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (StreamWriter sw = new StreamWriter(cs))
                {
                    sw.Write(plainText);
                }
                // The CryptoStream is disposed first so the final padded block is in the buffer;
                // MemoryStream.ToArray still works after the stream has been closed.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string DecryptStringAES(string cipherText, string sharedSecret)
        {
            // Input shorter than the 16-byte salt plus the 16-byte IV makes the copies below
            // throw.
            byte[] bytes = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            // Salt sits in bytes 0–15, the IV in bytes 16–31, and the cipher text starts at byte
            // 32.
            Array.Copy(bytes, salt, SaltSize);
            using (Aes aes = CreaAes(sharedSecret, salt))
            {
                // BlockSize is 128 bits, so 128 / 8 = 16 bytes.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(bytes, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                using (MemoryStream ms = new MemoryStream(bytes, SaltSize + iv.Length, bytes.Length - SaltSize - iv.Length))
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    // StreamReader and StreamWriter both default to UTF-8, so the text comes back
                    // with the encoding it was written in.
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
