using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace seltalor.Util
{
    /// <summary>
    /// MD5 of a text (change flags of the document windows, the machine code) and DES-CBC with
    /// 8-character key and IV for the passwords kept in the INI files (Base64 text).
    /// </summary>
    public class EncryptClass
    {
        /// <summary>
        /// Upper-case hex MD5 of the UTF-8 text: 32 characters, or its middle 16 when intLength is 16.
        /// </summary>
        public static string GetMd5(string strText, int intLength = 32)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] arrHash = md5.ComputeHash(Encoding.UTF8.GetBytes(strText));
                if (intLength == 16)
                {
                    return BitConverter.ToString(arrHash, 4, 8).Replace("-", "");
                }
                return BitConverter.ToString(arrHash).Replace("-", "");
            }
        }

        /// <summary>
        /// Machine code of a hard disk: the MD5 of its serial number and model.
        /// </summary>
        public static string GetMC(string strDiskSN, string strDiskModel)
        {
            return GetMd5(strDiskSN.Trim() + (strDiskModel ?? "").Trim(), 32);
        }

        public static string DESEncrypt(string strText, string strKey, string strIV)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(Encoding.UTF8.GetBytes(strKey), Encoding.UTF8.GetBytes(strIV)), CryptoStreamMode.Write))
                {
                    byte[] arrText = Encoding.UTF8.GetBytes(strText);
                    cs.Write(arrText, 0, arrText.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string DESDecrypt(string strCipher, string strKey, string strIV)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(Encoding.UTF8.GetBytes(strKey), Encoding.UTF8.GetBytes(strIV)), CryptoStreamMode.Write))
                {
                    byte[] arrCipher = Convert.FromBase64String(strCipher);
                    cs.Write(arrCipher, 0, arrCipher.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
