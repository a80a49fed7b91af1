using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EncryptDecypt
{
    /// <summary>
    /// Encrypts and decrypts text with AES keyed by a pass phrase: the key is the SHA-256 of the
    /// phrase and the IV its first 16 bytes; the cipher text is written as hex.
    /// </summary>
    public class ClsEncryptDecrypt
    {
        public string fnEncrypt(string strText, string strKey)
        {
            using (Aes aesAlg = Aes.Create())
            using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(fnKey(strKey), fnIV(strKey)))
            {
                byte[] bt = Encoding.UTF8.GetBytes(strText);
                byte[] enc = encryptor.TransformFinalBlock(bt, 0, bt.Length);
                StringBuilder hex = new StringBuilder(enc.Length * 2);
                foreach (byte b in enc)
                    hex.AppendFormat("{0:x2}", b);
                return hex.ToString();
            }
        }

        public string fnDecrypt(string strText, string strKey)
        {
            byte[] enc = new byte[strText.Length / 2];
            for (int i = 0; i < enc.Length; i++)
                enc[i] = Convert.ToByte(strText.Substring(i * 2, 2), 16);
            using (Aes aesAlg = Aes.Create())
            using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(fnKey(strKey), fnIV(strKey)))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(enc, 0, enc.Length));
            }
        }

        private static byte[] fnKey(string strKey)
        {
            using (SHA256 sha2 = SHA256.Create())
                return sha2.ComputeHash(Encoding.UTF8.GetBytes(strKey));
        }

        private static byte[] fnIV(string strKey)
        {
            byte[] iv = fnKey(strKey);
            Array.Resize(ref iv, 16);
            return iv;
        }
    }
}
