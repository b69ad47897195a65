// Part of the replacement for Lidgren.Network (framed messages over TCP).

namespace Lidgren.Network
{
    // Every method is delivered reliably and in order: the transport is one TCP stream.
    public enum NetDeliveryMethod
    {
        Unknown,
        Unreliable,
        UnreliableSequenced,
        ReliableUnordered,
        ReliableSequenced,
        ReliableOrdered
    }
}
