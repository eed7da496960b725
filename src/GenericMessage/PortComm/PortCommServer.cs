/*
 * Runs a loopback TCP server on a randomly chosen port and keeps every accepted client as a
 * PortCommConnection keyed by its ConnID. A background thread accepts clients and subscribes the
 * server to each connection's MessageReceived event. Only messages a connection did not consume
 * for its own waiters or hooks reach the server's dispatch, which applies the same order again:
 * server-level waiters, then server-level hooks, then the server's own event. Send methods target
 * all connections or one, removing any that are found disconnected or that throw. SendWaitResponse
 * either broadcasts and polls a shared wait list, or delegates to a single connection.
 */
#region using

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using quaravel.IntegratedMarketing.Core.Util;

#endregion using

namespace quaravel.IntegratedMarketing.GenericMessage.PortComm
{
    /// <summary>
    /// 通讯服务器
    /// </summary>
    public class PortCommServer
    {
        /// <summary>
        /// Seeded from a new Guid's hash code rather than the clock, so servers created in quick
        /// succession choose different port sequences.
        /// </summary>
        private Random rd = new Random(Guid.NewGuid().GetHashCode());

        #region 字段
        /// <summary>
        /// 监听端口
        /// </summary>
        private Int32 _Port;
        /// <summary>
        /// TCP监听对象
        /// </summary>
        private TcpListener _Listen;
        /// <summary>
        /// 收到报文
        /// </summary>
        private MessageReceivedEventHandler _MessageReceived;
        /// <summary>
        /// 连接列表线程锁
        /// </summary>
        private object _ConnListLock = new object();
        /// <summary>
        /// 等待列表线程锁
        /// </summary>
        private object _WaitListLock = new object();
        /// <summary>
        /// 事件线程锁
        /// </summary>
        private object _EventLock = new object();
        /// <summary>
        /// 钩子线程锁
        /// </summary>
        private object _HookLock = new object();
        #endregion 字段

        #region 属性
        /// <summary>
        /// 监听端口，客户端通过默认IP和本端口连接
        /// </summary>
        public Int32 Port
        {
            get
            {
                return _Port;
            }
        }
        #endregion 属性

        #region 服务器事件

        /// <summary>
        /// 收到报文事件
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived
        {
            // Locked the same way as the invocation in OnMessageReceived.
            add { lock (_EventLock) { _MessageReceived += value; } }
            remove { lock (_EventLock) { _MessageReceived -= value; } }
        }

        /// <summary>
        /// 收到报文事件
        /// </summary>
        protected virtual void OnMessageReceived(PortCommConnection sender, MessageBase message)
        {
            if (message != null)
            {
                lock (_WaitListLock)
                {
                    // Captures replies to the broadcast SendWaitResponse. Replies awaited through
                    // a single connection were already taken by that connection and never arrive
                    // here.
                    if (message.Direction == "R" && WaitList.ContainsKey(message.MessageId))
                    {
                        WaitList[message.MessageId] = message;
                        return;
                    }
                }

                // Case-insensitive key in the same format that HookMessageReceived builds.
                string HookName = String.Format("{0}|{1}", message.Class.ToLower().GetHashCode(), message.Method.ToLower().GetHashCode());
                lock (_HookLock)
                {
                    if (HookList.ContainsKey(HookName))
                    {
                        // sender is the connection the message came from, so a hook can reply to
                        // just that client.
                        HookList[HookName](sender, message);
                        return;
                    }
                }
            }

            // Null messages, and those that no waiter or hook claimed, reach the subscribers.
            lock (_EventLock)
            {
                if (_MessageReceived != null)
                    _MessageReceived(sender, message);
            }
        }

        /// <summary>
        /// 连接列表
        /// </summary>
        private Dictionary<Guid, PortCommConnection> ConnList = new Dictionary<Guid, PortCommConnection>();

