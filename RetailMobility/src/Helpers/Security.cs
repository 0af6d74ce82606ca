/*
 * Decrypts base64 text produced with a password. The decoded bytes start with a 16-byte salt and a
 * 4-byte field, followed by the AES ciphertext, and both the key and the IV are derived from the
 * password and salt with PBKDF2.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace RetailMobility.Helpers
{
    internal sealed class Security
    {
        private Security()
        {
            //Only construct this class internally
        }

        /// <summary>
        /// Decrypts a string using AES-128
        /// </summary>
        /// <param name="strCipherText">The ciphertext encoded in base64</param>
        /// <param name="strPassword">Password used to encrypt the original plaintext</param>
        /// <returns>The plaintext decrypted and decoded into UTF8</returns>
        public static string Decrypt(string strCipherText, string strPassword)
        {
            byte[] abytCipherText = Convert.FromBase64String(strCipherText);

            byte[] abytSalt = new byte[16];
            byte[] abytIV = new byte[4];
            // The ciphertext length is the decoded length minus 20; input shorter than 20 bytes
            // gives a negative size, and the array creation throws OverflowException.
            byte[] abytData = new byte[abytCipherText.Length - abytSalt.Length - abytIV.Length];

            Array.Copy(abytCipherText, 0, abytSalt, 0, abytSalt.Length);
            Array.Copy(abytCipherText, abytSalt.Length, abytIV, 0, abytIV.Length);
            Array.Copy(abytCipherText, abytSalt.Length + abytIV.Length, abytData, 0, abytCipherText.Length - abytSalt.Length - abytIV.Length);

            byte[] abytKeyBuffer, abytIVBuffer;

            using (var dbDerriveBytes = new Rfc2898DeriveBytes(strPassword, abytSalt))
            {
                // Two successive 16-byte reads from the same derivation give different bytes: the
                // first becomes the AES-128 key and the second the IV.
                abytKeyBuffer = dbDerriveBytes.GetBytes(128 / 8);
                abytIVBuffer = dbDerriveBytes.GetBytes(128 / 8);
            }

            byte[] abytPlaintext;

            using (MemoryStream msMemoryStream = new MemoryStream())
            {
                using (AesCryptoServiceProvider aCrypto = new AesCryptoServiceProvider())
                {
                    using (CryptoStream csCryptoStream = new CryptoStream(msMemoryStream, aCrypto.CreateDecryptor(abytKeyBuffer, abytIVBuffer), CryptoStreamMode.Write))
                    {
                        csCryptoStream.Write(abytData, 0, abytData.Length);
                        // FlushFinalBlock checks and strips the padding, so a wrong password or
                        // damaged data usually throws CryptographicException here.
                        csCryptoStream.FlushFinalBlock();
                    }
                }
                abytPlaintext = msMemoryStream.ToArray();
            }

            return UTF8Encoding.UTF8.GetString(abytPlaintext);
        }
    }
}
