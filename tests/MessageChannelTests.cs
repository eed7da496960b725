/*
 * Runs a PortCommServer and a client on a loopback port to test the message channel. The first
 * test shows hooked requests answered in both directions with the request's MessageId, matched
 * regardless of case, while unhooked requests reach MessageReceived. The second writes encrypted
 * blocks straight to a raw TcpClient. It shows that the reader separates two blocks sent in one
 * write and joins one block split over two writes. It also shows that a throwing hook neither
 * reaches MessageReceived nor stops later messages, and that closing the peer clears Connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using quaravel.IntegratedMarketing.Core.Util;
using quaravel.IntegratedMarketing.GenericMessage;
using quaravel.IntegratedMarketing.GenericMessage.PortComm;
using Xunit;

namespace Tests
{
    public class MessageChannelTests
    {
        static void Reply(PortCommConnection sender, MessageBase message)
        {
            // The reply copies the request's MessageId and is marked R, and the MessageId
            // assertions show that the waiting side receives this very message.
            sender.SendMessage(new MessageBase { MessageId = message.MessageId, Direction = "R", Class = message.Class, Method = message.Method + "Done" });
        }

        [Fact]
        public void RequestsGetTheHookReplyBothWaysAndTheRestReachMessageReceived()
        {
            PortCommServer server = new PortCommServer();
            server.HookMessageReceived("Box", "Login", Reply);
            PortCommConnection client = new PortCommConnection(new TcpClient("127.0.0.1", server.Port));
            client.HookMessageReceived("Shell", "Show", Reply);
            Thread.Sleep(300); // the server takes the connection on its accept thread

            // The class and method differ in case from the hook's Box.Login and still get the
            // hook's reply.
            MessageBase request = new MessageBase { Class = "box", Method = "LOGIN" };
            MessageBase reply = client.SendWaitResponse(request);
            Assert.Equal(request.MessageId, reply.MessageId);
            Assert.Equal("LOGINDone", reply.Method);

            MessageBase ask = new MessageBase { Class = "Shell", Method = "Show" };
            // The server sends to the connected client and the client's Shell.Show hook answers,
            // so hooks work from either end.
            MessageBase answer = server.SendWaitResponse<MessageBase>(ask);
            Assert.Equal(ask.MessageId, answer.MessageId);
            Assert.Equal("R", answer.Direction);

            MessageBase other = null;
            ManualResetEvent received = new ManualResetEvent(false);
            server.MessageReceived += (sender, message) => { other = message; received.Set(); };
            // Box.Logout has no hook, so it goes to MessageReceived instead.
            client.SendMessage(new MessageBase { Class = "Box", Method = "Logout" });
            Assert.True(received.WaitOne(5000));
            Assert.Equal("Logout", other.Method);

            client.Disconnect();
            server.Disconnect();
        }

        static byte[] Block(string method)
        {
            // The wire form is RWXEncrypt over ToBytes, one encrypted block per message.
            return RWXEncrypt.Encrypt(new MessageBase { Class = "Box", Method = method }.ToBytes());
        }

        [Fact]
        public void MessagesAreCutFromTheStreamAThrowingHookStopsNothingAndAClosedPeerIsDisconnected()
        {
            PortCommServer server = new PortCommServer();
            server.HookMessageReceived("Box", "Fail", (sender, message) => { throw new InvalidOperationException(); });
            List<string> received = new List<string>();
            PortCommConnection serverSide = null;
            server.MessageReceived += (sender, message) => { serverSide = sender; received.Add(message?.Method); };
            TcpClient product = new TcpClient("127.0.0.1", server.Port);
            Thread.Sleep(300);

            byte[] twoInOneRead = Block("Fail").Concat(Block("One")).ToArray(), splitOverTwo = Block("Two");
            product.GetStream().Write(twoInOneRead, 0, twoInOneRead.Length);
            // The block is sent as ten bytes, then a pause, then the rest, so the server must keep
            // the partial block until it is complete.
            product.GetStream().Write(splitOverTwo, 0, 10);
            Thread.Sleep(300);
            product.GetStream().Write(splitOverTwo, 10, splitOverTwo.Length - 10);
            // The loop waits at most five seconds (50 × 100 ms) for both messages, because they
            // are handled on the server's own thread.
            for (int i = 0; i < 50 && received.Count < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "One", "Two" }, received);

            product.Close();
            // The loop waits up to five seconds for the server side to notice the closed socket.
            for (int i = 0; i < 50 && serverSide.Connected; i++)
                Thread.Sleep(100);
            Assert.False(serverSide.Connected);
            server.Disconnect();
        }
    }
}
