/*
 * Encrypts and decrypts strings with Rijndael, using one key and IV held in static fields shared
 * by every call, so only decrypt with those same values can read what encrypt produces. Text is
 * UTF-8 encoded before encryption and the cipher bytes travel as Base64. decrypt undoes these
 * steps in reverse order.
 */
using System;

using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace IModule
{
    public class Crypt
    {
        //暗号解読用文字基幹
        private static byte[] _key = Encoding.ASCII.GetBytes("PLACEHOLDER-KEY-32-BYTES-0000000");
        //暗号解読用文字コード
        private static byte[] _IV = Encoding.ASCII.GetBytes("PLACEHOLDER-IV16");

        /// <summary>
        /// 引数で指定された文字列を暗号化して返します
        /// </summary>
        /// <param name="str">暗号化したい文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string encrypt(string str)
        {
            byte[] src = Encoding.UTF8.GetBytes(str);
            RijndaelManaged rijndael = new RijndaelManaged();

            byte[] dest;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms,
                    rijndael.CreateEncryptor(_key, _IV), CryptoStreamMode.Write))
                {
                    cs.Write(src, 0, src.Length);
                    // FlushFinalBlock writes the last padded block into the MemoryStream; reading
                    // ms before it would lose that block.
                    cs.FlushFinalBlock();
                    dest = ms.ToArray();
                }
            }

            return Convert.ToBase64String(dest);
        }

        /// <summary>
        /// 引数で指定された文字列を複号化して返します
        /// </summary>
        /// <param name="str">複号化したい文字列</param>
        /// <returns>複号化された文字列</returns>
        public static string decrypt(string str)
        {
            // Input that is not valid Base64 throws FormatException here, before any decryption
            // starts.
            byte[] src = Convert.FromBase64String(str);

            RijndaelManaged rijndael = new RijndaelManaged();

            byte[] dest;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms,
                    rijndael.CreateDecryptor(_key, _IV), CryptoStreamMode.Write))
                {
                    cs.Write(src, 0, src.Length);
                    // With RijndaelManaged's default PKCS7 padding, cipher text made with another
                    // key, or a damaged string, usually fails here with a CryptographicException.
                    cs.FlushFinalBlock();
                    dest = ms.ToArray();
                }
            }

            return Encoding.UTF8.GetString(dest);
        }
    }
}
