/*
 * Defines the channel message and its binary form: a 16-byte Guid followed by Direction, Class and
 * Method as length-prefixed strings. FromBytes reverses ToBytes, and the tests encrypt the ToBytes
 * output with RWXEncrypt before writing it to a socket. A new instance is a request (S) with a
 * fresh Guid.
 */
using System;
using System.IO;

namespace quaravel.IntegratedMarketing.GenericMessage
{
    /// <summary>
    /// 报文基类
    /// </summary>
    public class MessageBase
    {
        /// <summary>
        /// 报文ID，每个报文新建，应答报文沿用请求报文的ID
        /// </summary>
        public Guid MessageId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// 方向："S" 请求，"R" 应答
        /// </summary>
        public string Direction { get; set; } = "S";
        /// <summary>
        /// 类名
        /// </summary>
        public string Class { get; set; } = "";
        /// <summary>
        /// 方法名
        /// </summary>
        public string Method { get; set; } = "";

        /// <summary>
        /// 转换为字节数组
        /// </summary>
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The Guid comes first as exactly 16 bytes, which FromBytes reads back with
                // ReadBytes(16).
                writer.Write(MessageId.ToByteArray());
                // BinaryWriter throws on a null string, so Direction, Class and Method must not be
                // null.
                writer.Write(Direction);
                writer.Write(Class);
                writer.Write(Method);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 由字节数组还原报文
        /// </summary>
        /// <returns>数据不是报文时返回空</returns>
        public static MessageBase FromBytes(byte[] Data)
        {
            // Null data, data too short for the Guid, or a truncated string all throw inside the
            // try block and come back as null.
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(Data)))
                {
                    return new MessageBase
                    {
                        MessageId = new Guid(reader.ReadBytes(16)),
                        Direction = reader.ReadString(),
                        Class = reader.ReadString(),
                        Method = reader.ReadString()
                    };
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
