/*
 * Wraps DES with a key and IV held as strings, turning both into bytes with the platform default
 * code page on every call. Encrypt and Decrypt work on text and Base64, while EncryptFile and
 * DecryptFile work on raw file bytes. Every method pushes data through a CryptoStream in write
 * mode and calls FlushFinalBlock so the padded last block is handled. Output is undone only by the
 * matching decrypt method with the same Key and IV.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace countdown
{
    public sealed class MYdes
    {
        /// <summary>
        /// DES needs an 8-byte key and IV; any value set through Key or IV must also encode to 8
        /// bytes, or CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private string iv = "zjkmdbIV";
        private string key = "countdwn";

        /// <summary>
        /// The byte form is derived on each call, so a new value takes effect on the next
        /// operation.
        /// </summary>
        public string IV
        {
            set { iv = value; }
            get { return iv; }
        }

        public string Key
        {
            set { key = value; }
            get { return key; }
        }

        #region 加密方法
        /// <summary>
        /// DES加密方法
        /// </summary>
        public string Encrypt(string sourceString)
        {
            // Encoding.Default follows the machine's code page, so non-ASCII text can round-trip
            // differently across machines.
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] inData = Encoding.Default.GetBytes(sourceString);
                try
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        // Writes the final padded block, so output is always a multiple of 8
                        // bytes: a 5-byte input gives 8 bytes and 12 Base64 characters, and an
                        // 8-byte input gives 16 bytes.
                        cs.FlushFinalBlock();
                    }
                    // The CryptoStream's disposal closes ms, but ToArray still works on a closed
                    // MemoryStream.
                    return Convert.ToBase64String(ms.ToArray());
                }
                catch
                {
                    throw;
                }
            }

        } 
        #endregion

        #region 解密方法

        public string Decrypt(string encryptedString)
        {
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                // Non-Base64 input throws FormatException here; a wrong key or IV usually surfaces
                // as a padding CryptographicException from FlushFinalBlock.
                byte[] inData = Convert.FromBase64String(encryptedString);
                try
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        cs.FlushFinalBlock();
                    }

                    return Encoding.Default.GetString(ms.ToArray());
                }
                catch
                {
                    throw;
                }
            }

        } 

        #endregion

        #region 加密文件

        public void EncryptFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            }

            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // The whole source is read before the destination is opened with FileMode.Create,
            // which lets source and destination be the same path.
            byte[] fileBytes = File.ReadAllBytes(sourceFile);

            using (FileStream fileStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, des.CreateEncryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(fileBytes, 0, fileBytes.Length);
                        cryptoStream.FlushFinalBlock();
                    }

                }
                catch
                {
                    throw;
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites the file in place with its ciphertext as raw bytes, not Base64.
        /// </summary>
        public void EncryptFile(string sourceFile)
        {
            EncryptFile(sourceFile, sourceFile);
        } 

        #endregion

        #region 解密文件
        /// <summary>
        /// Mirror of EncryptFile using CreateDecryptor; it expects raw ciphertext bytes, so Base64
        /// text from Encrypt cannot be decrypted through it.
        /// </summary>
        public void DecryptFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            }

            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] fileBytes = File.ReadAllBytes(sourceFile);

            using (FileStream fileStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, des.CreateDecryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(fileBytes, 0, fileBytes.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites the encrypted file in place with its plaintext.
        /// </summary>
        public void DecryptFile(string sourceFile)
        {
            DecryptFile(sourceFile, sourceFile);
        } 

        #endregion
    }
}