        /// <summary>
        /// 等待列表
        /// </summary>
        private Dictionary<Guid, MessageBase> WaitList = new Dictionary<Guid, MessageBase>();

        /// <summary>
        /// 方法钩子列表
        /// </summary>
        private Dictionary<string, MessageReceivedEventHandler> HookList = new Dictionary<string, MessageReceivedEventHandler>();

        #endregion 服务器事件

        #region 构造
        /// <summary>
        /// 通讯服务器
        /// </summary>
        public PortCommServer()
        {
            // Retries until a port binds. rd.Next(10000, 65536) yields 10000 to 65535, and only
            // AddressAlreadyInUse triggers another pick; any other socket error escapes the
            // constructor.
            while (true)
            {
                _Port = rd.Next(10000, 65536);
                // Bound to the loopback address, so only processes on the same machine can
                // connect.
                _Listen = new TcpListener(IPAddress.Parse("127.0.0.1"), _Port);
                try
                {
                    _Listen.Start();
                    break;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    //端口已被占用，另选一个
                }
            }

            // The accept loop never ends, so it runs on its own thread. Marking that thread as
            // background keeps it from holding the process open at exit.
            Thread AccpetThread = new Thread(AcceptClient);
            AccpetThread.IsBackground = true;
            AccpetThread.Name = "ThreadAccpetClient";
            AccpetThread.ApartmentState = ApartmentState.STA;
            AccpetThread.Start();
        }
        #endregion 构造

        #region 基础方法
        /// <summary>
        /// 断开所有连接
        /// </summary>
        public void Disconnect()
        {
            lock (_ConnListLock)
            {
                // Disconnecting a connection does not touch ConnList, so the enumeration is
                // unaffected; the list is cleared afterwards.
                foreach (KeyValuePair<Guid, PortCommConnection> keyValuePair in ConnList)
                {
                    keyValuePair.Value.Disconnect();
                }
                ConnList.Clear();
            }
        }

        /// <summary>
        /// 断开指定ID的连接
        /// </summary>
        /// <param name="ConnectionID">连接ID</param>
        public void Disconnect(Guid ConnectionID)
        {
            lock (_ConnListLock)
            {
                if (ConnList.ContainsKey(ConnectionID))
                {
                    // Unknown IDs are ignored.
                    ConnList[ConnectionID].Disconnect();
                    ConnList.Remove(ConnectionID);
                }
            }
        }

        /// <summary>
        /// 发送字节数组数据(所有连接)
        /// </summary>
        /// <param name="Data">字节数据</param>
        public void SendData(byte[] Data)
        {
            // Dead connections are collected and removed after the loop, since a Dictionary cannot
            // change while it is being enumerated.
            List<Guid> clearList = new List<Guid>();
            lock (_ConnListLock)
            {
                foreach (KeyValuePair<Guid, PortCommConnection> keyValuePair in ConnList)
                {
                    bool disconnected = false;
                    try
                    {
                        // The catch sees only exceptions thrown while starting a write. Failures
                        // of the asynchronous write itself are handled inside the connection's
                        // EndSendData.
                        disconnected = !keyValuePair.Value.Connected;
                        if (!disconnected)
                            keyValuePair.Value.SendData(Data);
                    }
                    catch
                    {
                        disconnected = true;
                    }

                    if (disconnected)
                    {
                        keyValuePair.Value.Disconnect();
                        clearList.Add(keyValuePair.Key);
                    }
                }

                if (clearList != null && clearList.Count > 0)
                {
                    foreach (Guid pkid in clearList)
                    {
                        ConnList.Remove(pkid);
                    }
                }
            }
        }

