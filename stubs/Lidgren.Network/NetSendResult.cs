// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    public enum NetSendResult
    {
        FailedNotConnected,
        Sent,
        Queued,
        Dropped
    }
}
