using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace solvilia
{
    public class TripleDESHelper
    {
        static byte[] iv = new byte[8];
        
        public static byte[] TripleDESEncrypt(byte[] src,byte[] key)
        {
            return Encrypt(src,key,iv);
        }

        /// <summary>
        /// 3DES进行解密
        /// </summary>
        /// <param name="src">待解密的内容</param>
        /// <param name="key">密钥</param>
        /// <returns>解密之后的数据</returns>
        public static byte[] TripleDESDecrypt(byte[] src, byte[] key)
        {
            return Decrypt(src, key, iv);
        }

        /// <summary>
        /// 3DES加密
        /// </summary>
        /// <param name="strArray"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        private static byte[] Encrypt(byte[] strArray, byte[] Key, byte[] IV)
        {
            MemoryStream memoryStream = new MemoryStream();
            SymmetricAlgorithm symmetricAlgorithm = new TripleDESCryptoServiceProvider();
            symmetricAlgorithm.KeySize = 128;
            symmetricAlgorithm.Mode = CipherMode.ECB;
            symmetricAlgorithm.Padding = PaddingMode.Zeros;
            CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
            cryptoStream.Write(strArray, 0, strArray.Length);
            cryptoStream.FlushFinalBlock();
            byte[] byteArray = memoryStream.ToArray();
            cryptoStream.Close();
            memoryStream.Close();
            return byteArray;
        }

        /// <summary>
        /// 3DES解密
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        private static byte[] Decrypt(byte[] Value, byte[] Key, byte[] IV)
        {
            try
            {
                SymmetricAlgorithm mCrypto = new TripleDESCryptoServiceProvider();
                mCrypto.KeySize = 128;
                mCrypto.Mode = CipherMode.ECB;
                mCrypto.Padding = PaddingMode.Zeros;
                MemoryStream memStream = new MemoryStream(Value);
                CryptoStream decStream = new CryptoStream(memStream, mCrypto.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
                byte[] data = new byte[Value.Length];
                decStream.Read(data, 0, data.Length);
                memStream.Close();
                decStream.Close();
                return data;
            }
            catch (Exception error)
            {
                return null;
            }
        }
    }
}
