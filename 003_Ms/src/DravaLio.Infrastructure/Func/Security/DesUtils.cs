/*
 * Encrypts and decrypts UTF-8 text with DES in CBC mode with PKCS7 padding and carries the
 * ciphertext as Base64. Encode and Decode build the cipher through Create, so with the same key,
 * Decode reverses Encode.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DravaLio.Infrastructure.Func.Security
{
    /// <summary>
    /// DES-CBC加解密,密钥和向量均为8位key,密文为Base64
    /// </summary>
    public static class DesUtils
    {
        public static string Encode(string text, string key)
        {
            using (var des = Create(key))
            using (var encryptor = des.CreateEncryptor())
            {
                // A null text throws here before any encryption.
                var input = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        public static string Decode(string text, string key)
        {
            using (var des = Create(key))
            using (var decryptor = des.CreateDecryptor())
            {
                // Input that is not valid Base64 throws FormatException before decryption starts.
                var input = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static DES Create(string key)
        {
            // DES needs exactly 8 key bytes, so a key whose UTF-8 form is not 8 bytes long makes
            // the Key setter throw; a Chinese character counts as 3 bytes.
            var keyBytes = Encoding.UTF8.GetBytes(key);
            var des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = keyBytes;
            des.IV = keyBytes;
            return des;
        }
    }
}
