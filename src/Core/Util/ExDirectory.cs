/*
 * Lists the files directly inside one directory that match any of the given extensions.
 * Subdirectories are not searched.
 */
using System;
using System.IO;
using System.Linq;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ExDirectory
    {
        public static string[] GetFiles(string DirPath,string[] Exts)
        {
            string[] allFile = new string[] { };
            if (Directory.Exists(DirPath) && Exts != null)
            {

                foreach (var temp in Exts)
                {
                    // "txt" and "*.txt" give the same pattern. A file matching several patterns
                    // appears once for each. A missing directory or null Exts returns an empty
                    // array.
                    string[] files = Directory.GetFiles(DirPath, temp.StartsWith("*.") ? temp : ("*." + temp));
                    allFile = allFile.Concat(files).ToArray();
                }
            }
            return allFile;
        }
    }
}
