/*
 * Abstract receiver driver that sends the framework's Connect, Disconnect and Reconnect calls to
 * its protocol's internal connection methods. ReceiverProtocol must be an AVRProtocol, or each
 * cast throws.
 */
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Janus.Crestron.JBL.MA_Series;
using Crestron.RAD.Common;
using Janus.Debug;

namespace AVReceiverSolution
{
  public abstract class AVR : ABasicAVReceiver
  {
    public override void Connect()
    {
      ((AVRProtocol)ReceiverProtocol).doConnect();
    }

    public override void Disconnect()
    {
      ((AVRProtocol)ReceiverProtocol).doDisconnect();
    }

    public override void Reconnect()
    {
      ((AVRProtocol)ReceiverProtocol).doReconnect();
    }

  }
}
