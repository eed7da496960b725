#region using

using System.Net.Sockets;
using quaravel.IntegratedMarketing.Core.Util;

#endregion using

namespace quaravel.IntegratedMarketing.GenericMessage.PortComm
{
    /// <summary>
    /// 通讯事件参数
    /// </summary>
    public class PortCommEventArgs
    {
        /// <summary>
        /// 通讯事件参数
        /// </summary>
        public PortCommEventArgs()
        {
        }
    }
}
