using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace solvilia
{
    public class TripleDESHelper
    {
        static byte[] iv = new byte[8];
        
        /// <summary>
        /// Input is zero-padded to a multiple of 8 bytes, so the ciphertext can be longer than src
        /// and decryption returns the padding too.
        /// </summary>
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
            //ECB，补零到 8 字节整数倍
            byte[] byteArray = new byte[(strArray.Length + 7) / 8 * 8];
            // Example: 13 bytes round up to (13 + 7) / 8 * 8 = 16, and the last three bytes stay
            // zero. Empty input gives an empty result.
            Array.Copy(strArray, byteArray, strArray.Length);
            return Process(true, byteArray, Key);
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
            // Any failure, such as a bad key size or a length that is not a multiple of 8, yields
            // null instead of throwing.
            try
            {
                return Process(false, Value, Key);
            }
            catch (Exception error)
            {
                return null;
            }
        }

        /// <summary>
        /// 3DES-EDE ECB 按块处理，长度须为 8 的整数倍。
        /// 不用 TripleDESCryptoServiceProvider：Mono 的实现拒绝含弱 DES 子密钥的密钥（如 UID 后补零）
        /// </summary>
        private static byte[] Process(bool forEncryption, byte[] src, byte[] key)
        {
            IBlockCipher engine = new DesEdeEngine();
            // The key must be 16 or 24 bytes. A 16-byte key reuses its first 8 bytes as the third
            // DES key.
            engine.Init(forEncryption, new KeyParameter(key));
            byte[] data = new byte[src.Length];
            // Each 8-byte block is processed on its own (ECB). A trailing partial block makes
            // ProcessBlock throw.
            for (int i = 0; i < src.Length; i += engine.GetBlockSize())
            {
                engine.ProcessBlock(src, i, data, i);
            }
            return data;
        }
    }
}
