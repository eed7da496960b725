/*
 * Encrypts a byte array with a freshly generated 128-bit Rijndael CBC key and IV. It then scatters
 * the 32 IV and key bytes at random positions among the ciphertext bytes and records those
 * positions in a compact ASCII map. The output is a random mask byte followed by the map length,
 * the source length, the map and the mixed bytes, each XORed with that byte through
 * BinHex.BytesXor. BlockLength reads only the header to size one such block inside a longer
 * buffer, and Decrypt reverses the layout to recover the key and the plaintext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace quaravel.IntegratedMarketing.Core.Util
{
    /// <summary>
    /// 加密后数据
    /// </summary>
    public static class RWXEncrypt
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="Bin">要加密的数据</param>
        /// <returns>加密后的数据，异常返回空</returns>
        public static byte[] Encrypt(byte[] Bin)
        {
            // Any exception makes the method return an empty array rather than throw.
            try
            {
                // Null input is treated as empty and still yields one 16-byte padded block.
                if (Bin == null)
                {
                    Bin = new byte[0];
                }
                // Seeding from a new Guid's hash gives each call its own sequence for the mixing
                // choices, the separator letters and the mask byte.
                Random ran = new Random(Guid.NewGuid().GetHashCode());
                Rijndael RMD = Rijndael.Create();
                RMD.BlockSize = 128;
                RMD.FeedbackSize = 128;
                RMD.KeySize = 128;
                RMD.Mode = CipherMode.CBC;
                // ISO10126 padding always adds 1 to 16 bytes, so the ciphertext length is (length
                // / 16 + 1) * 16. BlockLength relies on that formula.
                RMD.Padding = PaddingMode.ISO10126;
                RMD.GenerateKey();
                RMD.GenerateIV();
                // The 32-byte key block is the 16-byte IV followed by the 16-byte key. Decrypt
                // splits it at offset 16 in this same order.
                List<byte> lstKey = new List<byte>();
                lstKey.AddRange(RMD.IV);
                lstKey.AddRange(RMD.Key);
                byte[] KeyBin = lstKey.ToArray();
                byte[] EnBin = null;
                using (MemoryStream _Stream = new MemoryStream())
                {
                    // Disposing the CryptoStream before ToArray flushes the final padded block
                    // into the memory stream.
                    using (CryptoStream CStream = new CryptoStream(_Stream, RMD.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        CStream.Write(Bin, 0, Bin.Length);
                    }
                    EnBin = _Stream.ToArray();
                }
                List<byte> lstEnBin = new List<byte>();
                StringBuilder strDirc = new StringBuilder();
                int DataLength = EnBin.Length;
                int KeyLength = lstKey.Count;
                int NumData = 0;
                int NumKey = 0;
                // Rate is the share of key bytes in the mixed output. For example, 32 ciphertext
                // bytes give 32 / 64 = 0.5, so each step picks a key byte about half the time.
                double Rate = KeyLength * 1.0 / ((DataLength + KeyLength) * 1.0);
                // Builds the mixed bytes together with a parallel string holding '0' for a
                // ciphertext byte and '1' for a key byte. The loop stops when either source runs
                // out.
                while (NumData < DataLength && NumKey < KeyLength)
                {
                    if (ran.NextDouble() > Rate)
                    {
                        lstEnBin.Add(EnBin[NumData]);
                        strDirc.Append('0');
                        NumData++;
                    }
                    else
                    {
                        lstEnBin.Add(lstKey[NumKey]);
                        strDirc.Append('1');
                        NumKey++;
                    }
                }
                // The remainder of whichever source is unfinished is appended in order, so both
                // sequences keep their internal order.
                if (NumData < DataLength)
                {
                    byte[] tmpBin = new byte[DataLength - NumData];
                    Array.Copy(EnBin, NumData, tmpBin, 0, tmpBin.Length);
                    lstEnBin.AddRange(tmpBin);
                    strDirc.Append(new string('0', DataLength - NumData));
                }
                if (NumKey < KeyLength)
                {
                    byte[] tmpBin = new byte[KeyLength - NumKey];
                    Array.Copy(KeyBin, NumKey, tmpBin, 0, tmpBin.Length);
                    lstEnBin.AddRange(tmpBin);
                    strDirc.Append(new string('1', KeyLength - NumKey));
                }
                byte[] tmpres = lstEnBin.ToArray();
                string strdir = strDirc.ToString();
                StringBuilder strBuilder = new StringBuilder();
                int i = 0;
                // Compresses the map: each '1' becomes the count of '0's before it, followed by a
                // random hex letter A-F as a separator. For example, 0010001 becomes something
                // like 2C3E. Trailing '0's after the last key byte are not written; Decrypt
                // restores them from the total length.
                foreach (char c in strdir)
                {
                    if (c == '1')
                    {
                        strBuilder.Append(i + Convert.ToString(ran.Next(10, 16), 16).ToUpper());
                        i = 0;
                    }
                    else
                    {
                        i++;
                    }
                }
                // The map length is written as 4 hex digits and the source length as 8, giving the
                // 2-byte and 4-byte header fields that BlockLength and Decrypt read back.
                byte[] bDirc = System.Text.Encoding.ASCII.GetBytes(strBuilder.ToString());
                // The mask byte ranges from 1 to 255 and is never zero.
                byte bRand = Convert.ToByte(ran.Next(1, 256));
                List<byte> lstres = new List<byte>();
                lstres.Add(bRand);
                lstres.AddRange(BinHex.BytesXor(bRand, BinHex.Hex2Bytes(BinHex.MakeupString(Convert.ToString(bDirc.Length, 16), 4, '0'))));
                lstres.AddRange(BinHex.BytesXor(bRand, BinHex.Hex2Bytes(BinHex.MakeupString(Convert.ToString(Bin.Length, 16), 8, '0'))));
                lstres.AddRange(BinHex.BytesXor(bRand, bDirc));
                lstres.AddRange(BinHex.BytesXor(bRand, tmpres));
                return lstres.ToArray();
            }
            catch
            {
                return new byte[0];
            }
        }
        /// <summary>
        /// 由块头得出加密数据块的总长度，块头不全时返回0
        /// </summary>
        /// <param name="EnBin">以加密数据块开头的数据</param>
        public static int BlockLength(IList<byte> EnBin)
        {
            // Seven bytes are the minimum header: the mask, the 2-byte map length and the 4-byte
            // source length.
            if (EnBin == null || EnBin.Count < 1 + 2 + 4)
            {
                return 0;
            }
            byte bRand = EnBin[0];
            int i32DircSize = BinHex.Bytes2Int(BinHex.BytesXor(bRand, new byte[] { EnBin[1], EnBin[2] }));
            // For example, a 20-byte source pads to 32 ciphertext bytes, so with a 10-byte map the
            // block is 7 + 10 + 32 + 32 = 81 bytes. A 16-byte source also pads to 32.
            int i32SrcSize = BinHex.Bytes2Int(BinHex.BytesXor(bRand, new byte[] { EnBin[3], EnBin[4], EnBin[5], EnBin[6] }));
            //密文按16字节填充(至少一个字节)，与32字节的IV和密钥混在一起
            return 1 + 2 + 4 + i32DircSize + (i32SrcSize / 16 + 1) * 16 + 32;
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="EnBin">要解密的数据</param>
        /// <returns>解密后的数据，异常返回空</returns>
        public static byte[] Decrypt(byte[] EnBin)
        {
            try
            {
                // Null or empty input returns an empty array, and so does any later failure,
                // through the outer catch.
                if (EnBin == null || EnBin.Length < 1)
                {
                    return new byte[0];
                }
                using (MemoryStream _Stream = new MemoryStream(EnBin))
                {
                    _Stream.Seek(0, SeekOrigin.Begin);
                    byte bRand = (byte)_Stream.ReadByte();
                    byte[] bDircSize = new byte[2];
                    _Stream.Read(bDircSize, 0, 2);
                    bDircSize = BinHex.BytesXor(bRand, bDircSize);
                    int i32DircSize = BinHex.Bytes2Int(bDircSize);
                    byte[] bSrcSize = new byte[4];
                    _Stream.Read(bSrcSize, 0, bSrcSize.Length);
                    bSrcSize = BinHex.BytesXor(bRand, bSrcSize);
                    int i32SrcSize = BinHex.Bytes2Int(bSrcSize);
                    byte[] bDirc = new byte[i32DircSize];
                    _Stream.Read(bDirc, 0, bDirc.Length);
                    bDirc = BinHex.BytesXor(bRand, bDirc);
                    string strDirc = System.Text.Encoding.ASCII.GetString(bDirc);
                    // Everything after the header and the map is taken as the mixed ciphertext and
                    // key bytes, so the input must hold exactly one block. A longer buffer should
                    // first be cut using BlockLength.
                    byte[] bTempEnRES = new byte[EnBin.Length - 1 - 2 - 4 - i32DircSize];
                    _Stream.Read(bTempEnRES, 0, bTempEnRES.Length);
                    bTempEnRES = BinHex.BytesXor(bRand, bTempEnRES);
                    StringBuilder strBuilder = new StringBuilder();
                    StringBuilder strBuilderK = new StringBuilder();
                    // Expands the compressed map. Digits accumulate a count, and each non-digit
                    // separator emits that many '0's followed by one '1'. A separator with no
                    // digits before it fails Convert.ToInt32 and is skipped.
                    foreach (var item in strDirc)
                    {
                        if (item >= '0' && item <= '9')
                        {
                            strBuilderK.Append(item);
                        }
                        else
                        {
                            string strNum = strBuilderK.ToString();
                            try
                            {
                                int iNum = Convert.ToInt32(strNum);
                                if (iNum > 0)
                                {
                                    strBuilder.Append(new string('0', iNum));
                                }
                                strBuilder.Append('1');
                            }
                            catch
                            { }
                            strBuilderK = new StringBuilder();
                        }
                    }
                    // Restores the '0's for the ciphertext bytes after the last key byte, which
                    // Encrypt did not write.
                    if (strBuilder.Length < bTempEnRES.Length)
                    {
                        strBuilder.Append(new string('0', bTempEnRES.Length - strBuilder.Length));
                    }
                    string strNewDirc = strBuilder.ToString();
                    // If the map is longer than the data, the block is malformed and the method
                    // falls through to return an empty array.
                    if (bTempEnRES.Length==strNewDirc.Length)
                    {
                        List<byte> lstEnBin = new List<byte>();
                        List<byte> lstReskey = new List<byte>();
                        for (int i = 0; i < strNewDirc.Length; i++)
                        {
                            if (strNewDirc[i] == '1')
                            {
                                lstReskey.Add(bTempEnRES[i]);
                            }
                            else
                            {
                                lstEnBin.Add(bTempEnRES[i]);
                            }
                        }
                        byte[] bEnBin = lstEnBin.ToArray();
                        byte[] bKey = lstReskey.ToArray();
                        // Exactly 32 key bytes are required. The first 16 are the IV and the next
                        // 16 are the key, the order Encrypt wrote them in.
                        if (bKey!=null && bKey.Length==32)
                        {
                            byte[] bDkeyIV = new byte[16];
                            byte[] bDkey = new byte[16];
                            Array.Copy(bKey, 0, bDkeyIV, 0, 16);
                            Array.Copy(bKey, 16, bDkey, 0, 16);
                            Rijndael RMD = Rijndael.Create();
                            RMD.BlockSize = 128;
                            RMD.FeedbackSize = 128;
                            RMD.KeySize = 128;
                            RMD.Mode = CipherMode.CBC;
                            RMD.Padding = PaddingMode.ISO10126;
                            RMD.IV = bDkeyIV;
                            RMD.Key = bDkey;
                            // The buffer is ciphertext-sized, which exceeds the plaintext by the 1
                            // to 16 padding bytes. The loop reads until the decryptor returns no
                            // more data.
                            byte[] strDecrypt = new byte[bEnBin.Length];
                            using (MemoryStream _Stream1 = new MemoryStream(bEnBin))
                            {
                                using (CryptoStream CStream = new CryptoStream(_Stream1, RMD.CreateDecryptor(), CryptoStreamMode.Read))
                                {
                                    int ReadLength = 0, Count;
                                    while ((Count = CStream.Read(strDecrypt, ReadLength, strDecrypt.Length - ReadLength)) > 0)
                                    {
                                        ReadLength += Count;
                                    }
                                }
                            }
                            // Trims the buffer to the source length stored in the header, dropping
                            // the unused tail left after padding removal.
                            if (strDecrypt.Length > i32SrcSize)
                            {
                                byte[] bres = new byte[i32SrcSize];
                                Array.Copy(strDecrypt, 0, bres, 0, i32SrcSize);
                                strDecrypt = bres;
                            }
                            return strDecrypt;
                        }
                    }
                    return new byte[0];
                }
            }
            catch
            {
                return new byte[0];
            }
        }
    }
}
