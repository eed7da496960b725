/*
 * Static conversions between byte arrays and hex text, binary text or a big-endian int, plus
 * in-place XOR with a single-byte key. The byte-to-text conversions pad each byte's digits through
 * MakeupString.
 */
using System;
namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class BinHex
    {
        public static string Bytes2Hex(byte[] Bin)
        {
            if (Bin == null)
            {
                return "";
            }
            System.Text.StringBuilder sbString = new System.Text.StringBuilder();
            foreach (byte Byte in Bin)
            {
                // Convert.ToString(b, 16) drops leading zeros and gives lower case, so each byte
                // is padded to two digits and the whole string is upper-cased at the end: {0x0A,
                // 0xFF} gives "0AFF". An empty array gives an empty string.
                sbString.Append(MakeupString(Convert.ToString(Byte, 16), 2, '0'));
            }
            return sbString.ToString().ToUpper();
        }

        /// <summary>
        /// 字节数组转换为二进制字符串 
        /// </summary>
        /// <param name="MapBin">字节数组</param>
        /// <returns></returns>
        public static string Bytes2Bin(byte[] MapBin)
        {
            if (MapBin == null || MapBin.Length < 1)
            {
                return "";
            }
            System.Text.StringBuilder sbString = new System.Text.StringBuilder();
            foreach (byte Byte in MapBin)
            {
                // Each byte becomes exactly eight digits, most significant bit first: 5 gives
                // "101", which is padded to "00000101".
                sbString.Append(MakeupString(Convert.ToString(Byte, 2), 8, '0'));
            }
            return sbString.ToString();
        }

        /// <summary>
        /// 四字节数组转换为int 
        /// </summary>
        /// <param name="Bin">字节数组</param>
        /// <returns></returns>
        public static int Bytes2Int(byte[] Bin)
        {
            if (Bin == null || Bin.Length < 1)
            {
                return 0;
            }
            //最大处理四个字节 
            int iRet = 0;
            // Reads from the end, so the last byte is least significant (big-endian): {0x01, 0x02}
            // gives 258. Only the last four bytes count. A byte of 0x80 or higher in the
            // fourth-from-last position makes the result negative.
            for (int i = Bin.Length - 1; i > -1; i--)
            {
                if (i == Bin.Length - 1)
                {
                    iRet |= Bin[i];
                }
                else if (i == Bin.Length - 2)
                {
                    iRet |= (Bin[i] << 8);
                }
                else if (i == Bin.Length - 3)
                {
                    iRet |= (Bin[i] << 16);
                }
                else if (i == Bin.Length - 4)
                {
                    iRet |= (Bin[i] << 24);
                }
                else
                {
                    //超出处理范围，抛弃数据 
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// 十六进制字符串转换为字节数组 
        /// </summary>
        /// <param name="Hex">十六进制字符串</param>
        /// <returns></returns>
        public static byte[] Hex2Bytes(string Hex)
        {
            // Hex.Length / 2 is already integer division, so an odd trailing character is ignored:
            // "ABC" gives {0xAB}. A null string throws, and so does a pair that is not hex.
            int iLen = (int)Math.Floor((double)(Hex.Length / 2));
            byte[] MapBin = new byte[iLen];
            for (int i = 0; i < iLen; i++)
            {
                string hex = Hex.Substring(2 * i, 2);
                MapBin[i] = Convert.ToByte(hex, 16);
            }
            return MapBin;
        }

        /// <summary>
        /// 据指定密钥对字节数组进行异或运算 
        /// </summary>
        /// <param name="Key">密钥</param>
        /// <param name="Bin">字节数组</param>
        /// <returns>Bin的Key异或值</returns>
        public static byte[] BytesXor(byte Key, byte[] Bin)
        {
            if (Bin == null || Bin.Length < 1)
            {
                return Bin;
            }
            // Modifies the caller's array in place and returns that same array. Applying the same
            // key again restores the original bytes.
            for (int j = 0; j < Bin.Length; j++)
            {
                Bin[j] = (Byte)(Bin[j] ^ Key);
            }
            return Bin;
        }
        public static string MakeupString(string Str, int Len, char c)
        {
            return MakeupString(Str, Len, true, c);
        }
        public static string MakeupString(string Str, int Len, bool Left, char c)
        {
            if (string.IsNullOrEmpty(Str))
            {
                return new string(c, Len);
            }
            // Pads on the left or the right until Len is reached. A string that is already Len or
            // longer comes back unchanged and is never truncated.
            while (Str.Length < Len)
            {
                if (Left)
                {
                    Str = c + Str;
                }
                else
                {
                    Str += c;
                }
            }
            return Str;
        }
    }
}
