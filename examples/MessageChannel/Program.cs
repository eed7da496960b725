// The box and one of its products over the message channel: MessageChannel.exe Class.Method ...
using System;
using System.Net.Sockets;
using System.Threading;
using quaravel.IntegratedMarketing.GenericMessage;
using quaravel.IntegratedMarketing.GenericMessage.PortComm;

namespace MessageChannel
{
    public static class Program
    {
        /// <summary>
        /// Box.Login is the one request the box answers through a hook. The check in the loop
        /// compares both parts of an argument with it, ignoring case.
        /// </summary>
        private const string HookedClass = "Box", HookedMethod = "Login";

        public static int Main(string[] args)
        {
            // Both sides share one auto-reset event: whichever handler fires sets it, and each
            // WaitOne consumes one signal.
            AutoResetEvent arrived = new AutoResetEvent(false);
            PortCommServer box = new PortCommServer();
            // The hook replies with the request's MessageId and Direction R, which follows
            // MessageBase's rule that a reply reuses the request's ID. The reply's Method gains
            // the suffix Answered.
            box.HookMessageReceived(HookedClass, HookedMethod, (sender, message) =>
                sender.SendMessage(new MessageBase { MessageId = message.MessageId, Direction = "R", Class = message.Class, Method = message.Method + "Answered" }));
            // Requests that no hook takes are raised here, as any Box method other than Login
            // would be.
            box.MessageReceived += (sender, message) => { Console.WriteLine("Box received {0}.{1}", message.Class, message.Method); arrived.Set(); };

            PortCommConnection product = new PortCommConnection(new TcpClient("127.0.0.1", box.Port));
            product.MessageReceived += (sender, message) => { Console.WriteLine("Product received {0}.{1}", message.Class, message.Method); arrived.Set(); };
            Thread.Sleep(300); // the box takes the connection on its accept thread
            Console.WriteLine("Product connected to the box on 127.0.0.1:{0}", box.Port);

            foreach (string arg in args)
            {
                // The argument is split at the first dot only, so "Box.Login.X" gives class Box
                // and method "Login.X". An argument without a dot is reported and skipped.
                string[] name = arg.Split(new[] { '.' }, 2);
                if (name.Length < 2)
                {
                    Console.WriteLine("Usage: Class.Method, not \"{0}\"", arg);
                    continue;
                }
                MessageBase request = new MessageBase { Class = name[0], Method = name[1] };
                if (string.Equals(name[0], HookedClass, StringComparison.OrdinalIgnoreCase) && string.Equals(name[1], HookedMethod, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the hooked pair is sent with SendWaitResponse, because only that pair
                    // gets a reply. A null reply is printed as no reply.
                    MessageBase reply = product.SendWaitResponse(request);
                    Console.WriteLine(reply == null ? "No reply to " + arg : string.Format("Reply to {0}: {1}.{2}", arg, reply.Class, reply.Method));
                }
                else
                {
                    product.SendMessage(request);
                    // Unhooked requests get no reply, so arrival is confirmed instead by the box's
                    // MessageReceived handler setting the event, waiting at most five seconds.
                    if (!arrived.WaitOne(5000))
                        Console.WriteLine("{0} did not arrive", arg);
                }
            }

            // The box sends to the product unprompted, and the product's handler sets the same
            // event.
            box.SendMessage(new MessageBase { Class = "Box", Method = "Notice" });
            if (!arrived.WaitOne(5000))
                Console.WriteLine("Box.Notice did not arrive");
            product.Disconnect();
            box.Disconnect();
            return 0;
        }
    }
}
