using System;
using System.Windows;

namespace quaravel.IntegratedMarketing.Core.Util
{
    /// <summary>信息类型
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    public enum MsgBoxType : int
    {
        /// <summary>
        /// Implicit values 0 to 3 follow declaration order. Inserting a new type shifts the number
        /// of every type after it.
        /// </summary>
        Info,
        Error,
        Select,
        None
    }

    /// <summary>
    /// 弹出委托
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    /// <param name="Type">类型</param>
    /// <param name="owner">模式</param>
    /// <param name="Text">信息</param>
    /// <returns></returns>
    public delegate MessageBoxResult DelegateShow(MsgBoxType Type, FrameworkElement owner, String Text);

}
