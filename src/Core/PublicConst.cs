/*
 * Shared constants: the version as a number and as text, the software ID and key, the API host
 * that ValidateNetwork builds request URLs from, and the update package address.
 */
using System.Windows.Forms;
namespace quaravel.IntegratedMarketing.Core
{
    public static class PublicConst
    {
        public const double SoftVersion = 1.7;
        public const string SoftVersionStr = "V 1.7";
        public const int SoftID=0;
        public const string SoftKey = "box";


        public const string Domain = "192.168.0.10:8096";

        /// <summary>
        /// 软件更新包地址
        /// </summary>
        public const string UpdatePackageURL = "http://download.vendor.example/zhyxrj_update.rar";

        /// <summary>
        /// 为 RwxCom 创建一个新实例。
        /// </summary>
        public static RWXComLibrary.RWXComClass RwxCom = new RWXComLibrary.RWXComClass();
    }
}
