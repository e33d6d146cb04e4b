/*
 * Packs a string as Base64 of a random AES IV, the AES cipher text and an HMAC-SHA256 tag over
 * both; decryptString checks the length and the tag before it decrypts with the IV taken from the
 * front. Both keys are fixed when the type loads, so a text made in one process can be read in any
 * other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obrefen.CWW.CWWLib
{
    /// <summary>
    /// Password encryption for handing passwords over (/encpassword:, RegParams): AES with a random
    /// IV and an HMAC-SHA256 tag, as Base64 of IV + cipher text + tag. A text that encryptString did
    /// not make fails the tag check and throws.
    /// </summary>
    public class Crypt2
    {
        /// <summary>
        /// Each key is the SHA-256 of its own string, 32 bytes, so Aes runs with a 256-bit key and
        /// the MAC key differs from the cipher key.
        /// </summary>
        private static readonly byte[] CipherKey = DeriveKey("Obrefen.CWW.CWWLib.Crypt2.Cipher");
        private static readonly byte[] MacKey = DeriveKey("Obrefen.CWW.CWWLib.Crypt2.Mac");
        private const int BlockSize = 16;
        private const int TagSize = 32;

        public static string encryptString(string pvText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = CipherKey;
                aes.GenerateIV();
                MemoryStream ms = new MemoryStream();
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(pvText);
                    cs.Write(plain, 0, plain.Length);
                }
                // Read only after the CryptoStream has been disposed, which writes the final
                // padded block; reading inside the using would leave that block out.
                byte[] data = ms.ToArray();
                // The tag covers the IV as well as the cipher text. For "abc": 16 IV bytes plus
                // one padded 16-byte block plus 32 tag bytes gives 64 bytes, which is 88 Base64
                // characters.
                byte[] tag = new HMACSHA256(MacKey).ComputeHash(data);
                byte[] result = new byte[data.Length + TagSize];
                Buffer.BlockCopy(data, 0, result, 0, data.Length);
                Buffer.BlockCopy(tag, 0, result, data.Length, TagSize);
                return Convert.ToBase64String(result);
            }
        }

        public static string decryptString(string pvText)
        {
            byte[] raw = Convert.FromBase64String(pvText);
            // The shortest valid input is IV + one cipher block + tag, 64 bytes, because even an
            // empty text pads to one block.
            if (raw.Length < BlockSize * 2 + TagSize)
            {
                throw new CryptographicException("Not an encrypted string");
            }
            int dataLength = raw.Length - TagSize;
            byte[] tag = new HMACSHA256(MacKey).ComputeHash(raw, 0, dataLength);
            // Every tag byte is compared and the differences are ORed together, so the time taken
            // does not depend on where the first mismatch is.
            int difference = 0;
            for (int i = 0; i < TagSize; i++)
            {
                difference |= tag[i] ^ raw[dataLength + i];
            }
            if (difference != 0)
            {
                throw new CryptographicException("Not an encrypted string");
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = CipherKey;
                byte[] iv = new byte[BlockSize];
                Buffer.BlockCopy(raw, 0, iv, 0, BlockSize);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(raw, BlockSize, dataLength - BlockSize);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static byte[] DeriveKey(string pvPurpose)
        {
            return SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(pvPurpose));
        }
    }
}
