/*
 * Encrypts and decrypts strings with AES, deriving both the key and the IV from a password through
 * PBKDF2 over a fixed salt. Encrypt turns UTF-8 text into Base64 ciphertext and Decrypt reverses
 * it. The two only round-trip when they use the same salt, the same iteration count and the same
 * order of GetBytes calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LicenseApi
{
    public class CCryptoHelper
    {
        // 定义salt
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="plainText">要加密的明文</param>
        /// <param name="password">加密密钥</param>
        /// <returns>Base64编码的加密结果</returns>
        public static string Encrypt(string plainText, string password)
        {
            using (Aes aes = Aes.Create())
            {
                // 使用PBKDF2生成密钥和初始化向量
                using (var deriveBytes = new Rfc2898DeriveBytes(password, Salt, 10090))
                {
                    // Rfc2898DeriveBytes yields one continuous byte stream, so the key takes the
                    // first 32 bytes and the IV the next 16; swapping the calls would change both
                    // values and stop existing data from decrypting.
                    aes.Key = deriveBytes.GetBytes(32); // 使用32字节密钥(AES-256)
                    aes.IV = deriveBytes.GetBytes(16);  // 使用16字节初始化向量
                }

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] bytesPlainText = Encoding.UTF8.GetBytes(plainText);
                        csEncrypt.Write(bytesPlainText, 0, bytesPlainText.Length);
                    }
                    // The ciphertext is read only after the CryptoStream is disposed, because
                    // disposal writes the final padded block; MemoryStream.ToArray still works on
                    // the closed stream.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="cipherText">Base64编码的密文</param>
        /// <param name="password">解密密钥</param>
        /// <returns>解密后的明文</returns>
        public static string Decrypt(string cipherText, string password)
        {
            using (Aes aes = Aes.Create())
            {
                // 使用相同的PBKDF2参数确保密钥一致
                using (var deriveBytes = new Rfc2898DeriveBytes(password, Salt, 10090))
                {
                    aes.Key = deriveBytes.GetBytes(32);
                    aes.IV = deriveBytes.GetBytes(16);
                }

                // FromBase64String throws FormatException for text that is not valid Base64, and a
                // wrong password usually shows up as a CryptographicException when the padding is
                // checked.
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // StreamReader decodes as UTF-8 by default, which matches the encoding
                            // used in Encrypt.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
