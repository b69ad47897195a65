// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    // Only StatusChanged and Data are ever produced.
    public enum NetIncomingMessageType
    {
        Error,
        StatusChanged,
        UnconnectedData,
        ConnectionApproval,
        Data,
        Receipt,
        DiscoveryRequest,
        DiscoveryResponse,
        VerboseDebugMessage,
        DebugMessage,
        WarningMessage,
        ErrorMessage,
        NatIntroductionSuccess,
        ConnectionLatencyUpdated
    }
}
