// Stands in for the receiver: runs the Receiver and its SDDP side until Ctrl+C. Usage: Receiver [ADDRESS [SDDP_ADDRESS]] (default 127.0.0.1, 127.0.0.2).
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
            using (SddpResponder sddp = new SddpResponder(args.Length > 1 ? args[1] : "127.0.0.2"))
            {
                receiver.Start();
                sddp.Start();
                Console.WriteLine("Ctrl+C stops");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
