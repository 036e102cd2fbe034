// Stands in for the receiver: runs the Receiver until Ctrl+C. Usage: Receiver [ADDRESS] (default 127.0.0.1).
using System;
using System.Threading;

namespace ReceiverStandIn
{
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            using (Receiver receiver = new Receiver(address))
            {
                receiver.Start();
                Console.WriteLine("Ctrl+C stops");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
