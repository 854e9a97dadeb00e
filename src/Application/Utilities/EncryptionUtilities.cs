/*
 * XORs the UTF-8 bytes of the text with the ASCII bytes of the key, repeating the key, and
 * Base64-encodes the result; Decrypt undoes this with the same key.
 */
using System;
using System.Linq;
using System.Text;

namespace DalleRio.Application.Utilities
{
    public static class EncryptionUtilities
    {
        public static string Encrypt(string key, string plainText)
        {
            var xors = Encoding.ASCII.GetBytes(key);
            // An empty key makes i % 0 throw DivideByZeroException for any non-empty text.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText).Select((x, i) => (byte)(x ^ xors[i % xors.Length])).ToArray());
        }

        public static string Decrypt(string key, string encryptedText)
        {
            var xors = Encoding.ASCII.GetBytes(key);
            return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedText).Select((x, i) => (byte)(x ^ xors[i % xors.Length])).ToArray());
        }
    }
}
