// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    public enum NetConnectionStatus
    {
        None,
        InitiatedConnect,
        ReceivedInitiation,
        RespondedAwaitingApproval,
        RespondedConnect,
        Connected,
        Disconnecting,
        Disconnected
    }
}
