/*
 * A command-line tool that encrypts or decrypts one string with Rijndael, using a key and IV built
 * into the program. Main expects a mode flag and a text argument. Encryption turns the text into
 * UTF-8 bytes, encrypts them and prints Base64. Decryption reverses each of those steps.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace EncryptTest
{
    class Program
    {
        static void Main(string[] args)
        {

            // Any other argument count, or an unrecognised flag, ends the program without printing
            // anything.
            if (args.GetLength(0) == 2)
            
            {
                // The 32 ASCII bytes give a 256-bit key, and the 16-byte IV matches Rijndael's
                // default 128-bit block.
                byte[] _key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_0000000000000000");
                byte[] _IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER00");

                if (args[0].CompareTo("-Encrypt") == 0)
                {
                    Console.Write(encrypt(args[1], _key, _IV));
                }
                else if (args[0].CompareTo("-Decrypt") == 0)
                {
                    Console.Write(decrypt(args[1], _key, _IV));
                }
            }

        }

        // 暗号化する
        static string encrypt(string str, byte[]  _key, byte[] _IV)
        {
            byte[] _baseText = Encoding.UTF8.GetBytes(str);
            RijndaelManaged _rijndael = new RijndaelManaged();

            byte[] _encryptedText;

            using (MemoryStream _memoryStream = new MemoryStream())
            using (CryptoStream _cryptoStream = new CryptoStream
                   (_memoryStream, _rijndael.CreateEncryptor(_key, _IV), CryptoStreamMode.Write))
            {
                _cryptoStream.Write(_baseText, 0, _baseText.Length);
                // This writes the padded final block; without it, the last partial block would be
                // missing from the stream's array.
                _cryptoStream.FlushFinalBlock();

                _encryptedText = _memoryStream.ToArray();
            }

            return Convert.ToBase64String(_encryptedText);
        }

        // 復号する
        static string decrypt(string str, byte[] _key, byte[] _IV)
        {
            // Input that is not valid Base64 throws here, before any decryption happens.
            byte[] _baseText = Convert.FromBase64String(str);
            RijndaelManaged _rijndael = new RijndaelManaged();

            byte[] _decryptedText;

            using (MemoryStream _memoryStream = new MemoryStream())
            using (CryptoStream _cryptoStream = new CryptoStream
                       (_memoryStream, _rijndael.CreateDecryptor(_key, _IV), CryptoStreamMode.Write))
            {
                _cryptoStream.Write(_baseText, 0, _baseText.Length);
                // On decryption this removes the padding, and it throws if the wrong key produced
                // invalid padding.
                _cryptoStream.FlushFinalBlock();

                _decryptedText = _memoryStream.ToArray();
            }

            return Encoding.UTF8.GetString(_decryptedText);
        }
    }
}
