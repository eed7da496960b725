/*
 * Wraps one connected TcpClient and exchanges encrypted MessageBase packets over it. The
 * constructor starts a chain of asynchronous reads. Each completion appends bytes to _Received,
 * cuts off whole blocks sized by RWXEncrypt.BlockLength, decrypts and parses them, then dispatches
 * each message in priority order: a reply awaited by SendWaitResponse, then a hook registered for
 * its class and method, then the MessageReceived event. Outgoing messages are serialized,
 * encrypted and written asynchronously. _InstanceLock guards the client and stream, while separate
 * locks guard the wait list, the hook list and the event delegate.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using quaravel.IntegratedMarketing.Core.Util;

#endregion using

namespace quaravel.IntegratedMarketing.GenericMessage.PortComm
{
    /// <summary>
    /// 通讯连接
    /// </summary>
    public class PortCommConnection
    {
        /// <summary>
        /// 读取缓冲数据长度 10MB
        /// </summary>
        public const int BUFFER_LENGTH = 10 * 1024 * 1024;

        #region 字段
        /// <summary>
        /// 连接ID
        /// </summary>
        private Guid _connID = Guid.Empty;
        /// <summary>
        /// TCP客户端
        /// </summary>
        private TcpClient _client = null;
        /// <summary>
        /// 网络数据流
        /// </summary>
        private NetworkStream _stream = null;
        /// <summary>
        /// 收到报文
        /// </summary>
        private MessageReceivedEventHandler _MessageReceived;
        /// <summary>
        /// 实例线程锁
        /// </summary>
        private object _InstanceLock = new object();
        /// <summary>
        /// 事件线程锁
        /// </summary>
        private object _EventLock = new object();
        /// <summary>
        /// 等待线程锁
        /// </summary>
        private object _WaitListLock = new object();
        /// <summary>
        /// 钩子线程锁
        /// </summary>
        private object _HookLock = new object();
        /// <summary>
        /// 已收到、还不成一个报文的数据
        /// </summary>
        private List<byte> _Received = new List<byte>();
        #endregion 字段

        /// <summary>
        /// 连接ID
        /// </summary>
        public Guid ConnID
        {
            get
            {
                return _connID;
            }
        }
        /// <summary>
        /// 连接状态
        /// </summary>
        public bool Connected
        {
            get
            {
                // Becomes false once Disconnect clears _client. TcpClient.Connected itself only
                // reflects the last socket operation.
                return (_client != null && _client.Connected);
            }
        }

        #region 服务器事件

        /// <summary>
        /// 收到报文事件
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived
        {
            // Uses the same lock that OnMessageReceived holds while raising, so subscriptions
            // never change mid-invocation.
            add { lock (_EventLock) { _MessageReceived += value; } }
            remove { lock (_EventLock) { _MessageReceived -= value; } }
        }

        /// <summary>
        /// 收到报文事件
        /// </summary>
        protected virtual void OnMessageReceived(MessageBase message)
        {
            if (message != null)
            {
                lock (_WaitListLock)
                {
                    // Captures only an "R" message whose MessageId SendWaitResponse has
                    // registered. Storing it ends that caller's polling and stops further
                    // dispatch.
                    if (message.Direction == "R" && WaitList.ContainsKey(message.MessageId))
                    {
                        WaitList[message.MessageId] = message;
                        return;
                    }
                }

                // Uses the same key format as HookMessageReceived. Lower-casing makes matching
                // case-insensitive, so "Order"/"Save" and "order"/"SAVE" hit the same hook.
                string HookName = String.Format("{0}|{1}", message.Class.ToLower().GetHashCode(), message.Method.ToLower().GetHashCode());
                lock (_HookLock)
                {
                    if (HookList.ContainsKey(HookName))
                    {
                        // A matching hook consumes the message, and the event is not raised for
                        // it.
                        HookList[HookName](this, message);
                        return;
                    }
                }
            }

            // Reached by null messages and by messages that no waiter or hook claimed.
            lock (_EventLock)
            {
                if (_MessageReceived != null)
                    _MessageReceived(this, message);
            }
        }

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
        /// 通讯连接
        /// </summary>
        /// <param name="client">TCP客户端</param>
        public PortCommConnection(TcpClient client)
        {
            // With a null or unconnected client, the object keeps an empty ConnID, reports
            // Connected as false and starts no read.
            if (client == null || !client.Connected)
                return;

            _connID = Guid.NewGuid();
            lock (_InstanceLock)
            {
                _client = client;
                _stream = client.GetStream();

                byte[] Buffer = new byte[BUFFER_LENGTH];
                // The buffer travels as AsyncState so EndRead can reuse it for every later read,
                // giving one 10 MB buffer per connection.
                _stream.BeginRead(Buffer, 0, BUFFER_LENGTH, EndRead, Buffer);
            }
        }
        #endregion 构造

        #region 基础方法
        /// <summary>
        /// 关闭客户端
        /// </summary>
        public void Disconnect()
        {
            lock (_InstanceLock)
            {
                // Makes repeated calls harmless.
                if (_client == null) //已断开或未曾连接
                    return;

                _client.Close();
                _client = null;

                _stream.Close();
                _stream.Dispose();
                // Nulling the stream lets EndSendData detect a disconnect that happened during a
                // pending write.
                _stream = null;
            }
        }

        /// <summary>
        /// 发送字节数组数据
        /// </summary>
        public void SendData(byte[] Data)
        {
            lock (_InstanceLock)
            {
                if (Connected)
                {
                    // Encrypt here pairs with the Decrypt in EndRead. When not connected, the data
                    // is dropped without error.
                    byte[] Buffer = RWXEncrypt.Encrypt(Data);
                    _stream.BeginWrite(Buffer, 0, Buffer.Length, EndSendData, null);
                    _stream.Flush();
                }
            }
        }

        /// <summary>
        /// 发送报文数据
        /// </summary>
        public void SendMessage(MessageBase Msg)
        {
            SendData(Msg.ToBytes());
        }

        /// <summary>
        /// 发送报文数据并等待应答报文返回
        /// </summary>
        /// <param name="Msg">待发送报文对象</param>
        /// <returns>应答成功返回已应答的报文对象，否则返回空</returns>
        public MessageBase SendWaitResponse(MessageBase Msg)
        {
            if (Msg == null)
                return null;

            MessageBase Obj = null;
            // Only "S" messages wait. Any other direction is sent and null is returned at once.
            if (Msg.Direction == "S")
            {
                lock (_WaitListLock)
                {
                    // Registered before sending, so a fast reply finds its entry. A reused
                    // MessageId resets an earlier reply to null.
                    if (WaitList.ContainsKey(Msg.MessageId))
                        WaitList[Msg.MessageId] = null;
                    else
                        WaitList.Add(Msg.MessageId, null);
                }
                SendMessage(Msg);

                DateTime dt = DateTime.Now;
                // Polls every 100 ms for up to 60 seconds and blocks the caller meanwhile. With no
                // reply, it gives up after about 600 polls and returns null.
                while ((DateTime.Now - dt).TotalMilliseconds < 60000) //60s
                {
                    lock (_WaitListLock)
                    {
                        // If the entry is gone, for instance removed by another wait on the same
                        // MessageId that finished, the wait ends with null.
                        if (!WaitList.ContainsKey(Msg.MessageId))
                            break;

                        if (WaitList[Msg.MessageId] != null)
                        {
                            Obj = (MessageBase)WaitList[Msg.MessageId];
                            break;
                        }
                    }

                    Thread.Sleep(100);
                }

                lock(_WaitListLock)
                {
                    // Removed on every path, so a reply that arrives late goes to hooks or the
                    // event instead.
                    WaitList.Remove(Msg.MessageId);
                }
            }
            else
            {
                SendMessage(Msg);
            }

            return Obj;
        }

        /// <summary>
        /// 挂接到方法
        /// </summary>
        /// <param name="ClassName">类名</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="hookFunction">挂接事件方法</param>
        public void HookMessageReceived(string ClassName, string MethodName, MessageReceivedEventHandler hookFunction)
        {
            if (string.IsNullOrEmpty(ClassName) || string.IsNullOrEmpty(MethodName) || hookFunction == null)
                return;

            string HookName = String.Format("{0}|{1}", ClassName.ToLower().GetHashCode(), MethodName.ToLower().GetHashCode());
            lock (_HookLock)
            {
                // Allows one hook per class and method pair; registering again replaces the
                // earlier one.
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
                // Removing a key that is not present does nothing.
                HookList.Remove(HookName);
            }
        }
        #endregion 基础方法

        #region 私有方法

        /// <summary>
        /// 发送数据完成(异步)
        /// </summary>
        private void EndSendData(IAsyncResult result)
        {
            lock (_InstanceLock)
            {
                // Disconnect ran before the write completed.
                if (_stream == null) //发送完成前已断开
                    return;

                try
                {
                    // An IOException is treated as the peer having gone. Disconnect takes
                    // _InstanceLock again on the same thread, which the lock allows.
                    _stream.EndWrite(result);
                    _stream.Flush();
                }
                catch (IOException)
                {
                    //对端已断开
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// 读取数据完成(异步)
        /// </summary>
        private void EndRead(IAsyncResult result)
        {
            try
            {
                // A completion that arrives after Disconnect starts no further read, which ends
                // the chain.
                if (Connected)
                {
                    int Length = _stream.EndRead(result);
                    byte[] Buffer = (byte[])result.AsyncState;
                    if (Length > 0)
                    {
                        //一次读到的可能是报文的一部分，也可能是多个报文
                        _Received.AddRange(new ArraySegment<byte>(Buffer, 0, Length));
                        int BlockLength;
                        // Takes blocks only while BlockLength is positive and no larger than what
                        // is buffered. With 30 bytes buffered and a 20-byte block, one block is
                        // dispatched and 10 bytes wait for the next read.
                        while ((BlockLength = RWXEncrypt.BlockLength(_Received)) > 0 && BlockLength <= _Received.Count)
                        {
                            byte[] Data = _Received.GetRange(0, BlockLength).ToArray();
                            _Received.RemoveRange(0, BlockLength);
                            // Exceptions from Decrypt or FromBytes fall outside the inner try and
                            // reach the outer catch, which disconnects.
                            Data = RWXEncrypt.Decrypt(Data);

                            MessageBase Msg = MessageBase.FromBytes(Data);
                            try
                            {
                                // A handler's exception is swallowed so the remaining blocks and
                                // later reads still proceed.
                                OnMessageReceived(Msg);
                            }
                            catch
                            {
                                //处理方法出错时继续接收
                            }
                        }
                    }
                    else
                    {
                        //对端已关闭连接
                        Disconnect();
                        // A zero-length read means the peer closed the connection.
                        return;
                    }

                    lock (_InstanceLock)
                    {
                        // The next read starts only after all complete blocks are dispatched, so
                        // read completions never overlap and _Received needs no lock. If
                        // Disconnect ran meanwhile, _stream is null and the outer catch ends the
                        // chain.
                        _stream.BeginRead(Buffer, 0, BUFFER_LENGTH, EndRead, Buffer);
                    }
                }
            }
            catch
            {
                //读取出错，连接已不可用
                Disconnect();
            }
        }
        #endregion 私有方法
    }
}
