/*
 * Builds the Res and PublicData folder paths under the application base directory. Only
 * PublicDataPath creates its folder, and it does so on every read, so the Res folder may not
 * exist.
 */
using System;
using System.IO;

namespace quaravel.IntegratedMarketing.Core.Service
{
    /// <summary>
    /// 程序目录下的路径
    /// </summary>
    public static class PathService
    {
        /// <summary>
        /// 资源目录
        /// </summary>
        public static string ResPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Res"); }
        }

        /// <summary>
        /// 公共数据目录，不存在时创建
        /// </summary>
        public static string PublicDataPath
        {
            get
            {
                string sPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "PublicData");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(sPath);
                return sPath;
            }
        }
    }
}
