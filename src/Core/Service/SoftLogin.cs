namespace quaravel.IntegratedMarketing.Core.Service
{
    /// <summary>
    /// 登录退出委托
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    /// <param name="OutCode">退出原因</param>
    public delegate void LoginOutHandle(EnumerationOutCauses OutCode);

    /// <summary>
    /// 产品状态变更委托
    /// </summary>
    /// <param name="ProductsKey">产品标识</param>
    /// <param name="IsOemAengt">是否OEM代理</param>
    /// <param name="isOpen">是否开通</param>
    public delegate void DProductStatsChanged(string ProductsKey, bool IsOemAengt, bool isOpen);

    /// <summary>
    /// 完成委托
    /// </summary>
    /// <param name="sender">发送者</param>
    public delegate void TComplete(object sender);

    /// <summary>
    /// 进度委托
    /// </summary>
    /// <param name="Precent">百分比</param>
    public delegate void TShowPercent(int Precent);

    /// <summary>枚举类:是否登录成功(已加载自动登录，与登录信息存储)
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    public enum EnumerationLoginStatus : int
    {
        /// <summary>
        /// Success is the only positive value. Every failure is a distinct negative number.
        /// </summary>
        OK = 1,
        //username should not be empty.
        UserNameEmpty = -1,//"用户名未填写"
        //password should not be empty.
        PasswordEmpty = -2,//"密码未填写"
        //incorrect username or password.
        UserNameOrPasswordError = -3,//"用户名或密码错误"
        //repeat login.
        Repeat = -4,//"已登录"
        //login time out.
        TimeOut = -5,//"超时"
        //login error.
        UnknownError = -6,//"未知错误"
    }

    /// <summary>枚举数据:是否下线登录(发送登录请求，否则通知用户退出)
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    public enum EnumerationOutCauses : int
    {
        /// <summary>
        /// One cause per thousand. The value reaches handlers through LoginOutHandle as the reason
        /// for logging out.
        /// </summary>
        TimeEnd = 1001,
        UserNameOrPasswordError = 2001,
        LinkLost = 3001,
    }

    /// <summary>
    /// 枚举类:是否为测试用户(标记用户类型)
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    public enum EnumerationUserType : int
    {
        /// <summary>
        /// The values are explicit, so casting to int gives 255, 0 and 1 regardless of declaration
        /// order.
        /// </summary>
        Test = 255,
        User = 0,
        VIP = 1,
    }
}
