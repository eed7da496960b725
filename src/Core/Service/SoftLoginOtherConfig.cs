/*
 * A plain holder of a user name, a password and a save flag, which BoxDataExecute.SaveInfo writes
 * and ReadInfo restores.
 */
namespace quaravel.IntegratedMarketing.Core.Service
{
    /// <summary>
    /// 登录窗口的其他配置(记住登录)
    /// </summary>
    public class SoftLoginOtherConfig
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool SavePassword { get; set; }
    }
}
