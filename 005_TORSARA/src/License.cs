/*
 * Decrypts an embedded, Base64-encoded Aspose licence with AES and passes it to Aspose.Pdf as a
 * stream. Init calls Decrypt, which reads StringManager.AsposeLic and hands the bytes to
 * AESDecrypt. Init then gives the shared licStream to Aspose.Pdf.License, and any exception on
 * that path makes it return false.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TORSARA
{
    /// <summary>
    /// Aspose授权
    /// </summary>
    class License
    {
        /// <summary>
        /// Holds the decrypted licence bytes. Decrypt replaces it on every call, and Init reads it
        /// straight afterwards.
        /// </summary>
        private static Stream licStream;
        static byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF, 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        static string KEYS = "YOUR_16CHAR_KEY!";        //至少16

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static byte[] AESDecrypt(byte[] text)
        {
            // Rijndael.Create defaults to 128-bit blocks, CBC and PKCS7 padding, so the 16-byte IV
            // fits. The UTF-8 key must be 16, 24 or 32 bytes, or the Key setter throws.
            SymmetricAlgorithm symm = Rijndael.Create();
            symm.Key = Encoding.UTF8.GetBytes(KEYS);
            symm.IV = IV;
            ICryptoTransform decryptor = symm.CreateDecryptor();
            byte[] dataDecrypt = new byte[text.Length];

            MemoryStream tempFile = new MemoryStream(text);
            CryptoStream decryptStream = new CryptoStream(tempFile, decryptor, CryptoStreamMode.Read);
            decryptStream.Read(dataDecrypt, 0, dataDecrypt.Length);
            decryptStream.Close();
            tempFile.Close();
            return dataDecrypt;

        }

        /// <summary>
        /// 解密权限文件
        /// </summary>
        private static void Decrypt()
        {
            try
            {
                //解密
                MemoryStream tempStream = new MemoryStream(Encoding.UTF8.GetBytes(StringManager.AsposeLic));
                StreamReader sr = new StreamReader(tempStream);
                // A malformed Base64 string throws FormatException here; the exception reaches
                // Init and becomes false.
                byte[] aseDecrtText = Convert.FromBase64String(sr.ReadToEnd());
                byte[] text = AESDecrypt(aseDecrtText);

                licStream = new MemoryStream(text);
                licStream.Position = 0;
                sr.Close();
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 初始化license
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
            try
            {
                //解密
                Decrypt();

                //授权
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(licStream);
                // Rewound after SetLicense has read it, so the stream can be read again from the
                // start.
                licStream.Position = 0;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

    }
}
