/*
 * Static helpers convert between byte arrays and text: hex strings both ways, ASCII,
 * default-encoding and GBK text, big-endian unsigned integers, and hex input split into chunks.
 * The methods share no state. Hex output is uppercase with two digits per byte, and malformed hex
 * makes the parsers throw, except StringToStringArray, which returns null instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace solvilia
{
    class Util
    {
        /// <summary>
        /// 字节数组转16进制字符串     
        /// </summary>
        /// <param name="bytes"></param> 
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] bytes, int startIndex, int length)
        {
            // Null or empty input yields an empty string; otherwise startIndex + length must stay
            // within the array, or indexing throws.
            if (bytes == null || bytes.Count() < 1)
            {
                return string.Empty;
            }

            StringBuilder hexString = new StringBuilder();
            for (int i = startIndex; i < startIndex + length; i++)
            {
                // Convert.ToString with base 16 drops the leading zero, so 0x0A gives "a", which
                // is uppercased to "A" and padded to "0A"; {0x0A, 0xFF} becomes "0AFF".
                string str = Convert.ToString(bytes[i], 16).ToUpper();
                hexString.Append(str.Length == 1 ? "0" + str : str);
            }
            return hexString.ToString();
        }

        /// <summary>
        /// 字节数组中的前nLen字节按16进制的ASCII方式转换为字符串
        /// </summary>
        /// <param name="btAryHex"></param> 
        /// <param name="nIndex"></param>
        /// <param name="nLen"></param>
        /// <returns></returns>
        public static string ByteArrayToString(Byte[] btAryHex, int nIndex, int nLen)
        {
            // Clamps the length so the range stops at the array's end: for a 5-byte array, nIndex
            // 3 and nLen 4 become nLen 2, giving four hex digits.
            if ((nIndex + nLen) > btAryHex.Length)
            {
                nLen = btAryHex.Length - nIndex;
            }
            string strVal = string.Empty;

            for (int i = nIndex; i < nIndex + nLen; i++)
            {
                string strBuf = String.Format("{0:X2}", btAryHex[i]);
                strVal += strBuf;
            }

            return strVal;
        }

        /// <summary>
        /// 将16进制字符串转换为字符数组
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToByteArray(string hexStr)
        {
            if (string.IsNullOrEmpty(hexStr))
            {
                return new byte[] { };
            }
            // Only a lowercase 0x prefix is stripped; "0X12" keeps its prefix and then fails in
            // byte.Parse.
            if (hexStr.StartsWith("0x"))
            {
                hexStr = hexStr.Remove(0, 2);
            }
            int byteLen = hexStr.Length;
            // An odd digit count cannot split into byte pairs, so it throws.
            if (byteLen % 2 == 1)
            {
                throw new ArgumentException("Invalid length of bytes:" + byteLen);
            }
            int bytesLen = byteLen / 2;
            byte[] bytes = new byte[bytesLen];
            for (int i = 0; i < bytesLen; ++i)
            {
                // Each pair of characters becomes one byte: "0x1A2B" gives {0x1A, 0x2B}; a pair
                // that is not hex throws FormatException.
                byte b = byte.Parse(hexStr.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
                bytes[i] = b;
            }
            return bytes;
        }

        /// <summary>
        /// ASCII有效数据转换为字符串
        /// </summary>
        /// <param name="asciiData"></param>
        /// <returns></returns>
        public static string ByteArrayToAsciiString(byte[] asciiData)
        {
            // Encoding.ASCII decodes bytes above 0x7F as '?'.
            return Encoding.ASCII.GetString(asciiData);
        }

        /// <summary>
        /// byte[] 转字符串
        /// </summary>
        /// <param name="ansiArray"></param>
        /// <returns></returns>
        public static string AnsiByteArrayToString(byte[] ansiArray)
        {
            // Encoding.Default depends on the runtime and system settings, so the same bytes can
            // decode differently on different machines.
            return Encoding.Default.GetString(ansiArray);
        }

        /// <summary>
        /// str => ASCII
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ASCStringToByteArray(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// GBK编码
        /// </summary>
        /// <param name="gbkString"></param>
        /// <returns></returns>
        public static byte[] GBKStringToBytes(string gbkString)
        {
            return Encoding.GetEncoding("GBK").GetBytes(gbkString);
        }

        /// <summary>
        /// GBK解码
        /// </summary>
        /// <param name="gbkBytes"></param>
        /// <returns></returns>
        public static string GBKBytesToString(byte[] gbkBytes)
        {
            return Encoding.GetEncoding("GBK").GetString(gbkBytes);
        }

        /// <summary>
        /// 获取数组中子数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] GetSubByteArray(byte[] array, int index, int length)
        {
            byte[] newBytes = new byte[length];
            // Array.Copy throws an ArgumentException when index + length runs past the source
            // array.
            Array.Copy(array, index, newBytes, 0, length);

            return newBytes;
        }

        /// <summary> 
        /// 字符转为字符数组 
        /// </summary>
        public static string[] StringToStringArray(string strValue, int nLength)
        {
            string[] strAryReturn = null;

            strValue = strValue.ToUpper();
            if (!string.IsNullOrEmpty(strValue))
            {
                ArrayList AyList = new ArrayList();
                string strBuf = string.Empty;
                int nCnt = 0;
                for (int i = 0; i < strValue.Length; i++)
                {
                    // Spaces are skipped and do not count toward a chunk, so "1a 2b3" with nLength
                    // 2 yields {"1A", "2B", "3"}.
                    if (strValue[i] == ' ')
                    {
                        continue;
                    }
                    nCnt++;
                    // Each character is tested on its own; any character other than A-F or a digit
                    // makes the whole call return null and discards chunks already built.
                    Regex regex = new Regex(@"^(([A-F])*(\d)*)$");
                    if (!regex.IsMatch(strValue.Substring(i, 1)))
                    {
                        return strAryReturn;
                    }
                    strBuf += strValue.Substring(i, 1);

                    // With nLength 0 or below this never matches, so all characters end up in one
                    // trailing entry.
                    if (nCnt == nLength)
                    {
                        AyList.Add(strBuf);
                        nCnt = 0;
                        strBuf = string.Empty;
                    }
                }
                if (!string.IsNullOrEmpty(strBuf))
                {
                    AyList.Add(strBuf);
                }

                if (AyList.Count > 0)
                {
                    strAryReturn = new string[AyList.Count];

                    AyList.CopyTo(strAryReturn);
                }
            }
            return strAryReturn;
        }

        public static byte[] StringArrayToByteArray(string[] strAryHex, int nLen)
        {
            // nLen is clamped to the entry count: {"1A", "FF", "03"} with nLen 5 gives the 3-byte
            // array {0x1A, 0xFF, 0x03}.
            if (strAryHex.Length < nLen)
            {
                nLen = strAryHex.Length;
            }
            byte[] sendBytes = new byte[nLen];

            try
            {
                int i = 0;
                foreach (string strHex in strAryHex)
                {
                    if (i >= nLen)
                    {
                        break;
                    }
                    sendBytes[i] = Convert.ToByte(strHex, 16);
                    i++;
                }
            }
            catch (Exception ex)
            {
                // The parse error is shown to the user and then rethrown, so callers still receive
                // the exception.
                MessageBox.Show(ex.Message);
                throw;
            }

            return sendBytes;
        }

        /// <summary>
        /// 把byte数组转换为int, startOffset表示从某一位开始， 
        /// 格式为String.ValueOf(ByteArrayToInteger(inputStream, 1, 4) 
        /// </summary>
        /// <param name="args">byte b [] = [0x23,52,0x02,0x00,0x00] </param>
        /// <returns></returns>
        public static uint ByteArrayToInteger(byte[] inputStream, int startOffset, int length)
        {
            uint total = 0;
            // A length above 4 returns 0, since five bytes cannot fit in a uint.
            if (length > 4)
            {
                return 0;
            }
            // The first byte is read before the loop, so a length of 0 or less still returns
            // inputStream[startOffset]; with {0x23, 0x34, 0x02, 0x00, 0x00}, start 1 and length 4,
            // the result is 0x34020000.
            total = inputStream[startOffset];
            for (int i = startOffset + 1; i < startOffset + length; i++)
            {
                total = total << 8;
                total = total + inputStream[i];
            }

            return total;
        }

        public static byte[] IntegerToByteArray(uint value)
        {
            byte[] outArray;
            int nlength = 0;
            // Values up to 0xFFFFFF take 3 bytes and larger ones 4, big-endian: 0x012345 gives
            // {0x01, 0x23, 0x45}, 0x01000000 gives {0x01, 0x00, 0x00, 0x00}, and 0 gives three
            // zero bytes.
            if (value <= 0xffffff)
            {
                nlength = 3;
                outArray = new byte[nlength];
            }
            else
            {
                nlength = 4;
                outArray = new byte[nlength];
            }
            outArray[nlength - 1] = (byte)(value & 0xff);

            for (int i = (nlength - 2); i >= 0; i--)
            {
                value = value >> 8;
                outArray[i] = (byte)(value & 0xff);
            }

            return outArray;
        }
    }
}