        /// <summary>
        /// 发送字节数组数据(指定连接)
        /// </summary>
        /// <param name="ConnID">指定连接ID</param>
        /// <param name="Data">字节数据</param>
        public void SendData(Guid ConnID, byte[] Data)
        {
            lock (_ConnListLock)
            {
                // An ID that is not in ConnList is ignored without error.
                if (ConnList.ContainsKey(ConnID))
                {
                    bool disconnected = false;
                    try
                    {
                        disconnected = !ConnList[ConnID].Connected;
                        if (!disconnected)
                            ConnList[ConnID].SendData(Data);
                    }
                    catch
                    {
                        disconnected = true;
                    }

                    if (disconnected)
                    {
                        // Disconnect is called before removal so the socket closes even for a
                        // connection that threw.
                        ConnList[ConnID].Disconnect();
                        ConnList.Remove(ConnID);
                    }
                }
            }
        }

        /// <summary>
        /// 发送报文数据(所有连接)
        /// </summary>
        public void SendMessage(MessageBase Message)
        {
            List<Guid> clearList = new List<Guid>();
            lock (_ConnListLock)
            {
                foreach (KeyValuePair<Guid, PortCommConnection> keyValuePair in ConnList)
                {
                    bool disconnected = false;
                    try
                    {
                        // Each connection serializes the message itself through ToBytes.
                        disconnected = !keyValuePair.Value.Connected;
                        if (!disconnected)
                            keyValuePair.Value.SendMessage(Message);
                    }
                    catch
                    {
                        disconnected = true;
                    }

                    if (disconnected)
                    {
                        keyValuePair.Value.Disconnect();
                        clearList.Add(keyValuePair.Key);
                    }
                }

                if (clearList != null && clearList.Count > 0)
                {
                    foreach (Guid pkid in clearList)
                    {
                        ConnList.Remove(pkid);
                    }
                }
            }
        }

        /// <summary>
        /// 发送报文数据(指定连接)
        /// </summary>
        /// <param name="ConnID">指定连接ID</param>
        public void SendMessage(Guid ConnID, MessageBase Message)
        {
            lock (_ConnListLock)
            {
                // Handled the same way as SendData(Guid, byte[]): an unknown ID is ignored, and a
                // dead or throwing connection is closed and dropped.
                if (ConnList.ContainsKey(ConnID))
                {
                    bool disconnected = false;
                    try
                    {
                        disconnected = !ConnList[ConnID].Connected;
                        if (!disconnected)
                            ConnList[ConnID].SendMessage(Message);
                    }
                    catch
                    {
                        disconnected = true;
                    }

                    if (disconnected)
                    {
                        ConnList[ConnID].Disconnect();
                        ConnList.Remove(ConnID);
                    }
                }
            }
        }

        /// <summary>
        /// 发送报文数据(所有连接)并等待应答报文返回
        /// </summary>
        /// <param name="Message">待发送报文对象</param>
        /// <returns>应答成功返回已应答的报文对象，否则返回空</returns>
        public MessageBase SendWaitResponse<T>(MessageBase Message)
        {
            if (Message == null)
                return null;

            MessageBase Obj = null;
            // Follows the same register, send, poll and remove protocol as the connection's
            // SendWaitResponse, but uses this server's wait list and a broadcast send.
            if (Message.Direction == "S")
            {
                lock (_WaitListLock)
                {
                    // Registered before the broadcast so an early reply finds its entry.
                    if (WaitList.ContainsKey(Message.MessageId))
                        WaitList[Message.MessageId] = null;
                    else
                        WaitList.Add(Message.MessageId, null);
                }
                SendMessage(Message);

                DateTime dt = DateTime.Now;
                // Waits up to 60 seconds in 100 ms steps. The first reply from any connection that
                // is stored before the poll reads it is returned.
                while ((DateTime.Now - dt).TotalMilliseconds < 60000)  //60s
                {
                    lock (_WaitListLock)
                    {
                        if (!WaitList.ContainsKey(Message.MessageId))
                            break;

                        if (WaitList[Message.MessageId] != null)
                        {
                            Obj = (MessageBase)WaitList[Message.MessageId];
                            break;
                        }
                    }

                    Thread.Sleep(100);
                }

                lock (_WaitListLock)
                {
                    // Once the entry is removed, later replies with this MessageId fall through to
                    // hooks or the event.
                    WaitList.Remove(Message.MessageId);
                }
            }
            else
            {
                SendMessage(Message);
            }
            return Obj;
        }

