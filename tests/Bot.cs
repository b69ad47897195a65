/*
 * Drives a second player from the test side. It connects a Lidgren client to the local server,
 * registers and logs in the given name, then sends raw packets and waits for replies by type.
 * Received data messages are pumped into an inbox, decrypted first when they arrive on channel 1,
 * and stored already read past their type byte. Next and Got look into that inbox while Game.Until
 * keeps the game running frames.
 */
using System.Collections.Generic;
using Lidgren.Network;
using Xunit;

/// <summary>
/// A second user: the test's own connection to the server, logged in through the ID step.
/// </summary>
public sealed class Bot
{
    public readonly NetClient Client = new NetClient(new NetPeerConfiguration("PokerApp"));
    public readonly string Name;
    private readonly List<KeyValuePair<MessageType, NetIncomingMessage>> inbox = new List<KeyValuePair<MessageType, NetIncomingMessage>>();

    public Bot(int port, string name)
    {
        Name = name;
        Client.Start();
        // The hail goes out with the connect request and carries a version string followed by two
        // empty strings.
        NetOutgoingMessage hail = Client.CreateMessage();
        hail.Write("1.0.0");
        hail.Write(string.Empty);
        hail.Write(string.Empty);
        Client.Connect("127.0.0.1", port, hail);
        // The sends below need the server connection to exist, so this waits, running frames,
        // until it does.
        Assert.True(Game.Until(() => Client.ServerConnection != null));

        Send(1, MessageType.RegisterAccountResponse, name, "password", name + "@example.org", "Bot", string.Empty);
        Assert.True(Next(MessageType.RegisterAccountResponse).ReadBoolean());
        // The first login, without a device string, gets a reply that is taken but not checked;
        // only the second login, with a device name, must succeed with S_LOGIN.
        Send(1, MessageType.LoginResponse, name, "password", string.Empty);
        Next(MessageType.LoginResponse);
        Send(1, MessageType.LoginResponse, name, "password", "device-" + name);
        NetIncomingMessage login = Next(MessageType.LoginResponse);
        Assert.True(login.ReadBoolean());
        Assert.Equal("S_LOGIN", login.ReadString());
    }

    /// <summary>
    /// Sends the fields after the type byte; channel 1 is encrypted as the client does it.
    /// </summary>
    public void Send(int channel, object type, params object[] fields)
    {
        NetOutgoingMessage om = Client.CreateMessage();
        // The type goes through Convert.ToByte, so either a MessageType or a PacketTypes value can
        // be passed.
        om.Write(System.Convert.ToByte(type));
        foreach (object field in fields)
        {
            switch (field)
            {
                case byte b: om.Write(b); break;
                case bool b: om.Write(b); break;
                case int i: om.Write(i); break;
                case double d: om.Write(d); break;
                // Fields are written by their runtime type, so callers must match what the reader
                // expects: 100.0 goes out as a double and (byte)1 as a byte, while any other
                // non-string type fails this cast.
                default: om.Write((string)field); break;
            }
        }
        if (channel == 1)
        {
            om.Encrypt(new NetTripleDESEncryption(Client, "ENCRYPTION_KEY_PLACEHOLDER"));
        }
        Client.SendMessage(om, NetDeliveryMethod.ReliableOrdered, channel);
    }

    /// <summary>
    /// The first unread message of that type, read past its type byte; frames run while waiting.
    /// </summary>
    public NetIncomingMessage Next(MessageType type, float timeout = 10)
    {
        NetIncomingMessage found = null;
        Game.Until(() => (found = Take(type)) != null, timeout);
        Assert.True(found != null, Name + " got no " + type);
        return found;
    }

    /// <summary>
    /// Looks without taking, so a following Next still gets the same message.
    /// </summary>
    public bool Got(MessageType type)
    {
        Pump();
        return inbox.Exists(m => m.Key == type);
    }

    /// <summary>
    /// Removes and returns the oldest inbox entry of the type, and leaves entries of other types
    /// for later calls; returns null when none has arrived.
    /// </summary>
    private NetIncomingMessage Take(MessageType type)
    {
        Pump();
        int index = inbox.FindIndex(m => m.Key == type);
        if (index < 0)
        {
            return null;
        }
        NetIncomingMessage msg = inbox[index].Value;
        inbox.RemoveAt(index);
        return msg;
    }

    private void Pump()
    {
        NetIncomingMessage msg;
        while ((msg = Client.ReadMessage()) != null)
        {
            // Status and other non-data messages are dropped here.
            if (msg.MessageType != NetIncomingMessageType.Data)
            {
                continue;
            }
            if (msg.SequenceChannel == 1)
            {
                msg.Decrypt(new NetTripleDESEncryption(Client, "ENCRYPTION_KEY_PLACEHOLDER"));
            }
            // The type byte is read now, so stored messages start at their first field.
            inbox.Add(new KeyValuePair<MessageType, NetIncomingMessage>((MessageType)msg.ReadByte(), msg));
        }
    }
}
