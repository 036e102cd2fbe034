/*
 * Holds the fields of one device found through SDDP discovery, with a one-line summary and a
 * completeness check.
 */
using System;

namespace Janus.Discovery
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class SDDPDevice
    {
        public string Ip { get; set; }
        public string HostName { get; set; }
        public UInt32 MaxAge { get; set; }
        public string ProductType { get; set; }
        public string PrimaryProxy { get; set; }
        public string Proxies { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Driver { get; set; }
        public string ConfigURL { get; set; }

        public SDDPDevice()
        {
        }

        public override string ToString()
        {
            // Null fields format as empty text.
            return String.Format("{0}: {1} {2} {3} {4}", Ip, HostName, Manufacturer, Model, ProductType);
        }

        public bool IsValid
        {
            get
            {
                // Only these four fields must be non-null; empty strings still pass, and the
                // remaining fields may be null.
                return Ip != null && HostName != null && ProductType != null && Driver != null;
            }
        }

    }
}
