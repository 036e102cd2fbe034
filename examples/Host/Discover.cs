using System;
using Janus.Discovery;

namespace Host
{
    /// <summary>
    /// `discover ADDRESS`: SDDP discovery against ADDRESS (for example the receiver stand-in's 127.0.0.2),
    /// printing each device found and each gone offline until the input ends or reads "quit".
    /// </summary>
    internal static class Discover
    {
        public static void Run(string address)
        {
            var discoverer = new SDDPDiscoverer();
            discoverer.SearchAddress = address;
            discoverer.DeviceDiscovered += (d, device) => Console.WriteLine("Found: " + device + " (driver " + device.Driver + ")");
            discoverer.DeviceOffline += (d, device) => Console.WriteLine("Offline: " + device);
            discoverer.StartDiscovery();
            Console.WriteLine("Discovering on " + address + "; \"quit\" or end of input stops.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }
            discoverer.StopDiscovery();
        }
    }
}
