// Stand-in for the control system's SDK host (Crestron.RAD): the transport and connection-kind types the
// drivers name. The drivers talk to their devices through Janus, so these open no link of their own.
namespace Crestron.RAD.Common.Transports
{
    /// <summary>
    /// A byte link the host hands to a driver protocol.
    /// </summary>
    public interface ISerialTransport
    {
    }

    public abstract class ATransportDriver
    {
        /// <summary>
        /// The stand-in opens no link, so there is nothing to close.
        /// </summary>
        public virtual void Stop()
        {
        }
    }

    public class TcpTransport : ATransportDriver, ISerialTransport
    {
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    /// <summary>
    /// A driver reached over TCP.
    /// </summary>
    public interface ITcp
    {
        int Port { get; }
    }

    /// <summary>
    /// A driver that may be reached over a serial link.
    /// </summary>
    public interface ISerial
    {
    }
}
