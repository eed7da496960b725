/*
 * Reads and writes INI file values through the Win32 private-profile API.
 */
using System.Text;
using System.Runtime.InteropServices;


namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ConfigIni
    {
        /// <summary>
        /// Character capacity of the read buffer, also passed to the API as its size limit.
        /// </summary>
        private static readonly int MaxReadLength = 1024;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath); //声明读写ini文件的API函数    

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);//声明读ini文件的API函数 
        /// <summary>
        /// 写入ini
        /// </summary>
        public static void WriteValue(string Section, string Key, string Value, string FilePath)
        {
            WritePrivateProfileString(Section, Key, Value, FilePath);
        }

        /// <summary>
        /// 读取ini
        /// </summary>
        public static string ReadValue(string Section, string Key, string FilePath)
        {
            // The API copies at most MaxReadLength - 1 characters plus a terminator, so longer
            // values come back cut. A missing section or key yields the empty default.
            StringBuilder StrValue = new StringBuilder(MaxReadLength);
            GetPrivateProfileString(Section, Key, "", StrValue, MaxReadLength, FilePath);
            return StrValue.ToString();
        }
    }
}
