/*
 * Concrete driver that connects the abstract AVR base to an AVRProtocol built from the framework
 * transport, address and port. It exposes the base Port through ITcp.
 */
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Janus.Debug;
using Janus.SimplSharp.Attributes;
using AVReceiverSolution;

namespace AVReceiver_JBL_MA510_IP
{
  [FriendlyName("JBL AVR")]
  public class AVReceiver_JBL_MA510_IP : AVR, ITcp, ISerial
  {
    public AVReceiver_JBL_MA510_IP()
    {
      // Transport is cast to TcpTransport and handed over with id 0; AVRProtocol stops it and
      // keeps only Address.
      ReceiverProtocol = new AVRProtocol((TcpTransport)Transport, 0, Address, Port);
    }

    int ITcp.Port
    {
      get { return base.Port; }
    }
  }
}
