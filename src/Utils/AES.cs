/*
 * Encrypts and decrypts strings with AES in ECB mode using PKCS7 padding. Any passphrase becomes a
 * 256-bit key by hashing its UTF-8 bytes with SHA-256. Ciphertext travels as Base64. Both
 * directions log and return null on any failure, such as a wrong key or malformed Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarmeRo.Utils
{
    class AES
    {
        #region EncryptECB
        public static string EncryptECB(string text, string key)
        {
            try
            {
                using (Aes aes = CreateAes(key))
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("EncryptECB::" + e.ToString());
                return null;
            }
        }
        #endregion

        #region DecryptECB
        public static string DecryptECB(string text, string key)
        {
            try
            {
                using (Aes aes = CreateAes(key))
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("DecryptECB::" + e.ToString());
                return null;
            }
        }
        #endregion

        #region CreateAes
        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            // ECB uses no IV, so the key is the only thing needed to decrypt the Base64 text.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                // The 32-byte hash selects AES-256, so a passphrase of any length yields a valid
                // key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
        #endregion
    }
}
