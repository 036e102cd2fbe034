// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronSockets): the socket states and
// results that the socket stand-ins report.
namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT,
        SOCKET_STATUS_WAITING,
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_CONNECT_FAILED,
        SOCKET_STATUS_BROKEN_REMOTELY,
        SOCKET_STATUS_BROKEN_LOCALLY,
        SOCKET_STATUS_SOCKET_NOT_EXIST
    }

    public enum SocketErrorCodes
    {
        SOCKET_OK,
        SOCKET_OPERATION_PENDING,
        SOCKET_NOT_CONNECTED,
        SOCKET_CONNECTION_IN_PROGRESS,
        SOCKET_INVALID_ADDRESS_ADAPTER_BINDING,
        SOCKET_NOT_ALLOWED,
        SOCKET_MAX_CONNECTIONS_REACHED,
        SOCKET_BUFFER_NOT_ALLOCATED
    }
}