        /// <summary>
        /// 发送报文数据并等待应答报文返回
        /// </summary>
        /// <param name="ConnID">指定连接ID</param>
        /// <param name="Message">待发送报文对象</param>
        /// <returns>应答成功返回已应答的报文对象，否则返回空</returns>
        public MessageBase SendWaitResponse<T>(Guid ConnID, MessageBase Message)
        {
            Guid Empty = Guid.Empty;
            PortCommConnection Conn;
            // Only the lookup runs under _ConnListLock. The wait of up to 60 seconds runs outside
            // it, so other sends and accepts continue meanwhile, and the reply is matched by the
            // connection's own wait list.
            lock (_ConnListLock)
            {
                // Guid.Empty, a null message and an unknown connection all return null at once.
                if (Empty.Equals(ConnID) || Message == null || !ConnList.TryGetValue(ConnID, out Conn))
                    return null;
            }

            // A message whose direction is not "S" is just sent, and null is returned, under the
            // connection's rule.
            return Conn.SendWaitResponse(Message);
        }

        /// <summary>
        /// 挂接到方法
        /// </summary>
        /// <param name="ClassName">类名</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="hookFunction">挂接事件方法</param>
        public void HookMessageReceived(string ClassName, string MethodName, MessageReceivedEventHandler hookFunction)
        {
            // Server hooks see only messages that no connection-level hook with the same key
            // consumed.
            if (string.IsNullOrEmpty(ClassName) || string.IsNullOrEmpty(MethodName) || hookFunction == null)
                return;

            string HookName = String.Format("{0}|{1}", ClassName.ToLower().GetHashCode(), MethodName.ToLower().GetHashCode());
            lock (_HookLock)
            {
                // Registering again replaces the earlier hook.
                if (HookList.ContainsKey(HookName))
                    HookList[HookName] = hookFunction;
                else
                    HookList.Add(HookName, hookFunction);
            }
        }

        /// <summary>
        /// 解除挂接的方法
        /// </summary>
        /// <param name="ClassName">类名</param>
        /// <param name="MethodName">方法名</param>
        public void UnhookMessageReceived(string ClassName, string MethodName)
        {
            if (string.IsNullOrEmpty(ClassName) || string.IsNullOrEmpty(MethodName))
                return;

            string HookName = String.Format("{0}|{1}", ClassName.ToLower().GetHashCode(), MethodName.ToLower().GetHashCode());
            lock (_HookLock)
            {
                // Removing an absent key does nothing.
                HookList.Remove(HookName);
            }
        }
        #endregion 基础方法

        #region 私有方法
        /// <summary>
        /// 开始接收客户端连接请求
        /// </summary>
        private void AcceptClient()
        {
            // Loops for the thread's lifetime; each AcceptTcpClient blocks until a client
            // connects.
            while (true)
            {
                //接受一个客户端
                PortCommConnection client = new PortCommConnection(_Listen.AcceptTcpClient());

                // Subscribed before the Connected check; a wrapper whose client was not connected
                // is simply not kept.
                client.MessageReceived += Conn_MessageReceived;
                if (client.Connected)
                {
                    lock (_ConnListLock)
                    {
                        // Each ConnID is a new Guid, so the Add branch is the normal path.
                        if (ConnList.ContainsKey(client.ConnID))
                        {
                            ConnList[client.ConnID] = client;
                        }
                        else
                        {
                            ConnList.Add(client.ConnID, client);
                        }
                    }
                }
            }
        }

        private void Conn_MessageReceived(PortCommConnection sender, MessageBase message)
        {
            // Forwarding lets the server apply its own waiters, hooks and event to messages the
            // connection did not consume.
            this.OnMessageReceived(sender, message);
        }

        #endregion 私有方法
    }
}
