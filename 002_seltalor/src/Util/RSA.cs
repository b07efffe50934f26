using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace seltalor.Util
{
    /// <summary>
    /// RSA for the offline licence files: encrypt with a public key, decrypt with the private key (keys as
    /// RSACryptoServiceProvider XML). Text longer than one RSA block is done block by block, Base64 on disk.
    /// The key pairs are not in this copy: the getters give placeholders, so no file can be written or read.
    /// </summary>
    class RSA
    {
        private const string PUBLIC_KEY_MAC = "<RSA_PUBLIC_KEY_MAC>";
        private const string PRIVATE_KEY_MAC = "<RSA_PRIVATE_KEY_MAC>";
        private const string PUBLIC_KEY_AUTH = "<RSA_PUBLIC_KEY_AUTH>";
        private const string PRIVATE_KEY_AUTH = "<RSA_PRIVATE_KEY_AUTH>";

        public string GetPublicKeyForMAC()
        {
            return PUBLIC_KEY_MAC;
        }

        public string GetPriateKeyForMAC()
        {
            return PRIVATE_KEY_MAC;
        }

        public string GetPublicKeyForAuth()
        {
            return PUBLIC_KEY_AUTH;
        }

        public string GetPriateKeyForAuth()
        {
            return PRIVATE_KEY_AUTH;
        }

        public string Encrypt(string strText, string strPublicKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(strPublicKey);
                byte[] arrText = Encoding.UTF8.GetBytes(strText);
                int intBlock = rsa.KeySize / 8 - 11;
                List<byte> lstCipher = new List<byte>();
                for (int i = 0; i < arrText.Length; i += intBlock)
                {
                    byte[] arrPart = new byte[Math.Min(intBlock, arrText.Length - i)];
                    Array.Copy(arrText, i, arrPart, 0, arrPart.Length);
                    lstCipher.AddRange(rsa.Encrypt(arrPart, false));
                }
                return Convert.ToBase64String(lstCipher.ToArray());
            }
        }

        public string Decrypt(string strCipher, string strPrivateKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(strPrivateKey);
                byte[] arrCipher = Convert.FromBase64String(strCipher);
                int intBlock = rsa.KeySize / 8;
                List<byte> lstText = new List<byte>();
                for (int i = 0; i < arrCipher.Length; i += intBlock)
                {
                    byte[] arrPart = new byte[Math.Min(intBlock, arrCipher.Length - i)];
                    Array.Copy(arrCipher, i, arrPart, 0, arrPart.Length);
                    lstText.AddRange(rsa.Decrypt(arrPart, false));
                }
                return Encoding.UTF8.GetString(lstText.ToArray());
            }
        }
    }
}
