/*
 * Saves an object of type T to an XML file with XmlSerializer and loads it back. The overloads
 * without an encoding delegate with UTF-8. Errors are swallowed: Serialize returns false, and
 * Deserialize returns default(T), which is null for reference types. Deserialize also returns
 * default(T) when the file does not exist.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ConfigXML
    {
        public static bool Serialize<T>(string FilePath, T SerializeObj)
        {
            return Serialize<T>(FilePath, SerializeObj,Encoding.UTF8);
        }

        public static bool Serialize<T>(string FilePath, T SerializeObj,Encoding FileEncoding)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // Passing append false overwrites an existing file. The file is truncated when the
                // writer opens it, so an exception during serialization can leave it partly
                // written.
                using (StreamWriter writer = new StreamWriter(FilePath, false, FileEncoding))
                {
                    serializer.Serialize(writer, SerializeObj);
                }
                return true;
            }
            catch { }
            return false;
        }

        public static T Deserialize<T>(string FilePath)
        {
            return Deserialize<T>(FilePath, Encoding.UTF8);
        }

        public static T Deserialize<T>(string FilePath,Encoding FileEncoding)
        {
            try
            {
                // A missing file gives default(T) without constructing a serializer.
                if (File.Exists(FilePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (StreamReader reader = new StreamReader(FilePath, FileEncoding))
                    {
                        return (T)serializer.Deserialize(reader);
                    }
                }
            }
            catch { }
            return default(T);
        }
    }
}
