/*
 * Runs the poker client's network side on a Lidgren NetClient. It opens the connection with a hail
 * carrying the app version and stored credentials, alternates between IPv4 and IPv6 until a
 * connection is assigned, and reconnects on a timer after a drop. Each frame, Update drains the
 * Lidgren queue, decrypts data arriving on the encrypted channel, and passes each message to
 * HandleIncomingMessage. That handler reads a leading MessageType byte, then reads the fields in
 * the exact order the server wrote them, and updates the ClientManager UI and the TableController
 * of each open table. Joining a table is split across two frames through tableQueue, and
 * hand-bound messages are checked against the table's HandID, with a resync requested when the
 * server is ahead.
 */
using Lidgren.Network;
using System.IO;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;
using System.Net.NetworkInformation;

/// <summary>
/// Unity calls Start, Update, OnApplicationQuit and OnApplicationPause on the main thread, so every
/// UI change driven by a message happens in the frame that reads it. Connect, CheckIfConnected,
/// RestoreConnection and SendTimeRequest are scheduled through Invoke, InvokeRepeating and
/// CancelInvoke by their names as strings, so renaming any of them without changing those strings
/// stops the matching timer.
/// </summary>
public class Client : MonoBehaviour {
    /// <summary>
    /// Holds the UI objects and the OpenTables dictionary (table id to table GameObject) that
    /// nearly every handler looks up. Nothing in this class assigns it, so it must be set before
    /// Start runs.
    /// </summary>
    public ClientManager clientManager;
    /// <summary>
    /// Returns whichever NetClient the latest Connect created. The BuyinToTable and RefillChips
    /// handlers send their follow-up credit requests through this property instead of the field.
    /// </summary>
    public NetClient NetClient { get { return client; } }
    /// <summary>
    /// ConnectIPv4 and ConnectIPv6 each replace this with a fresh configuration, so this first
    /// instance is never used to start a client. Lidgren only accepts a connection when both ends
    /// use the same application identifier string.
    /// </summary>
    NetPeerConfiguration config = new NetPeerConfiguration("PokerApp");
    /// <summary>
    /// Stays null until the first Connect. Update treats null as not connected and returns before
    /// reading messages, and Login, RegisterAccount and SendTimeRequest return early on null.
    /// </summary>
    NetClient client;
    /// <summary>
    /// Connection handle from the most recent client.Connect. Update reads its Status to detect a
    /// drop once the client as a whole no longer reports Connected.
    /// </summary>
    NetConnection connection;
    /// <summary>
    /// Shared key given to NetTripleDESEncryption for outgoing login and registration messages and
    /// for decrypting incoming channel-1 data. Both ends need the same key for Decrypt to recover
    /// the bytes the server wrote.
    /// </summary>
    public string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
    /// <summary>
    /// Lidgren sequence channel for encrypted traffic. Login, RegisterAccount and the device-id
    /// resend send on it, and Update decrypts any Data message arriving on it before the type byte
    /// is read. Data on other channels is read as it arrived.
    /// </summary>
    int encryptionChannel = 1;
    /// <summary>
    /// While true, Connect returns immediately. The debug space key sets it, and RestoreConnection
    /// clears it five seconds later.
    /// </summary>
    public bool cantConnect;
    /// <summary>
    /// useIPv4 starts true and this starts false, so exactly one protocol flag is set.
    /// CheckIfConnected flips both together, which keeps exactly one set.
    /// </summary>
    bool useIPv6 = false;
    /// <summary>
    /// Set when the client first reports Connected. From then on, a failed connection check retries
    /// the same protocol instead of switching.
    /// </summary>
    bool assignedIP;
    /// <summary>
    /// Seconds between repeated Connect calls after a drop. The first retry comes one second after
    /// the Disconnected status is seen.
    /// </summary>
    float reconnectDelay = 10;
    /// <summary>
    /// Seconds copied into NetPeerConfiguration.ConnectionTimeout for every new client.
    /// </summary>
    float connectionTimeout = 10;
    /// <summary>
    /// Deadline for server silence. Update moves it five minutes ahead on every message it reads,
    /// and logs the user out once the clock passes it while logged in.
    /// </summary>
    DateTime disconnectTime = DateTime.Now.AddMinutes(5);
    bool useIPv4 = true;
    /// <summary>
    /// Makes Connect use the local server addresses, and lets the space key force a disconnect for
    /// testing.
    /// </summary>
    public bool LocalDebug;
    /// <summary>
    /// Makes Connect use the test server addresses, which wins over LocalDebug, and makes Start
    /// show TestServerText.
    /// </summary>
    public bool TestServer;
    public GameObject TestServerText;
    /// <summary>
    /// Deferred work keyed by table id. The ConnectToTable handler stores a closure here, and
    /// Update runs and removes every entry at the start of the next frame, before reading new
    /// messages. Dictionary.Add throws ArgumentException if the same id is added twice before
    /// Update empties the queue.
    /// </summary>
    Dictionary<int, System.Action> tableQueue = new Dictionary<int, System.Action>();

    /// <summary>
    /// Shows the test-server marker only when TestServer is set, then starts the first connection
    /// unless a client already exists.
    /// </summary>
    private void Start()
    {
        if (TestServer)
        {
            TestServerText.SetActive(true);
        }
        else
        {
            TestServerText.SetActive(false);
        }

        if (client == null)
        {
            Connect();
        }  
    }

    /// <summary>
    /// Builds a new client on the currently selected protocol and schedules CheckIfConnected three
    /// seconds later. The reconnect timer set on Disconnected also calls this method, so each retry
    /// creates a new NetClient and a new three-second check.
    /// </summary>
    public void Connect()
    {
        // If there is no cablea connected, return
        if (cantConnect)
            return;

        // A new client replaces the last one, which would otherwise keep its socket and thread
        if (client != null)
            client.Shutdown("reconnect");
            
        // Exactly one of the two flags is always set, so one of these branches runs on every call.
        if (useIPv4)
        {
            ConnectIPv4();
        }
        else if (useIPv6)
        {
            ConnectIPv6();
        }

        // This check is independent of connectionTimeout. If the handshake has not finished after
        // three seconds, CheckIfConnected shuts the pending client down through Connect and starts
        // another attempt before Lidgren's ten-second timeout.
        Invoke("CheckIfConnected", 3);
    }

    /// <summary>
    /// Creates and starts a client with IPv6 off, then connects with a hail whose three strings are
    /// written in this order: app version, account name, account password, the last two from
    /// GlobalVars. When TestServer is set, its address is used whatever LocalDebug says.
    /// </summary>
    void ConnectIPv4()
    {
        config = new NetPeerConfiguration("PokerApp");
        config.ConnectionTimeout = connectionTimeout;
        config.EnableIPv6 = false;
        client = new NetClient(config);
        client.Start();

        // The hail travels with the connection request itself, outside encryptionChannel, so the
        // server receives these fields before any Login message is sent.
        NetOutgoingMessage outmsg = client.CreateMessage();
        outmsg.Write(Application.version);
        outmsg.Write(GlobalVars.Instance.AccName);
        outmsg.Write(GlobalVars.Instance.AccPw);

        if (TestServer)
        {
            connection = client.Connect(GlobalVars.Instance.TEST_SERVER_IP_V4,
                            GlobalVars.Instance.SERVER_PORT, outmsg);
        }
        else
        {
            connection = client.Connect(LocalDebug ? GlobalVars.Instance.SERVER_IP_V4_LOCAL : GlobalVars.Instance.SERVER_IP_V4,
                            GlobalVars.Instance.SERVER_PORT, outmsg);
        }
    }

    /// <summary>
    /// Same steps and hail layout as ConnectIPv4, but with EnableIPv6 set and the IPv6 addresses
    /// from GlobalVars.
    /// </summary>
    void ConnectIPv6()
    {
        config = new NetPeerConfiguration("PokerApp");
        config.ConnectionTimeout = connectionTimeout;
        config.EnableIPv6 = true;
        client = new NetClient(config);
        client.Start();

        NetOutgoingMessage outmsg = client.CreateMessage();
        outmsg.Write(Application.version);
        outmsg.Write(GlobalVars.Instance.AccName);
        outmsg.Write(GlobalVars.Instance.AccPw);

        if (TestServer)
        {
            connection = client.Connect(GlobalVars.Instance.TEST_SERVER_IP_V6,
                            GlobalVars.Instance.SERVER_PORT, outmsg);
        }
        else
        {
            connection = client.Connect(LocalDebug ? GlobalVars.Instance.SERVER_IP_V6_LOCAL : GlobalVars.Instance.SERVER_IP_V6, 
                            GlobalVars.Instance.SERVER_PORT, outmsg);
        }     
    }

    /// <summary>
    /// A non-null ServerConnection means the handshake finished, and nothing more is done.
    /// Otherwise, while no connection has ever been assigned, both protocol flags flip, the pending
    /// check is cancelled, and Connect schedules a fresh one. Example: an IPv4 attempt at 0 s, a
    /// failed check at 3 s starts IPv6, and the next failed check at 6 s switches back to IPv4.
    /// Once assignedIP is true, retries keep the current protocol.
    /// </summary>
    void CheckIfConnected()
    {
        Debug.Log("CheckIfConnected()");

        // ServerConnection is only set after Lidgren completes the handshake, so a connection that
        // is still in progress counts as not connected here.
        if (client.ServerConnection != null)
            return;

        // If we have not been assigned an IP, switch to other IP protocol version
        if (!assignedIP)
        {
            useIPv4 = !useIPv4;
            useIPv6 = !useIPv6;

            if (useIPv4)
            {
                Debug.Log("Switched to IPv4");
            }
            else
            {
                Debug.Log("Switched to IPv6");
            }
        }

        // Connect to the server
        CancelInvoke("CheckIfConnected");
        Connect();       
    }

    /// <summary>
    /// Sends an encrypted LoginResponse-typed message carrying username, password and id, but only
    /// when the client exists and reports Connected. The button is disabled and relabelled first.
    /// The LoginResponse handler restores it when the reply arrives.
    /// </summary>
    public void Login(string username, string password, string id)
    {
        if (client == null)
            return;
        else
        {
            if (client.ConnectionStatus != NetConnectionStatus.Connected)
                return;
        }

        // The button label and interactable state change before sending, so a second press cannot
        // send another login while the first is pending.
        clientManager.LoginButton.GetComponentInChildren<Text>().text = "LOGGING IN...";
        clientManager.LoginButton.interactable = false;
        // Fields are written in the order type byte, username, password, id. The server must read
        // them in that order, and the type byte is encrypted together with the rest.
        NetOutgoingMessage outmsg = client.CreateMessage();
        outmsg.Write((byte)MessageType.LoginResponse);
        outmsg.Write(username);
        outmsg.Write(password);
        outmsg.Write(id);

        // A new NetTripleDESEncryption is built per message from the server connection's peer and
        // the shared key. Encrypt must come after the last Write, because it transforms the bytes
        // written so far.
        NetTripleDESEncryption loginEncryption = new NetTripleDESEncryption(client.ServerConnection.Peer, encryptionKey);
        outmsg.Encrypt(loginEncryption);

        // ReliableOrdered on encryptionChannel is the same channel Update checks before decrypting
        // replies.
        client.SendMessage(outmsg, NetDeliveryMethod.ReliableOrdered, encryptionChannel);
    }

    /// <summary>
    /// Uses the same encrypted pattern as Login with five fields. It only checks that a server
    /// connection exists, not that the status is Connected. On success the RegisterAccountResponse
    /// handler switches to the login panel, and on failure it re-enables Sign Up.
    /// </summary>
    public void RegisterAccount(string username, string password, string email, string firstname, string phone)
    {
        if (client == null || client.ServerConnection == null)
            return;

        // Signing up
        clientManager.RegButton.GetComponentInChildren<Text>().text = "SIGNING UP...";
        clientManager.RegButton.interactable = false;
        // Field order after the type byte: username, password, email, first name, phone.
        NetOutgoingMessage outmsg = client.CreateMessage();
        outmsg.Write((byte)MessageType.RegisterAccountResponse);
        outmsg.Write(username);
        outmsg.Write(password);
        outmsg.Write(email);
        outmsg.Write(firstname);
        outmsg.Write(phone);

        NetTripleDESEncryption loginEncryption = new NetTripleDESEncryption(client.ServerConnection.Peer, encryptionKey);
        outmsg.Encrypt(loginEncryption);

        client.SendMessage(outmsg, NetDeliveryMethod.ReliableOrdered, encryptionChannel);
    }

    /// <summary>
    /// Invoked five seconds after the debug disconnect. After that, the Connect calls already
    /// repeating from the disconnect handler stop returning early and can reconnect.
    /// </summary>
    void RestoreConnection()
    {
        cantConnect = false;
    }

    /// <summary>
    /// Each frame does these steps in order: run queued table joins, handle the debug key, publish
    /// the connection flags to GlobalVars, enforce the silence timeout, then drain every pending
    /// Lidgren message. Because the queue runs first, a ConnectToTable reply read in one frame is
    /// finished in the next, after the table object created for it has existed for a frame.
    /// </summary>
    void Update()
    {
        if (tableQueue.Count > 0)
        {
            // Keys are collected and removed after the loop because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<int> removeList = new List<int>();
            foreach (KeyValuePair<int, System.Action> action in tableQueue)
            {
                // Each queued action reads the rest of its captured message, so it runs exactly
                // once before its key is removed.
                action.Value();
                removeList.Add(action.Key);
            }
            foreach (int key in removeList)
            {
                tableQueue.Remove(key);
            }
        }

        // For debugging
        if (LocalDebug)
        {
            // Space disconnects and blocks reconnects for five seconds. The resulting
            // StatusChanged message then starts the normal reconnect timer.
            if (Input.GetKeyDown("space"))
            {
                client.Disconnect("bye");
                cantConnect = true;
                Invoke("RestoreConnection", 5);
            }
        }

        // IsConnected only reflects whether a client object exists, not its Lidgren status.
        // Clearing IsLoggedIn here covers the time before the first Connect.
        if (client == null)
        {
            GlobalVars.Instance.IsConnected = false;
            GlobalVars.Instance.IsLoggedIn = false;
        }
        else
        {
            GlobalVars.Instance.IsConnected = true;
        }

        // If there is no client, return
        if (client == null) return;

        // DateTime.Compare returns a positive value only once now is later than the deadline.
        // Since every message read pushes the deadline forward, this fires only after five minutes
        // with no message of any kind.
        int isLater = DateTime.Compare(DateTime.Now, disconnectTime);

        // Log out after five minutes without messages from the server
        if (isLater > 0 && GlobalVars.Instance.IsLoggedIn == true)
        {
            // Performs the same teardown as the Logout message handler: every open table is
            // destroyed, the login panels return, and the account fields in GlobalVars are
            // cleared. One difference: when Remember is off, the username field is refilled with
            // the account name and only the password is cleared.
            clientManager.Logout(0, 0);

            // Destroy all poker tables open
            List<int> removeList = new List<int>();
            // Ids are copied to a list before any DestroyTable call, so OpenTables is not being
            // enumerated while tables are destroyed.
            foreach (KeyValuePair<int, GameObject> table in clientManager.OpenTables)
            {
                removeList.Add(table.Key);
            }
            foreach (int key in removeList)
            {
                clientManager.DestroyTable(key);
            }

            clientManager.LoginPanel.SetActive(true);
            clientManager.RegistrationPanel.SetActive(false);
            clientManager.LoginAndRegPanel.SetActive(true);
            clientManager.TopBar.SetActive(false);

            if (!clientManager.LoginRememberToggle.isOn)
            {
                // AccName is read here before it is cleared further down, so the field receives
                // the name of the account being logged out.
                clientManager.LoginUsernameField.text = GlobalVars.Instance.AccName;
                clientManager.LoginPasswordField.text = String.Empty;
            }
            clientManager.GoToTableButtonText.text = "SELECT A TABLE";
            clientManager.ShowHoldemTablesPanel(false);
            clientManager.InfoBoxLogin.gameObject.SetActive(false);

            // IsLoggedIn is cleared as part of this teardown, so the timeout block does not run
            // again next frame until a new login sets it.
            GlobalVars.Instance.AccName = String.Empty;
            GlobalVars.Instance.AccPw = String.Empty;
            GlobalVars.Instance.CurrentTable = -1;
            GlobalVars.Instance.SelectedTable = -1;
            GlobalVars.Instance.IsLoggedIn = false;
        }

        NetIncomingMessage msg;
        // ReadMessage returns null once the queue is empty, so this loop handles every message
        // received since the last frame, in arrival order.
        while ((msg = client.ReadMessage()) != null)
        {
            // Any message counts as server activity for the five-minute timeout, status changes
            // included.
            disconnectTime = DateTime.Now.AddMinutes(5);
            switch (msg.MessageType)
            {
                // The client-wide status is tested first. Connected marks the address as assigned
                // (which ends protocol switching), hides the connection notice and stops the
                // reconnect timer. A Disconnected connection starts a repeating Connect, first
                // after 1 s and then every reconnectDelay seconds. Any earlier timer is cancelled
                // first so only one runs. The user's own seat on each open table is then marked
                // disconnected and its timer paused.
                case NetIncomingMessageType.StatusChanged:
                    if (client.ConnectionStatus == NetConnectionStatus.Connected)
                    {
                        assignedIP = true;
                        clientManager.ConnectionText.text = "CONNECTED";
                        clientManager.ConnectionNotice.Hidden = true;
                        // Cancelling by name stops the repeating Connect started on a previous
                        // disconnect. Otherwise it would keep creating new clients after the
                        // connection is back.
                        CancelInvoke("Connect");
                    }
                    else if (connection.Status == NetConnectionStatus.Disconnected)
                    {
                        Debug.Log("Disconnected");
                        clientManager.ConnectionNotice.Hidden = false;
                        clientManager.ConnectionText.text = "TRYING TO CONNECT";
                        CancelInvoke("Connect");
                        InvokeRepeating("Connect", 1f, reconnectDelay);

                        foreach (KeyValuePair<int, GameObject> table in clientManager.OpenTables)
                        {
                            TableController tableController = table.Value.GetComponent<TableController>();

                            // A SeatIndex of -1 means the user has no seat at that table, so only
                            // tables where the user is seated get the bad-connection marker.
                            if (tableController.SeatIndex != -1)
                            {
                                tableController.Seats[tableController.SeatIndex].BadConnectionImage.gameObject.SetActive(true);
                                tableController.Seats[tableController.SeatIndex].Disconnected = true;
                                tableController.Seats[tableController.SeatIndex].PauseTimer();
                            }
                        }
                    }
                    break;

                case NetIncomingMessageType.Data:
                    // Decryption works in place on the message, and it has to happen before
                    // HandleIncomingMessage reads the first byte, because on channel 1 that byte
                    // is encrypted too.
                    if (msg.SequenceChannel == encryptionChannel)
                    {
                        NetTripleDESEncryption encryption = new NetTripleDESEncryption(msg.SenderConnection.Peer, encryptionKey);
                        msg.Decrypt(encryption);
                    }
                    HandleIncomingMessage(msg);
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The first byte selects the case, and each case then reads its fields in a fixed order.
    /// Reading one field too many or too few shifts every later read of that message. A return
    /// inside a case leaves the method, which here has the same effect as break because nothing
    /// follows the switch. Most table cases look the table up in OpenTables and drop the message
    /// when it is not open.
    /// </summary>
    void HandleIncomingMessage(NetIncomingMessage msg)
    {
        var type = (MessageType)msg.ReadByte();

        // --------
        // Handle login response
        // --------
        switch (type)
        {
            // The reply is a success flag plus a text, and the text also selects the mode. "ID"
            // means the server wants the device identifier, so the login is sent again with it.
            // Any other success text is followed by the account name to store. On failure the text
            // is shown as the error. The login button is re-enabled in every case.
            case MessageType.LoginResponse:
                // Read the response and abilities
                bool loginSuccess = msg.ReadBoolean();
                string msgContents = msg.ReadString();

                // Enable login button
                clientManager.LoginButton.GetComponentInChildren<Text>().text = "LOG IN";
                clientManager.LoginButton.interactable = true;

                // If we have logged in succesfully, success!
                if (loginSuccess)
                {
                    // Auto refresh tables
                    clientManager.AutoRefreshTables(10f);

                    if (msgContents == "ID")
                    {
                        // The resend takes name and password from GlobalVars, not from the
                        // arguments of the earlier Login call, and encrypts with the peer of the
                        // reply's sender connection.
                        string deviceID = SystemInfo.deviceUniqueIdentifier;

                        NetOutgoingMessage om1 = client.CreateMessage();
                        om1.Write((byte)MessageType.LoginResponse);
                        om1.Write(GlobalVars.Instance.AccName);
                        om1.Write(GlobalVars.Instance.AccPw);
                        om1.Write(deviceID);
                        om1.Encrypt(new NetTripleDESEncryption(msg.SenderConnection.Peer, encryptionKey));

                        client.SendMessage(om1, NetDeliveryMethod.ReliableOrdered, encryptionChannel);
                    }
                    else if (msgContents == "S_LOGIN")
                    {
                        // S_LOGIN and the fallback branch do the same work: store the name, switch
                        // to the lobby, remember credentials, start the time requests. They differ
                        // only in this console line and the order of two UI calls.
                        Console.WriteLine("S_LOGIN");
                        GlobalVars.Instance.AccName = msg.ReadString();
                        GlobalVars.Instance.IsLoggedIn = true;

                        clientManager.LoginPanel.SetActive(false);
                        clientManager.RegistrationPanel.SetActive(false);
                        clientManager.LoginAndRegPanel.SetActive(false);
                        // RememberCredentials is called after AccName has been overwritten with
                        // the name the server sent.
                        clientManager.RememberCredentials();

                        clientManager.TopBar.SetActive(true);
                        clientManager.UsernameText.text = GlobalVars.Instance.AccName;
                        clientManager.SetLobbyActive(true);
                        clientManager.SetPokerTablesActive(false);
                        clientManager.SoundManager.PlaySound("success");

                        // Send time update request
                        InvokeRepeating("SendTimeRequest", 10f, 10f);
                    }
                    else
                    {
                        // Each successful login also calls InvokeRepeating for SendTimeRequest,
                        // with the first request after 10 s and then every 10 s.
                        GlobalVars.Instance.AccName = msg.ReadString();
                        GlobalVars.Instance.IsLoggedIn = true;

                        clientManager.LoginPanel.SetActive(false);
                        clientManager.RegistrationPanel.SetActive(false);
                        clientManager.LoginAndRegPanel.SetActive(false);
                        clientManager.RememberCredentials();
                       
                        clientManager.TopBar.SetActive(true);
                        clientManager.SetLobbyActive(true);
                        clientManager.SetPokerTablesActive(false);
                        clientManager.UsernameText.text = GlobalVars.Instance.AccName;
                        clientManager.SoundManager.PlaySound("success");

                        // Send time update request
                        InvokeRepeating("SendTimeRequest", 10f, 10f);
                    }
                }
                // Otherwise, dipsplay fail message
                else
                {
                    // The server's text is shown exactly as sent in the login info box.
                    clientManager.InfoBoxLogin.Display(InfoboxType.Error, msgContents);
                    clientManager.SoundManager.PlaySound("error");
                }
                break;

            // --------
            // Handle registration response
            // --------
            case MessageType.RegisterAccountResponse:
                // Read the response and abilities
                bool registrationSuccess = msg.ReadBoolean();
                // The reply is a success flag and a message. Only a success adds the registered
                // username, which prefills the login field while the view switches to the login
                // panel. A failure shows the message in the registration box and re-enables Sign
                // Up.
                string resMsgString = msg.ReadString();

                if (registrationSuccess)
                {
                    string regUsername = msg.ReadString();

                    clientManager.LoginPanel.SetActive(true);
                    clientManager.RegistrationPanel.SetActive(false);
                    clientManager.LoginUsernameField.text = regUsername;
                    clientManager.InfoBoxLogin.Display(InfoboxType.Success, resMsgString);                    
                }
                else
                {
                    clientManager.InfoBoxReg.Display(InfoboxType.Error, resMsgString);
                    clientManager.RegButton.GetComponentInChildren<Text>().text = "SIGN UP";
                    clientManager.RegButton.interactable = true;
                    clientManager.SoundManager.PlaySound("error");
                }
                break;

            // All three lobby lists are emptied and rebuilt from scratch. Each table is sent as
            // id, rules byte, limit byte, name, small and big blind, active and max players, and a
            // password flag. Tables already open are shown inactive, the selected one is
            // highlighted, and the rules value decides which list receives the entry.
            case MessageType.TableList:
                Debug.Log("Received table list");
                // Destroy takes effect at the end of the frame, so enumerating a transform's
                // children while destroying them does not change the collection during the loop.
                foreach (Transform child in clientManager.HoldemTablesContent.transform)
                {
                    Destroy(child.gameObject);
                }
                foreach (Transform child in clientManager.Omaha4TablesContent.transform)
                {
                    Destroy(child.gameObject);
                }
                foreach (Transform child in clientManager.Omaha5TablesContent.transform)
                {
                    Destroy(child.gameObject);
                }

                // The online player count comes before the table count and replaces the lobby's
                // online text.
                int playerCount = msg.ReadInt32();
                int tableCount = msg.ReadInt32();

                clientManager.PlayerCountText.text = playerCount + " online";
                List<TableEntryController> openTables = new List<TableEntryController>();
                for (int i = 0; i < tableCount; i++)
                {
                    int id = msg.ReadInt32();
                    Rules rules = (Rules)msg.ReadByte();
                    Limit limit = (Limit)msg.ReadByte();
                    string name = msg.ReadString();
                    double smallBlind = msg.ReadDouble();
                    double bigBlind = msg.ReadDouble();
                    int activePlayers = msg.ReadInt32();
                    int maxPlayers = msg.ReadInt32();
                    bool passwordProtected = msg.ReadBoolean();

                    GameObject entry = Instantiate(clientManager.TableEntry);
                    TableEntryController entryController = entry.GetComponent<TableEntryController>();

                    entryController.Index = id;
                    entryController.MaxPlayers = maxPlayers;
                    entryController.Name.text = name.ToUpper();
                    entryController.PasswordProtected = passwordProtected;
                    // Blinds use default double formatting, so 0.5 and 1 show as 0.5/1 with no
                    // fixed decimals.
                    entryController.Stakes.text = smallBlind + "/" + bigBlind;
                    entryController.Players.text = activePlayers + "/" + maxPlayers;
                    entryController.ActivePlayers = activePlayers;
                    entryController.ResetColor();

                    // Only tables with at least one player enter the sorted list below. The others
                    // keep the order in which they were added.
                    if (activePlayers > 0)
                    {
                        // List the open tables
                        openTables.Add(entryController);
                    }
                    // A table already in OpenTables is shown inactive. Only a table that is not
                    // open can get the selected-table highlight.
                    if (clientManager.OpenTables.ContainsKey(id))
                    {
                        // Set inactive
                        entryController.SetInactive();
                    }
                    else if (entryController.Index == GlobalVars.Instance.SelectedTable)
                    {
                        entryController.TextHover();
                    }

                    // Only these two limit values set a label. Any other value leaves the prefab's
                    // Limit text as it was.
                    switch(limit) {
                        case Limit.NoLimit:
                            entryController.Limit.text = "NO LIMIT";
                            break;
                        case Limit.PotLimit:
                            entryController.Limit.text = "POT LIMIT";
                            break;
                    }

                    switch (rules)
                    {
                        case Rules.Holdem:
                            entry.transform.SetParent(clientManager.HoldemTablesContent.transform);                            
                            break;

                        case Rules.Omaha4:
                            entry.transform.SetParent(clientManager.Omaha4TablesContent.transform);                            
                            break;

                        case Rules.Omaha5:
                            entry.transform.SetParent(clientManager.Omaha5TablesContent.transform);
                            break;
                    }

                    // SetParent keeps the world scale by default, so the scale is set back to one
                    // to match the list's own scale.
                    entry.transform.localScale = Vector3.one;
                }
                // Entries are sorted ascending by player count, then each is moved to the top in
                // turn, so the one moved last (with the most players) ends up first. Example:
                // counts 1, 3, 2 sort to 1, 2, 3, and moving each to the top gives 3, 2, 1,
                // followed by the empty tables. Entries from all three lists share one sort, but
                // SetAsFirstSibling only reorders within each entry's own list.
                openTables.Sort((x, y) => x.ActivePlayers.CompareTo(y.ActivePlayers));
                for (int i = 0, n = openTables.Count; i < n; i++)
                {
                    openTables[i].transform.SetAsFirstSibling();
                }
                break;
            
            // Rebuilds the user list from a count followed by that many player names.
            case MessageType.TableInfo:
                // Destroy current list
                foreach (Transform child in clientManager.UserList.transform)
                {
                    Destroy(child.gameObject);
                }

                int userCount = msg.ReadInt32();
                for (int i = 0; i < userCount; i++)
                {
                    string playerName = msg.ReadString();
                    // Each name gets a fresh instance of the UserEntry prefab, parented under the
                    // list and scaled back to one.
                    GameObject userEntry = Instantiate(clientManager.UserEntry);
                    userEntry.GetComponent<Text>().text = playerName;
                    userEntry.transform.SetParent(clientManager.UserList.transform);
                    userEntry.transform.localScale = Vector3.one;
                }
                break;

            // The reply starts with a success flag and a reconnect flag. On success the table id
            // is read and stored as selected, and if that table is already open the rest is
            // ignored. Otherwise the table metadata and pots are read, the table is created, and
            // the remaining seat data stays unread in msg for ConnectToTable, which the queue runs
            // next frame. On failure the reason is shown in the password prompt.
            case MessageType.ConnectToTable:
                Debug.Log("Connecting to table...");
                bool connected = msg.ReadBoolean();
                bool reconnected = msg.ReadBoolean();

                if (connected)
                {                    
                    // Get ID
                    int tID = msg.ReadInt32();

                    // SelectedTable is updated before the already-open check, so it changes even
                    // when the rest of the reply is ignored.
                    GlobalVars.Instance.SelectedTable = tID;

                    if (clientManager.OpenTables.ContainsKey(GlobalVars.Instance.SelectedTable))
                        return;

                    int handID = msg.ReadInt32();
                    int playerCountTable = msg.ReadInt32();
                    int maxPlayers = msg.ReadInt32();
                    byte rules = msg.ReadByte();
                    byte limit = msg.ReadByte();
                    string name = msg.ReadString();
                    double smallBlind = msg.ReadDouble();
                    double bigBlind = msg.ReadDouble();
                    TableState tableState = (TableState) msg.ReadByte();
                    int potCount = msg.ReadInt32();

                    // Each pot entry is a type string, read only to move past it, followed by an
                    // amount.
                    List<float> pots = new List<float>();
                    for (int i = 0; i < potCount; i++)
                    {
                        string potType = msg.ReadString();
                        double potPart = msg.ReadDouble();
                        pots.Add((float) potPart);
                    }

                    double pot = msg.ReadDouble();
                    double minBuyin = msg.ReadDouble();
                    double maxBuyin = msg.ReadDouble();

                    clientManager.PlayerCountText.text = playerCountTable + " online";

                    // The table is created this frame with raw rules and limit bytes, and the
                    // blinds are narrowed from double to float.
                    TableController newTable = clientManager.CreateTableInstance(rules, limit, (float) smallBlind, (float) bigBlind, maxPlayers);
                    newTable.HandID = handID;
                    newTable.TableName = name;
                    newTable.TableState = tableState;
                    newTable.MinBuyin = minBuyin;
                    newTable.MaxBuyin = maxBuyin;

                    // The password prompt closes as soon as the join is accepted, before the seats
                    // are filled in next frame.
                    clientManager.passwordPrompt.Hide();

                    // The closure captures msg itself. The message has been read up to the buy-in
                    // limits, so ConnectToTable continues from exactly that position next frame.
                    // The closure also carries the values already read, so they are not read
                    // again.
                    tableQueue.Add(tID, () => ConnectToTable(msg, newTable, tableState, reconnected, name, smallBlind, bigBlind, pot, pots, tID));
                }
                else
                {
                    string returnMsg = msg.ReadString();
                    clientManager.passwordPrompt.infoBox.Display(InfoboxType.Error, returnMsg);
                }
                break;

            // Tears down the table and removes its lobby link. The Go To Table button is
            // re-enabled unless the exited table was the current one.
            case MessageType.ExitTable:
                int exitTableID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(exitTableID))
                    return;

                clientManager.DestroyTable(exitTableID);

                clientManager.LobbyLink(false);

                if (exitTableID != GlobalVars.Instance.CurrentTable)
                {
                    clientManager.GoToTableButton.interactable = true;
                }
                
                break;

            // On success the reply carries table id, seat byte, chip count and a lobby message.
            // The user takes the seat, the seat controls appear, every buy-in button is hidden,
            // and tables with more than two seats get their seats rearranged the first time. A
            // credits request follows. On failure the server's text is shown in the buy-in prompt.
            case MessageType.BuyinToTable:
                bool buyinSuccess = msg.ReadBoolean();

                if (buyinSuccess)
                {
                    int buyinTableID = msg.ReadInt32();
                    byte buyinSeatID = msg.ReadByte();
                    float playerChips = (float) msg.ReadDouble();

                    if (!clientManager.OpenTables.ContainsKey(buyinTableID))
                        return;
                  
                    TableController currentTable = clientManager.OpenTables[buyinTableID].GetComponent<TableController>();

                    // Set owns player
                    // Hide all other buttons
                    currentTable.OutOfChips = false;
                    // SeatIndex is what every later handler compares against to recognise the
                    // user's own seat at this table.
                    currentTable.SeatIndex = buyinSeatID;

                    currentTable.RunItTwiceToggle.gameObject.SetActive(true);
                    currentTable.RunItTwiceButton.gameObject.SetActive(true);
                    currentTable.SitOutToggle.gameObject.SetActive(true);
                    currentTable.SitOutButton.gameObject.SetActive(true);
                    currentTable.ShowHandToggle.gameObject.SetActive(true);
                    currentTable.ShowHandButton.gameObject.SetActive(true);
                    currentTable.PostBigBlindToggle.gameObject.SetActive(true);
                    currentTable.PostBigBlindButton.gameObject.SetActive(true);
                    currentTable.TipButton.interactable = true;
                    currentTable.RefillButton.gameObject.SetActive(true);

                    // The lobby message is the last field, read here after the UI work. The read
                    // order, not the order of the code, is what has to match the server.
                    string lobbyMessage = msg.ReadString();
                    currentTable.ChatController.AddMessage(lobbyMessage, true);

                    foreach (var seat in currentTable.Seats)
                    {
                        seat.BuyinButton.SetActive(false);
                    }
                    currentTable.Seats[buyinSeatID].PlayerNameString = GlobalVars.Instance.AccName;
                    currentTable.Seats[buyinSeatID].Chips.gameObject.SetActive(true);
                    currentTable.Seats[buyinSeatID].SetChips(playerChips);

                    // IsSeated is checked before it is set below, so MoveSeats runs only the first
                    // time the user sits at this table.
                    if (currentTable.Seats.Length > 2 && !currentTable.IsSeated)
                    {
                        currentTable.MoveSeats();
                    }

                    currentTable.IsSeated = true;
                    clientManager.buyinPrompt.gameObject.SetActive(false);

                    // Update credits
                    NetOutgoingMessage buyinCreditsMsg = NetClient.CreateMessage();
                    buyinCreditsMsg.Write((byte)MessageType.CreditsRequest);
                    // No channel is given, so this goes out on the default channel without
                    // encryption. The CreditsRequest handler updates the displayed balance when
                    // the reply comes.
                    NetClient.SendMessage(buyinCreditsMsg, NetDeliveryMethod.ReliableOrdered);
                }
                else
                {
                    string failMessage = msg.ReadString();

                    clientManager.buyinPrompt.text.text = failMessage;
                }
                break;

            // All fields are read before the open-table check. The stack is shown by writing the
            // Chips text with default double formatting instead of calling SetChips.
            case MessageType.UserJoinedTable:
                // Get table id and check if we have joined it
                int tableIDJoin = msg.ReadInt32();
                byte joinSeatIndex = msg.ReadByte();
                string joinPlayerName = msg.ReadString();
                double playerStack = msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(tableIDJoin))
                    return;

                // We have joined it, then add the sitting player to the seat
                TableController joinedTable = clientManager.OpenTables[tableIDJoin].GetComponent<TableController>();
                // Names are upper-cased for chat, and the true flag matches the other system
                // notices in this file.
                joinedTable.ChatController.AddMessage(joinPlayerName.ToUpper() + " joined the table.", true);
                joinedTable.Seats[joinSeatIndex].BuyinButton.SetActive(false);
                joinedTable.Seats[joinSeatIndex].PlayerNameString = joinPlayerName;
                joinedTable.Seats[joinSeatIndex].Chips.gameObject.SetActive(true);
                joinedTable.Seats[joinSeatIndex].Chips.GetComponent<Text>().text = playerStack.ToString();
                joinedTable.Seats[joinSeatIndex].SetPlayerName(joinPlayerName);
                break;

            // The seat is reset to empty. If the user has no seat at this table, that seat's
            // buy-in button comes back. If the leaving seat was the user's own, ownership is
            // cleared and buy-in buttons return on every seat labelled empty.
            case MessageType.UserLeftTable:
                // Get table id and check if we have left it
                int tableIDLeave = msg.ReadInt32();
                byte leaveIndex = msg.ReadByte();
                string playerNameLeave = msg.ReadString();

                if (!clientManager.OpenTables.ContainsKey(tableIDLeave))
                    return;

                // We have it open, then clear the seat of the leaving player
                TableController leftTable = clientManager.OpenTables[tableIDLeave].GetComponent<TableController>();
                leftTable.ChatController.AddMessage(playerNameLeave.ToUpper() + " left the table.", true);

                // A seated user does not get buy-in buttons for freed seats, because they are only
                // shown while IsSeated is false.
                if (!leftTable.IsSeated)
                {
                    leftTable.Seats[leaveIndex].BuyinButton.SetActive(true);
                }
                leftTable.Seats[leaveIndex].StopTimer();
                leftTable.Seats[leaveIndex].Chips.SetActive(false);
                leftTable.Seats[leaveIndex].FoldCards();
                leftTable.Seats[leaveIndex].PlayerName.GetComponent<Text>().text = "EMPTY SEAT";
                leftTable.Seats[leaveIndex].SetSittingOut(false);
                leftTable.Seats[leaveIndex].Disconnected = false;
                leftTable.Seats[leaveIndex].BadConnectionImage.gameObject.SetActive(false);

                // If the user we removed is the one sitting at the user, remove ownership
                if (leaveIndex == leftTable.SeatIndex)
                {
                    foreach (var seat in leftTable.Seats)
                    {
                        // Empty seats are found through their label containing "EMPTY", which
                        // matches the EMPTY SEAT text written above for the seat just freed.
                        if (seat.PlayerName.GetComponent<Text>().text.Contains("EMPTY"))
                        {
                            seat.BuyinButton.SetActive(true);
                        }
                    }

                    leftTable.RunItTwiceToggle.gameObject.SetActive(false);
                    leftTable.RunItTwiceToggle.isOn = false;
                    leftTable.RunItTwiceButton.gameObject.SetActive(false);
                    leftTable.SitOutToggle.gameObject.SetActive(false);
                    leftTable.SitOutButton.gameObject.SetActive(false);
                    leftTable.ShowHandToggle.gameObject.SetActive(false);
                    leftTable.ShowHandButton.gameObject.SetActive(false);
                    leftTable.PostBigBlindToggle.gameObject.SetActive(false);
                    leftTable.PostBigBlindButton.gameObject.SetActive(false);
                    leftTable.IsSeated = false;
                    // Setting SeatIndex to -1 makes later handlers treat the user as having no
                    // seat at this table.
                    leftTable.SeatIndex = -1;
                    leftTable.TipButton.interactable = false;
                    leftTable.RefillButton.gameObject.SetActive(false);
                }
              
                break;

            // The text is added with false, whereas the system notices in this file pass true.
            case MessageType.ChatMessage:
                // Get ID
                int tableChatID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(tableChatID))
                    return;

                // Add message to chat
                string chatMessage = msg.ReadString();
                clientManager.OpenTables[tableChatID].GetComponent<TableController>().ChatController.AddMessage(chatMessage, false);
                break;

            // The message carries table id, dealer, small and big blind seats, another seat byte,
            // hand id and seat count, then for each seat its seated, sitting-out and out-of-chips
            // flags, default bet and chips. The table is reset, seats still in the hand are dealt
            // and show their default bet, and then the blinds are posted on the client from the
            // table's blind sizes, capped at each seat's chips.
            case MessageType.StartRound:
                // Start the game
                int roundTableID = msg.ReadInt32();
                byte dealerSeat = msg.ReadByte();
                byte smallBlindSeat = msg.ReadByte();
                byte bigBlindSeat = msg.ReadByte();
                byte nextToSmallBlind = msg.ReadByte();
                int roundHandID = msg.ReadInt32();
                byte roundPlayerCount = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(roundTableID))
                    return;

                TableController currentTableStart = clientManager.OpenTables[roundTableID].GetComponent<TableController>();
                currentTableStart.HideInfoText();
                // The state is set before ResetTable and ClearCoroutines, so any animation still
                // running from the last hand is stopped under the new hand's state.
                currentTableStart.TableState = TableState.PreFlop;
                currentTableStart.ClearCoroutines();
                currentTableStart.ResetTable(false);
                currentTableStart.ExitButton.interactable = true;

                // Seats are indexed by loop position, so the server sends one entry for every seat
                // starting at 0, occupied or not.
                for (int i = 0; i < roundPlayerCount; i++)
                {
                    bool seated = msg.ReadBoolean();
                    bool sittingOut = msg.ReadBoolean();
                    bool outOfChips = msg.ReadBoolean();
                    float defaultBet = (float)msg.ReadDouble();
                    double playerChips = msg.ReadDouble();

                    if (seated && !sittingOut && !outOfChips)
                    {
                        currentTableStart.Seats[i].Playing = true;
                        currentTableStart.Seats[i].DealCards(currentTableStart.Rules);

                        if (currentTableStart.SeatIndex == i)
                        {
                            currentTableStart.PostBigBlindToggle.gameObject.SetActive(false);
                            currentTableStart.PostBigBlindButton.gameObject.SetActive(false);
                        }

                        // The 0.001 threshold treats tiny float remainders as no bet.
                        if (defaultBet > 0.001f)
                        {
                            currentTableStart.Seats[i].SetBet(defaultBet);
                            currentTableStart.Seats[i].ReduceChips(defaultBet);
                        }
                    }

                    // SetChips runs after any ReduceChips above, so the server's chip total
                    // replaces the local subtraction for seated players.
                    if (seated)
                    {
                        currentTableStart.Seats[i].SetChips((float)playerChips);
                    }

                    currentTableStart.Seats[i].SetSittingOut(sittingOut);
                }

                currentTableStart.SmallBlindIndex = smallBlindSeat;
                currentTableStart.BigBlindIndex = bigBlindSeat;
                currentTableStart.DealerIndex = dealerSeat;
                currentTableStart.DealerCoin.SetActive(true);
                // The dealer coin moves to the dealer seat's CoinPosition in world space.
                currentTableStart.DealerCoin.transform.position = currentTableStart.Seats[dealerSeat].CoinPosition.transform.position;
                currentTableStart.HandIDText.text = "HAND ID: #" + roundHandID;
                currentTableStart.HandID = roundHandID;
                currentTableStart.RoundAction = false;

                // Get bet sizes
                double smallBetSize = currentTableStart.SmallBlind;
                double bigBetSize = currentTableStart.BigBlind;

                // Check if we can put the full blind
                if (currentTableStart.Seats[smallBlindSeat].GetChips() < currentTableStart.SmallBlind)
                {
                    smallBetSize = (float) Math.Round(currentTableStart.Seats[smallBlindSeat].GetChips(), 2);
                }
                if (currentTableStart.Seats[bigBlindSeat].GetChips() < currentTableStart.BigBlind)
                {
                    bigBetSize = (float)Math.Round(currentTableStart.Seats[bigBlindSeat].GetChips(), 2);
                }

                // Set bet sizes
                currentTableStart.Seats[smallBlindSeat].SetBet((float)smallBetSize);
                currentTableStart.Seats[smallBlindSeat].ReduceChips((float)smallBetSize);

                currentTableStart.Seats[bigBlindSeat].SetBet((float)bigBetSize);
                currentTableStart.Seats[bigBlindSeat].ReduceChips((float)bigBetSize);

                // The highest bet starts at the larger of the two posted blinds. A short big blind
                // of 0.3 against a 0.5 small blind therefore leaves 0.5 as the amount to match.
                currentTableStart.HighestBet = Math.Max(smallBetSize, bigBetSize);
                break;

            // The user's turn. It is handled in ActionRequest below, which also sets the bet
            // slider range.
            case MessageType.ActionRequest:
                ActionRequest(msg);
                break;

            // The message carries table id, hand id and seat. This and the other action handlers
            // drop a message for an older hand. When the message names a newer hand than the table
            // holds, they call RequestResync and do not apply the message itself.
            case MessageType.Fold:
                int foldTableID = msg.ReadInt32();
                int actionHandIDFold = msg.ReadInt32();
                byte foldSeatIndex = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(foldTableID))
                    return;

                TableController foldTable = clientManager.OpenTables[foldTableID].GetComponent<TableController>();

                if (actionHandIDFold != foldTable.HandID)
                {
                    if (actionHandIDFold > foldTable.HandID)
                    {
                        foldTable.RequestResync();
                    }
                    return;
                }

                // The name is read from the seat before its cards are folded, for the chat line.
                string foldingPlayer = foldTable.Seats[foldSeatIndex].PlayerNameString;
                foldTable.Seats[foldSeatIndex].FoldCards();
                foldTable.Seats[foldSeatIndex].StopTimer();
                foldTable.ChatController.AddMessage(foldingPlayer.ToUpper() + " folded", true);

                // Hide the user controls if the folding player is the user
                if (foldSeatIndex == foldTable.SeatIndex)
                {
                    foldTable.RoundAction = true;
                    foldTable.FoldCheckToggle.gameObject.SetActive(false);
                    foldTable.FoldCheckButton.gameObject.SetActive(false);
                    foldTable.SetActionButtonsActive(false);
                }
                break;

            case MessageType.Check:
                int checkTableID = msg.ReadInt32();
                int actionHandIDCheck = msg.ReadInt32();
                byte checkSeatIndex = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(checkTableID))
                    return;

                TableController checkTable = clientManager.OpenTables[checkTableID].GetComponent<TableController>();

                if (actionHandIDCheck != checkTable.HandID)
                {
                    if (actionHandIDCheck > checkTable.HandID)
                    {
                        checkTable.RequestResync();
                    }
                    return;
                }

                checkTable.Seats[checkSeatIndex].StopTimer();

                string checkingPlayer = checkTable.Seats[checkSeatIndex].PlayerNameString;
                checkTable.ChatController.AddMessage(checkingPlayer.ToUpper() + " checked", true);

                // Hide the user controls if the checking player is the user
                if (checkSeatIndex == checkTable.SeatIndex)
                {
                    checkTable.RoundAction = true;
                    checkTable.FoldCheckToggle.gameObject.SetActive(false);
                    checkTable.FoldCheckButton.gameObject.SetActive(false);
                    checkTable.SetActionButtonsActive(false);
                }
                break;

            // The call amount becomes the table's highest bet and is added to the seat through
            // RaiseBet. Chips are then set to the server's remaining count. The chip sound plays
            // only for the table currently on screen.
            case MessageType.Call:
                int callTableID = msg.ReadInt32();
                int actionHandIDCall = msg.ReadInt32();
                byte callSeatIndex = msg.ReadByte();
                float callAmount = (float)msg.ReadDouble();
                float chipsLeftCall = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(callTableID))
                    return;

                TableController callTable = clientManager.OpenTables[callTableID].GetComponent<TableController>();

                if (actionHandIDCall != callTable.HandID)
                {
                    if (actionHandIDCall > callTable.HandID)
                    {
                        callTable.RequestResync();
                    }
                    return;
                }

                // HighestBet is set from the call amount before the seat's bet changes.
                callTable.HighestBet = callAmount;
                callTable.Seats[callSeatIndex].RaiseBet(callAmount);
                callTable.Seats[callSeatIndex].SetChips(chipsLeftCall);
                callTable.Seats[callSeatIndex].StopTimer();

                string callingPlayer = callTable.Seats[callSeatIndex].PlayerNameString;
                callTable.ChatController.AddMessage(callingPlayer.ToUpper() + " called (<color=#abd32f>" + Math.Round(callAmount, 2) + "</color>)", true);

                if (GlobalVars.Instance.CurrentTable == callTableID)
                {
                    clientManager.SoundManager.PlaySound("chips");
                }

                // Hide the user controls if the calling player is the user
                if (callSeatIndex == callTable.SeatIndex)
                {
                    callTable.RoundAction = true;
                    callTable.FoldCheckToggle.gameObject.SetActive(false);
                    callTable.FoldCheckButton.gameObject.SetActive(false);
                    callTable.SetActionButtonsActive(false);
                }
                break;

            // After RaiseBet, the seat's resulting bet is read back and used both as the new
            // highest bet and as the figure in chat, so chat shows the total raised to.
            case MessageType.Raise:
                int raiseTableID = msg.ReadInt32();
                int actionHandIDRaise = msg.ReadInt32();
                byte raiseSeatIndex = msg.ReadByte();
                float raiseAmount = (float)msg.ReadDouble();
                float chipsLeftRaise = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(raiseTableID))
                    return;

                TableController raiseTable = clientManager.OpenTables[raiseTableID].GetComponent<TableController>();

                if (actionHandIDRaise != raiseTable.HandID)
                {
                    if (actionHandIDRaise > raiseTable.HandID)
                    {
                        raiseTable.RequestResync();
                    }
                    return;
                }

                raiseTable.Seats[raiseSeatIndex].StopTimer();
                raiseTable.Seats[raiseSeatIndex].RaiseBet(raiseAmount);
                raiseTable.Seats[raiseSeatIndex].SetChips(chipsLeftRaise);
                raiseTable.HighestBet = raiseTable.Seats[raiseSeatIndex].GetBet();

                string raisingPlayer = raiseTable.Seats[raiseSeatIndex].PlayerNameString;
                raiseTable.ChatController.AddMessage(raisingPlayer.ToUpper() + " raised to (<color=#abd32f>" + raiseTable.Seats[raiseSeatIndex].GetBet() 
                    + "</color>)", true);

                if (GlobalVars.Instance.CurrentTable == raiseTableID)
                {
                    clientManager.SoundManager.PlaySound("chips");
                }

                // Hide the user controls if the raising player is the user
                if (raiseSeatIndex == raiseTable.SeatIndex)
                {
                    raiseTable.RoundAction = true;
                    raiseTable.FoldCheckToggle.gameObject.SetActive(false);
                    raiseTable.FoldCheckButton.gameObject.SetActive(false);
                    raiseTable.SetActionButtonsActive(false);
                }
                break;

            // Unlike Raise, the highest bet comes from its own server field, and chat shows the
            // bet amount as sent.
            case MessageType.Bet:
                int betTableID = msg.ReadInt32();
                int actionHandIDBet = msg.ReadInt32();
                byte betSeatIndex = msg.ReadByte();
                float betAmount = (float)msg.ReadDouble();
                float betChipsLeft = (float)msg.ReadDouble();
                float highestBet = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(betTableID))
                    return;

                TableController betTable = clientManager.OpenTables[betTableID].GetComponent<TableController>();

                if (actionHandIDBet != betTable.HandID)
                {
                    if (actionHandIDBet > betTable.HandID)
                    {
                        betTable.RequestResync();
                    }
                    return;
                }

                betTable.HighestBet = highestBet;
                betTable.Seats[betSeatIndex].StopTimer();
                betTable.Seats[betSeatIndex].RaiseBet(betAmount);
                betTable.Seats[betSeatIndex].SetChips(betChipsLeft);

                string bettingPlayer = betTable.Seats[betSeatIndex].PlayerNameString;
                betTable.ChatController.AddMessage(bettingPlayer.ToUpper() + " bet (<color=#abd32f>" + betAmount + "</color>)", true);

                if (GlobalVars.Instance.CurrentTable == betTableID)
                {
                    clientManager.SoundManager.PlaySound("chips");
                }

                // Hide the user controls if the raising player is the user
                if (betSeatIndex == betTable.SeatIndex)
                {
                    betTable.RoundAction = true;
                    betTable.FoldCheckToggle.gameObject.SetActive(false);
                    betTable.FoldCheckButton.gameObject.SetActive(false);
                    betTable.SetActionButtonsActive(false);
                }
                break;

            // The message carries pot parts (each also written into PotTexts at the same index),
            // total, a combine flag, a win-message count, a rank byte, and the awards. Each award
            // names a seat, an amount, an early flag with an optional pot-object index, and the
            // seat's total. A copy of that pot object animates to the seat. The win messages are
            // the last fields and go to chat.
            case MessageType.PotDistribution:
                int distributePotTableId = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(distributePotTableId))
                    return;

                TableController pdTableController = clientManager.OpenTables[distributePotTableId].GetComponent<TableController>();
                int potTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> distributePots = new List<float>();
                for (int i = 0; i < potTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    distributePots.Add(potPart);
                    // PotTexts needs one text for each pot the server sends, because it is indexed
                    // by the pot's position in the message.
                    pdTableController.PotTexts[i].text = potPart.ToString();
                }

                float potTotal = (float)msg.ReadDouble();
                bool combinePots = msg.ReadBoolean();
                byte winMessageCount = msg.ReadByte();
                byte winningRank = msg.ReadByte();
                int awardCount = msg.ReadInt32();

                // The total is stored on the table before the awards are animated.
                pdTableController.Pot = potTotal;

                for (int i = 0; i < awardCount; i++)
                {
                    // Award pot
                    int objIndex = 0;
                    // objIndex stays 0, which picks PotObjects[0], unless the award is flagged
                    // early, in which case the server names the pot object to clone.
                    int seatIndex = msg.ReadInt32();
                    float chips = (float)msg.ReadDouble();
                    bool wasEarly = msg.ReadBoolean();

                    if (wasEarly)
                    {
                        objIndex = msg.ReadInt32();
                    }

                    float totalChips = (float)msg.ReadDouble();

                    // Instantiate new one and animate it
                    GameObject newPot = Instantiate(pdTableController.PotObjects[objIndex]);
                    Text newPotText = newPot.GetComponentInChildren<Text>();
                    newPotText.text = chips.ToString();
                    newPot.transform.SetParent(pdTableController.transform);
                    newPot.transform.localScale = Vector3.one;
                    // The clone starts at the position of the pot object it was copied from, so
                    // the animation starts from that pot.
                    newPot.transform.position = pdTableController.PotObjects[objIndex].transform.position;

                    // Add to list
                    pdTableController.TempPotObjects.Add(newPot);

                    // With combinePots, each award also sweeps all pots toward the winner and adds
                    // the chips after half a second. Without it, only the cloned pot animates.
                    if (combinePots)
                    {
                        // Combine pot by moving all pot objects + total pot object towards user
                        pdTableController.CombinePot(distributePots, potTotal, pdTableController.Seats[seatIndex].transform.position, true);

                        // Increase players chips
                        pdTableController.Seats[seatIndex].IncreaseChipsAfterDelay(0.5f, chips);
                    }

                    // Move text towards player
                    IEnumerator routine = pdTableController.PotDistributionAnimation(i * 0.3f, 0.6f, newPot, totalChips, seatIndex);
                    // Animations start i times 0.3 s apart, so three awards begin at 0, 0.3 and
                    // 0.6 s. Each is stored in the table's coroutine list as well as started.
                    pdTableController.coroutines.Add(routine);
                    pdTableController.StartCoroutine(routine);
                }

                // Hide the pots
                pdTableController.PotObjectsSetActive(false);
                // After the awards are queued, the pots are hidden and the user's controls are
                // turned off until the next action request.
                pdTableController.SetActionButtonsActive(false);
                pdTableController.FoldCheckToggle.gameObject.SetActive(false);
                pdTableController.FoldCheckButton.gameObject.SetActive(false);
                pdTableController.RoundAction = false;

                // Further distribution metadata
                for (int i = 0; i < winMessageCount; i++)
                {
                    string winMessage = msg.ReadString();

                    pdTableController.ChatController.AddMessage(winMessage, true);
                }
                break;

            // The message carries table id, hand id, pot parts and total, then three cards. The
            // pots are gathered toward PotObjects[0], the highest bet resets to the small blind,
            // and the cards are dealt 0.75 s apart. Pot fields are read before the open-table
            // check. The card bytes are read only after it.
            case MessageType.Flop:
                int flopTableID = msg.ReadInt32();
                int flopHandID = msg.ReadInt32();
                int flopPotTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> flopPots = new List<float>();
                for (int i = 0; i < flopPotTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    flopPots.Add(potPart);
                    Debug.Log("Pot addded: " + potPart);
                }

                float flopPotTotal = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(flopTableID))
                    return;

                TableController flopTable = clientManager.OpenTables[flopTableID].GetComponent<TableController>();

                if (flopHandID != flopTable.HandID)
                {
                    if (flopHandID > flopTable.HandID)
                    {
                        flopTable.RequestResync();
                    }
                    return;
                }

                flopTable.TableState = TableState.Flop;
                flopTable.HideInfoText();
                flopTable.RoundAction = false;

                flopTable.CombinePot(flopPots, flopPotTotal, flopTable.PotObjects[0].transform.position, false);
                // Each new street starts from the table's small blind as its highest bet.
                flopTable.HighestBet = flopTable.SmallBlind;

                var flopDealt = GetCardStrings(3, msg, false);
                flopTable.CancelAnimations = false;
                flopTable.DealTableCards(flopDealt, 0.75f);
                break;

            // Same layout and steps as the flop, with a single card.
            case MessageType.Turn:
                int turnTableID = msg.ReadInt32();
                int turnHandID = msg.ReadInt32();
                int turnPotTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> turnPots = new List<float>();
                for (int i = 0; i < turnPotTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    turnPots.Add(potPart);
                }

                float turnPotTotal = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(turnTableID))
                    return;

                TableController turnTable = clientManager.OpenTables[turnTableID].GetComponent<TableController>();

                if (turnHandID != turnTable.HandID)
                {
                    if (turnHandID > turnTable.HandID)
                    {
                        turnTable.RequestResync();
                    }
                    return;
                }

                turnTable.TableState = TableState.Turn;
                turnTable.HideInfoText();
                turnTable.RoundAction = false;

                turnTable.CombinePot(turnPots, turnPotTotal, turnTable.PotObjects[0].transform.position, false);
                turnTable.HighestBet = turnTable.SmallBlind;

                var turnDealt = GetCardStrings(1, msg, false);
                turnTable.CancelAnimations = false;
                turnTable.DealTableCards(turnDealt, 0.75f);
                break;

            // Same layout and steps as the turn, for the last board card.
            case MessageType.River:
                int riverTableID = msg.ReadInt32();
                int riverHandID = msg.ReadInt32();
                int riverPotTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> riverPots = new List<float>();
                for (int i = 0; i < riverPotTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    riverPots.Add(potPart);
                }

                float riverPotTotal = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(riverTableID))
                    return;

                TableController riverTable = clientManager.OpenTables[riverTableID].GetComponent<TableController>();

                if (riverHandID != riverTable.HandID)
                {
                    if (riverHandID > riverTable.HandID)
                    {
                        riverTable.RequestResync();
                    }
                    return;
                }

                riverTable.TableState = TableState.River;
                riverTable.HideInfoText();
                riverTable.RoundAction = false;

                riverTable.CombinePot(riverPots, riverPotTotal, riverTable.PotObjects[0].transform.position, false);
                riverTable.HighestBet = riverTable.SmallBlind;

                var riverDealt = GetCardStrings(1, msg, false);
                riverTable.CancelAnimations = false;
                riverTable.DealTableCards(riverDealt, 0.75f);
                Debug.Log("Deal river card");
                break;

            // Hole cards for one seat: table id, hand id, game mode, seat, an included flag, then
            // the cards. Nothing is applied when the included flag is false or the table is not
            // open. The count follows the mode: 2 for Holdem, 4 for Omaha4, 5 for Omaha5.
            case MessageType.Cards:
                int cardsTableID = msg.ReadInt32();                
                int cardsHandID = msg.ReadInt32();
                Rules cardsGameMode = (Rules)msg.ReadByte();
                byte cardsSeatID = msg.ReadByte();
                bool cardsIncluded = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(cardsTableID) || !cardsIncluded)
                    return;

                TableController cardsTable = clientManager.OpenTables[cardsTableID].GetComponent<TableController>();

                if (cardsHandID != cardsTable.HandID)
                {
                    if (cardsHandID > cardsTable.HandID)
                    {
                        cardsTable.RequestResync();
                    }
                    return;
                }

                int holeCardCount = 0;
                if (cardsGameMode == Rules.Holdem)
                {
                    holeCardCount = 2;
                }
                else if (cardsGameMode == Rules.Omaha4)
                {
                    holeCardCount = 4;
                }
                else if (cardsGameMode == Rules.Omaha5)
                {
                    holeCardCount = 5;
                }

                // For a mode outside the three, holeCardCount stays 0, no card bytes are read and
                // no SetCards call is made.
                var dealt = GetCardStrings(holeCardCount, msg, false);
                if (cardsGameMode == Rules.Holdem)
                {
                    cardsTable.Seats[cardsSeatID].SetCardsHoldem(dealt[0], dealt[1]);
                }
                else if (cardsGameMode == Rules.Omaha4)
                {
                    cardsTable.Seats[cardsSeatID].SetCardsOmaha4(dealt[0], dealt[1], dealt[2], dealt[3]);
                }
                else if (cardsGameMode == Rules.Omaha5)
                {
                    cardsTable.Seats[cardsSeatID].SetCardsOmaha5(dealt[0], dealt[1], dealt[2], dealt[3], dealt[4]);
                }

                // Enable fold/check buttons if it is not our position and we are not checking anything
                if (cardsSeatID == cardsTable.SeatIndex && !cardsTable.RoundAction && !cardsTable.FoldCheckToggle.gameObject.activeInHierarchy
                    && dealt.Count > 0)
                {
                    // The fold/check toggle appears switched off only when these are the user's
                    // own cards, the user has not acted, the toggle is hidden, and at least one
                    // card was read.
                    Debug.Log("Cards: Enable fold/check");
                    cardsTable.FoldCheckToggle.isOn = false;
                    cardsTable.FoldCheckToggle.gameObject.SetActive(true);
                    cardsTable.FoldCheckButton.gameObject.SetActive(true);
                }

                break;

            // Applied only when the hand id matches, and no resync is requested here. Each
            // revealed seat sends its cards, followed by runBoard, sendCards and the board card
            // count. With fewer than five board cards, the state is set to match the board and the
            // rest are dealt through a tracked coroutine. Example: three board cards set Flop and
            // read two more cards.
            case MessageType.Showdown:
                Debug.Log("Received showdown");
                int showdownTableID = msg.ReadInt32();                
                int showdownHandID = msg.ReadInt32();
                byte gameModeShowdown = msg.ReadByte();
                byte showdownCount = msg.ReadByte();
                byte cardsPerShowdown = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(showdownTableID))
                    return;

                TableController showdownTable = clientManager.OpenTables[showdownTableID].GetComponent<TableController>();                

                if (showdownHandID == showdownTable.HandID)
                {
                    for (int i = 0; i < showdownCount; i++)
                    {
                        byte seatIndex = msg.ReadByte();
                        var showdownCards = GetCardStrings(cardsPerShowdown, msg, false);

                        // Set seat cards
                        if (showdownTable.Rules == Rules.Holdem)
                        {
                            showdownTable.Seats[seatIndex].SetCardsHoldem(showdownCards[0], showdownCards[1]);
                        }
                        else if (showdownTable.Rules == Rules.Omaha4)
                        {
                            showdownTable.Seats[seatIndex].SetCardsOmaha4(showdownCards[0], showdownCards[1], showdownCards[2], showdownCards[3]);
                        }
                        else if (showdownTable.Rules == Rules.Omaha5)
                        {
                            showdownTable.Seats[seatIndex].SetCardsOmaha5(showdownCards[0], showdownCards[1], showdownCards[2], showdownCards[3], showdownCards[4]);
                        }
                    }

                    // A seated user cannot leave during the showdown. StartRound and
                    // WaitingForPlayers re-enable the exit button.
                    if (showdownTable.IsSeated)
                    {
                        showdownTable.ExitButton.interactable = false;
                    }

                    bool runBoard = msg.ReadBoolean();
                    bool sendCards = msg.ReadBoolean();
                    int tableCardCount = msg.ReadInt32();             

                    if (tableCardCount < 5)
                    {
                        showdownTable.CancelAnimations = false;

                        if (tableCardCount == 0)
                        {
                            showdownTable.TableState = TableState.PreFlop;
                        }
                        else if (tableCardCount == 3)
                        {
                            showdownTable.TableState = TableState.Flop;
                        }
                        else if (tableCardCount == 4)
                        {
                            showdownTable.TableState = TableState.Turn;
                        }

                        var showdownDealt = GetCardStrings(5 - tableCardCount, msg, false);
                        // The third argument to DealTableCards is false only when the board is run
                        // without sendCards. Every other combination passes true.
                        if (runBoard && !sendCards)
                        {
                            IEnumerator setCards = showdownTable.DealTableCards(showdownDealt, 1f, false, runBoard, showdownHandID);
                            showdownTable.coroutines.Add(setCards);
                            showdownTable.StartCoroutine(setCards);
                        }                            
                        else
                        {
                            IEnumerator setCards = showdownTable.DealTableCards(showdownDealt, 1f, true, runBoard, showdownHandID);
                            showdownTable.coroutines.Add(setCards);
                            showdownTable.StartCoroutine(setCards);
                        }                       
                    }                    
                }                
                break;

            case MessageType.DecisionTimer:
                DecisionTimer(msg);
                break;

            // Switches the named seat to its time bank. The seat index arrives as a 32-bit int
            // here, unlike the byte used by most seat fields.
            case MessageType.Timebank:
                int timebankTableID = msg.ReadInt32();                
                int seatIndexTimebank = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(timebankTableID))
                    return;

                TableController timebankTable = clientManager.OpenTables[timebankTableID].GetComponent<TableController>();
                SeatController seatTimebank = timebankTable.Seats[seatIndexTimebank];
                seatTimebank.ActivateTimebank();
                break;

            // This and the four toggle handlers that follow set the toggle's isOn from the server
            // flag. Setting isOn in code fires the toggle's onValueChanged listeners just as a
            // click would.
            case MessageType.RunItTwiceToggle:
                int runTwiceTableID = msg.ReadInt32();
                bool runTwiceToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(runTwiceTableID))
                    return;

                TableController runTwiceTable = clientManager.OpenTables[runTwiceTableID].GetComponent<TableController>();
                runTwiceTable.RunItTwiceToggle.isOn = runTwiceToggle;
                break;

            case MessageType.SitOutToggle:
                int sitOutTableID = msg.ReadInt32();
                bool sitOutToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(sitOutTableID))
                    return;

                TableController sitOutTable = clientManager.OpenTables[sitOutTableID].GetComponent<TableController>();
                sitOutTable.SitOutToggle.isOn = sitOutToggle;
                break;

            case MessageType.ShowHandToggle:
                int showHandTableID = msg.ReadInt32();
                bool showHandToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(showHandTableID))
                    return;

                TableController showHandTable = clientManager.OpenTables[showHandTableID].GetComponent<TableController>();
                showHandTable.ShowHandToggle.isOn = showHandToggle;
                break;

            case MessageType.PostBBToggle:
                int bigBlindTableID = msg.ReadInt32();
                bool bigBlindToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(bigBlindTableID))
                    return;

                TableController bigBlindTable = clientManager.OpenTables[bigBlindTableID].GetComponent<TableController>();
                bigBlindTable.PostBigBlindToggle.isOn = bigBlindToggle;
                break;

            case MessageType.FoldCheckToggle:
                int foldCheckTableID = msg.ReadInt32();
                bool foldCheckToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(foldCheckTableID))
                    return;

                TableController foldCheckTable = clientManager.OpenTables[foldCheckTableID].GetComponent<TableController>();
                foldCheckTable.FoldCheckToggle.isOn = foldCheckToggle;
                break;

            // The message carries cards per player and player count, then each player's seat and
            // cards, then board cards. How many board cards are read depends on the table's
            // current state: PreFlop 0, Flop 6, Turn 8, River 10, and 10 minus that value are
            // read. Example: at Turn two cards are read, at River none.
            case MessageType.RunItTwiceResult:
                int runTwiceTableIDResult = msg.ReadInt32();
                byte runTwiceCardCount = msg.ReadByte();
                byte runTwicePlayerCount = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(runTwiceTableIDResult))
                    return;

                TableController runTwiceTableResult = clientManager.OpenTables[runTwiceTableIDResult].GetComponent<TableController>();

                for (int i = 0; i < runTwicePlayerCount; i++)
                {
                    byte playerIndex = msg.ReadByte();

                    var runTwiceSeatCards = GetCardStrings(runTwiceCardCount, msg, false);
                    if (runTwiceTableResult.Rules == Rules.Holdem)
                    {
                        runTwiceTableResult.Seats[playerIndex].SetCardsHoldem(runTwiceSeatCards[0], runTwiceSeatCards[1]);
                    }
                    else if (runTwiceTableResult.Rules == Rules.Omaha4)
                    {
                        runTwiceTableResult.Seats[playerIndex].SetCardsOmaha4(runTwiceSeatCards[0], runTwiceSeatCards[1], runTwiceSeatCards[2], runTwiceSeatCards[3]);
                    }
                    else if (runTwiceTableResult.Rules == Rules.Omaha5)
                    {
                        runTwiceTableResult.Seats[playerIndex].SetCardsOmaha5(runTwiceSeatCards[0], runTwiceSeatCards[1], runTwiceSeatCards[2], runTwiceSeatCards[3], runTwiceSeatCards[4]);
                    }
                }

                int runTwiceInitialCount = 0;
                switch (runTwiceTableResult.TableState)
                {
                    case TableState.PreFlop:
                        runTwiceInitialCount = 0;
                        break;
                    case TableState.Flop:
                        runTwiceInitialCount = 6;
                        break;
                    case TableState.Turn:
                        runTwiceInitialCount = 8;
                        break;
                    case TableState.River:
                        runTwiceInitialCount = 10;
                        break;
                }

                if (runTwiceInitialCount < 10)
                {
                    var runTwiceCards = GetCardStrings(10 - runTwiceInitialCount, msg, false);
                    // This coroutine is started on this component and not on the table, so it is
                    // not in the table's coroutine list.
                    StartCoroutine(runTwiceTableResult.DealTableCards(runTwiceCards, 1, true, true, 0));
                }
             
                break;

            // Sets the table's out-of-chips flag. The status check runs only for the table on
            // screen, and other tables just keep the flag.
            case MessageType.OutOfChips:
                int outOfChipsTableID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(outOfChipsTableID))
                    return;

                TableController outOfChipsTable = clientManager.OpenTables[outOfChipsTableID].GetComponent<TableController>();
                outOfChipsTable.OutOfChips = true;

                if (GlobalVars.Instance.CurrentTable == outOfChipsTableID)
                {
                    outOfChipsTable.CheckStatus();
                }
                break;

            // Sitting-out flags arrive by seat index from 0. Then bets and cards are cleared and
            // the waiting notice is shown.
            case MessageType.WaitingForPlayers:
                int noPlayersTableID = msg.ReadInt32();                

                if (!clientManager.OpenTables.ContainsKey(noPlayersTableID))
                    return;

                TableController noPlayersTable = clientManager.OpenTables[noPlayersTableID].GetComponent<TableController>();
                byte waitingPlayerCount = msg.ReadByte();

                for (int i = 0; i < waitingPlayerCount; i++)
                {
                    bool sittingOut = msg.ReadBoolean();
                    noPlayersTable.Seats[i].SetSittingOut(sittingOut);
                }

                noPlayersTable.SetActionButtonsActive(false);
                noPlayersTable.ClearBets();
                noPlayersTable.ResetTable(false);
                noPlayersTable.ExitButton.interactable = true;
                noPlayersTable.ShowInfoText("WAITING FOR MORE PLAYERS");
                break;

            // Another seat's connection changed. Its timer is paused or resumed and its marker is
            // shown or hidden, in the same way the client marks its own seat when it loses the
            // server.
            case MessageType.BadConnection:
                int badConnectionTableID = msg.ReadInt32();
                byte badConnectionSeatIndex = msg.ReadByte();
                bool badConnectionToggle = msg.ReadBoolean();

                if (!clientManager.OpenTables.ContainsKey(badConnectionTableID))
                    return;

                TableController badConnectionTable = clientManager.OpenTables[badConnectionTableID].GetComponent<TableController>();
                if (badConnectionToggle)
                {
                    badConnectionTable.Seats[badConnectionSeatIndex].PauseTimer();
                    badConnectionTable.Seats[badConnectionSeatIndex].BadConnectionImage.gameObject.SetActive(true);
                    badConnectionTable.Seats[badConnectionSeatIndex].Disconnected = true;
                }
                else
                {
                    badConnectionTable.Seats[badConnectionSeatIndex].UnpauseTimer();
                    badConnectionTable.Seats[badConnectionSeatIndex].BadConnectionImage.gameObject.SetActive(false);
                    badConnectionTable.Seats[badConnectionSeatIndex].Disconnected = false;
                }
                break;

            // Fills the hand history panel. A count of zero adds a single inactive placeholder
            // entry. Otherwise each hand is read as id, board text, date, general events and bet
            // events, and the first entry is selected automatically.
            case MessageType.HandHistoryRequest:
                int handHistoryTableID = msg.ReadInt32();
                int handHistoryCount = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(handHistoryTableID))
                    return;

                TableController handHistoryTable = clientManager.OpenTables[handHistoryTableID].GetComponent<TableController>();

                // With no hands, a single inactive entry carries the placeholder label, and no
                // entry is selected.
                if (handHistoryCount == 0)
                {
                    GameObject handOption = Instantiate(clientManager.HandHistoryPrefab);
                    HandHistoryController handController = handOption.GetComponent<HandHistoryController>();

                    // Set stuff
                    handController.HandEvent = clientManager.HandEventPrefab;
                    handController.TableController = handHistoryTable;

                    handOption.transform.SetParent(handHistoryTable.HandHistoryLeftContent.transform);
                    handOption.transform.localScale = Vector3.one;
                    handController.IDText.text = "NO HANDS AVAILABLE";
                    handController.TitleText.text = string.Empty;
                    handController.DateText.text = string.Empty;
                    handController.IsActive = false;
                }
                else
                {
                    HandHistoryController firstHand = null;
                    for (int i = 0; i < handHistoryCount; i++)
                    {
                        GameObject handOption = Instantiate(clientManager.HandHistoryPrefab);
                        HandHistoryController handController = handOption.GetComponent<HandHistoryController>();

                        if (firstHand == null)
                        {
                            firstHand = handController;
                        }

                        // Set stuff
                        handController.HandEvent = clientManager.HandEventPrefab;
                        handController.TableController = handHistoryTable;
                        handController.IsActive = true;

                        handOption.transform.SetParent(handHistoryTable.HandHistoryLeftContent.transform);
                        handOption.transform.localScale = Vector3.one;
                        // Hand ids here are 64-bit, unlike the 32-bit hand ids in live hand
                        // messages.
                        handController.IDText.text = "#" + msg.ReadInt64();

                        string flopText = msg.ReadString();
                        handController.DateText.text = msg.ReadString();

                        // Board tokens are separated by spaces and shaped as a bracket, one digit,
                        // a resource name and a closing bracket. The digit picks the row: 0 and 1
                        // go to Cards at the token's index (0 also drawn 20 units lower), and 2
                        // goes to Cards2, shifted back by the number of 1s seen so far. Example:
                        // digits 1, 1, 1, 2, 2 fill Cards[0..2] and Cards2[0..1]. byte.Parse
                        // throws FormatException if the first character is not a digit.
                        if (flopText == string.Empty)
                        {
                            flopText = "NO FLOP";
                            handController.CardsHolder.SetActive(false);
                            handController.CardsHolder2.SetActive(false);
                        }
                        else
                        {
                            // Get card text
                            string[] flopCardsArray = flopText.Split(new char[] { ' ' });
                            flopText = string.Empty;

                            int cardID = 0;
                            for (int j = 0; j < flopCardsArray.Length; j++)
                            {
                                // Trim the card text
                                flopCardsArray[j] = flopCardsArray[j].Trim(new char[] { '[', ']' });

                                // Get position
                                byte cardPosition = byte.Parse(flopCardsArray[j][0].ToString());

                                // Remove position from text and get texture
                                flopCardsArray[j] = flopCardsArray[j].Remove(0, 1);
                                // The sprite texture is loaded from Resources under
                                // Cards/Community using the token without its position digit.
                                Texture2D cardTexture = (Texture2D)Resources.Load("Cards/Community/" + flopCardsArray[j]);

                                // Set card texture and enable card
                                if (cardPosition == 0)
                                {
                                    handController.Cards[j].sprite = Sprite.Create(cardTexture, new Rect(0.0f, 0.0f, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                                    handController.Cards[j].gameObject.SetActive(true);
                                    handController.Cards[j].transform.position = new Vector3(handController.Cards[j].transform.position.x, handController.Cards[j].transform.position.y - 20,
                                        handController.Cards[j].transform.position.z);
                                }
                                else if (cardPosition == 1)
                                {
                                    handController.Cards[j].sprite = Sprite.Create(cardTexture, new Rect(0.0f, 0.0f, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                                    handController.Cards[j].gameObject.SetActive(true);
                                    cardID++;
                                }
                                else if (cardPosition == 2)
                                {
                                    handController.Cards2[j - cardID].sprite = Sprite.Create(cardTexture, new Rect(0.0f, 0.0f, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                                    handController.Cards2[j - cardID].gameObject.SetActive(true);
                                }
                            }
                            flopText = flopText.TrimEnd(new char[] { ' ' });
                        }

                        handController.TitleText.text = flopText;

                        // An event with empty text carries no further fields. Only non-empty
                        // events read the cards string and a time encoded with DateTime.ToBinary.
                        int numberEvents = msg.ReadInt32();
                        for (int a = 0; a < numberEvents; a++)
                        {
                            string eventText = msg.ReadString();

                            if (eventText != String.Empty)
                            {
                                string cards = msg.ReadString();
                                DateTime eventTime = DateTime.FromBinary(msg.ReadInt64());

                                // Add event
                                handController.HandEvents.Add(new HandEvent(eventText, cards, eventTime));
                            }
                        }

                        // Bet events carry player name and show flag, cards only when shown, then
                        // the time as a string. They use the HandEvent constructor that takes the
                        // time as a string.
                        int betNumberEvents = msg.ReadInt32();
                        for (int a = 0; a < betNumberEvents; a++)
                        {
                            string playerName = msg.ReadString();
                            bool showCards = msg.ReadBoolean();
                            string cards = string.Empty;

                            if (showCards)
                            {
                                cards = msg.ReadString();
                            }

                            string eventTime = msg.ReadString();

                            // Add event
                            handController.HandEvents.Add(new HandEvent(playerName, cards, eventTime));
                            Debug.Log("Added hand event: " + cards);
                        }
                    }

                    // After 0.1 s the first entry's onClick listeners run, selecting it as a click
                    // would. firstHand is set on the first loop pass, and this branch only runs
                    // when at least one hand was read.
                    StartCoroutine(ClickButton(firstHand.GetComponent<Button>(), 0.1f));
                }
                break;

            // The balance is shown with two fixed decimals, so 12.5 becomes 12.50.
            case MessageType.CreditsRequest:
                double playerCredits = msg.ReadDouble();
                clientManager.PlayerCreditsText.text = playerCredits.ToString("0.00");
                break;

            // The string is parsed with the current culture by Convert.ToDateTime and shown on a
            // 24-hour clock, e.g. 14:05. A string it cannot parse throws FormatException.
            case MessageType.TimeUpdate:
                DateTime serverTime = Convert.ToDateTime(msg.ReadString());
                clientManager.ServerTimeText.text = serverTime.ToString("HH:mm");
                break;

            case MessageType.OnlineUsers:
                int onlineUsers = msg.ReadInt32();
                clientManager.PlayerCountText.text = onlineUsers + " online";
                break;

            // The message carries pots and total, a combine flag passed as CombinePot's fifth
            // argument, then each listed seat's chip total. A seated user loses the exit button
            // here, as in Showdown.
            case MessageType.ShowdownPrep:
                int showdownPrepTableID = msg.ReadInt32();                
                int showdownPrepPotTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> showdownPots = new List<float>();
                for (int i = 0; i < showdownPrepPotTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    showdownPots.Add(potPart);
                    Debug.Log("Showdown pot: " + potPart);
                }

                float showdownPot = (float)msg.ReadDouble();
                bool showdownPotCombine = msg.ReadBoolean();

                Debug.Log("Showdown pot (total): " + showdownPot);

                byte showdownPlayerCount = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(showdownPrepTableID))
                    return;

                TableController showdownPrepTable = clientManager.OpenTables[showdownPrepTableID].GetComponent<TableController>();
               
                showdownPrepTable.CombinePot(showdownPots, showdownPot, showdownPrepTable.PotObjects[0].transform.position, false, showdownPotCombine);

                if (showdownPrepTable.IsSeated)
                {
                    showdownPrepTable.ExitButton.interactable = false;
                }

                for (int i = 0; i < showdownPlayerCount; i++)
                {                   
                    byte seatIndex = msg.ReadByte();
                    float seatTotalChips = (float)msg.ReadDouble();
                    showdownPrepTable.Seats[seatIndex].SetChips(seatTotalChips);
                }
                break;

            // Clears the out-of-chips flag. When the table is on screen, the buy-in prompt is
            // closed through its No action.
            case MessageType.BuyinTimerExpired:
                int timeExpiredTableID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(timeExpiredTableID))
                    return;

                TableController timeExpiredTable = clientManager.OpenTables[timeExpiredTableID].GetComponent<TableController>();
                timeExpiredTable.OutOfChips = false;

                if (GlobalVars.Instance.CurrentTable == timeExpiredTableID)
                {
                    clientManager.buyinPrompt.NoButton();
                }               
                break;

            // A tip is always one chip, taken from the tipping seat. If it is the user's seat, the
            // slider maximum is recomputed. Under pot limit it is chips plus bet when the pot is
            // larger, otherwise pot minus bet. Example: chips 20, bet 5 and pot 30 give 25, while
            // pot 10 gives 5. Other limits use chips plus bet.
            case MessageType.TipDealer:
                int tipTableID = msg.ReadInt32();
                byte tipSeatIndex = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(tipTableID))
                    return;

                TableController tipTable = clientManager.OpenTables[tipTableID].GetComponent<TableController>();
                SeatController tipSeat = tipTable.Seats[tipSeatIndex];
                tipTable.ChatController.AddMessage(tipSeat.PlayerNameString.ToUpper() + " tipped the dealer (<color=#abd32f>1</color>)", true);
                tipTable.Seats[tipSeatIndex].MessageBox.Display("Tipped +1", 2);
                tipSeat.ReduceChips(1);

                // Update the bet slider if it's us
                if (tipTable.SeatIndex == tipSeatIndex)
                {
                    float tipPlayerChips = tipSeat.GetChips();
                    float tipPlayerBet = tipSeat.GetBet();
                    float tipTotalPot = (float) tipTable.TotalPot;

                    if (tipTable.Limit == Limit.PotLimit)
                    {
                        if (tipTotalPot > tipPlayerChips + tipPlayerBet)
                        {
                            tipTable.BetSlider.maxValue = tipPlayerChips + tipPlayerBet;
                        }
                        else
                        {
                            tipTable.BetSlider.maxValue = tipTotalPot - tipPlayerBet;
                        }
                    }
                    else
                    {
                        tipTable.BetSlider.maxValue = tipPlayerChips + tipPlayerBet;
                    }
                }

                clientManager.SoundManager.PlaySound("tip");
                break;

            // Each listed seat sends index, name and chips. Only the chips are applied, and the
            // name is read so the next seat's fields line up.
            case MessageType.TableSync:
                int tableSyncID = msg.ReadInt32();
                int seatCount = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(tableSyncID))
                    return;

                TableController tableSyncTable = clientManager.OpenTables[tableSyncID].GetComponent<TableController>();
                for (int i = 0; i < seatCount; i++)
                {
                    byte seatIndex = msg.ReadByte();
                    string playerName = msg.ReadString();
                    float playerChips = (float) msg.ReadDouble();

                    // Set stuff
                    SeatController seat = tableSyncTable.Seats[seatIndex];
                    seat.Chips.SetActive(true);
                    seat.SetChips(playerChips);
                }
                break;

            // Result of the user's own refill request. Success closes the buy-in prompt, and
            // failure shows the server's text in it.
            case MessageType.RefillChipsRequest:
                bool refillChipsSuccess = msg.ReadBoolean();

                if (refillChipsSuccess)
                {
                    clientManager.buyinPrompt.gameObject.SetActive(false);
                }
                else
                {
                    string failMessage = msg.ReadString();

                    clientManager.buyinPrompt.text.text = failMessage;
                }                
                break;

            // A refill on any seat at an open table adds chips to that seat and posts a chat line.
            // A credits request is sent every time, whichever player refilled.
            case MessageType.RefillChips:
                int refillChipsTableID = msg.ReadInt32();
                int refillChipsSeatID = msg.ReadInt32();
                float refillChipsAmount = (float)msg.ReadDouble();

                if (!clientManager.OpenTables.ContainsKey(refillChipsTableID))
                    return;

                TableController refillChipsTable = clientManager.OpenTables[refillChipsTableID].GetComponent<TableController>();
                SeatController refillChipsSeat = refillChipsTable.Seats[refillChipsSeatID];
                refillChipsSeat.IncreaseChips(refillChipsAmount);
                refillChipsTable.ChatController.AddMessage(refillChipsSeat.PlayerNameString.ToUpper() + " added (<color=#abd32f>" + refillChipsAmount 
                    + "</color>)", true);

                refillChipsTable.Seats[refillChipsSeatID].MessageBox.Display("Added " + refillChipsAmount, 2);

                clientManager.SoundManager.PlaySound("chips");

                // Update chips
                NetOutgoingMessage refillCreditsMsg = NetClient.CreateMessage();
                refillCreditsMsg.Write((byte)MessageType.CreditsRequest);
                NetClient.SendMessage(refillCreditsMsg, NetDeliveryMethod.ReliableOrdered);
                break;

            // Logout sent by the server. It performs the same teardown as the client's silence
            // timeout, except that the username field is cleared as well when Remember is off.
            case MessageType.Logout:
                bool queued = msg.ReadBoolean();

                // Destroy all poker tables open
                List<int> removeList = new List<int>();
                foreach (KeyValuePair<int, GameObject> table in clientManager.OpenTables)
                {
                    removeList.Add(table.Key);
                }
                foreach (int key in removeList)
                {
                    // Ids were copied first, so DestroyTable is not called while OpenTables is
                    // being enumerated.
                    clientManager.DestroyTable(key);
                }

                clientManager.LoginPanel.SetActive(true);
                clientManager.RegistrationPanel.SetActive(false);
                clientManager.LoginAndRegPanel.SetActive(true);
                clientManager.TopBar.SetActive(false);

                if (!clientManager.LoginRememberToggle.isOn)
                {
                    clientManager.LoginUsernameField.text = String.Empty;
                    clientManager.LoginPasswordField.text = String.Empty;
                }
                clientManager.GoToTableButtonText.text = "SELECT A TABLE";
                clientManager.ShowHoldemTablesPanel(false);
                clientManager.InfoBoxLogin.gameObject.SetActive(false);               

                GlobalVars.Instance.AccName = String.Empty;
                GlobalVars.Instance.AccPw = String.Empty;
                GlobalVars.Instance.CurrentTable = -1;
                GlobalVars.Instance.SelectedTable = -1;
                GlobalVars.Instance.IsLoggedIn = false;
                break;

            // Rebuilds a table from the server's full state. Coroutines are cleared and the table
            // reset before any field is applied, and HandID is replaced early so later action
            // messages for this hand pass the hand check. Layout: state, then acting seat and
            // dealer as 32-bit ints, pots, one bet per seat, the players, and unless paused the
            // acting seat and the board cards with positions.
            case MessageType.ResyncTable:
                Debug.Log("Recieved resync message");
                int resyncTableID = msg.ReadInt32();
                int resyncTableHandID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(resyncTableID))
                    return;

                TableController resyncTableController = clientManager.OpenTables[resyncTableID].GetComponent<TableController>();

                resyncTableController.ClearCoroutines();
                resyncTableController.ResetTable(true);
                resyncTableController.HideInfoText();
                resyncTableController.HandID = resyncTableHandID;

                // Set table state/dealer etc
                TableState resyncState = (TableState) msg.ReadByte();

                int actionSeatIndex = msg.ReadInt32();
                int dealerIndex = msg.ReadInt32();

                // Get pot data
                int resyncPotTypeCount = msg.ReadInt32();

                // Read pot info
                List<float> resyncPots = new List<float>();
                for (int i = 0; i < resyncPotTypeCount; i++)
                {
                    string potType = msg.ReadString();
                    float potPart = (float)msg.ReadDouble();

                    resyncPots.Add(potPart);
                }
                float resyncPot = (float) msg.ReadDouble();

                // In Pause and PreFlop only the total is set. Later states lay out the individual
                // pots.
                if (resyncState != TableState.Pause && resyncState != TableState.PreFlop)
                {
                    resyncTableController.SetPots(resyncPots, resyncPot);
                }
                else
                {
                    resyncTableController.Pot = resyncPot;
                }
                
                
                if (resyncState != TableState.Pause)
                {
                    resyncTableController.DealerIndex = dealerIndex;
                    resyncTableController.DealerCoin.SetActive(true);
                    // When not paused, the dealer coin is shown at the dealer seat's CoinPosition.
                    // When paused it is hidden.
                    resyncTableController.DealerCoin.transform.position = resyncTableController.Seats[dealerIndex].CoinPosition.transform.position;
                }
                else
                {
                    resyncTableController.DealerCoin.SetActive(false);
                }

                // See if we have bet any chips in this round
                byte resyncNumSeats = msg.ReadByte();

                // Every bet is read even when it is not applied in Showdown or Pause, so the later
                // reads stay aligned.
                for (int i = 0; i < resyncNumSeats; i++)
                {
                    double currentBetSize = msg.ReadDouble();

                    SeatController resyncSeat = resyncTableController.Seats[i];
                    if (resyncState != TableState.Showdown && resyncState != TableState.Pause)
                    {
                        resyncSeat.SetBet((float)currentBetSize);
                    }
                }

                // Get all the players at the table
                int resyncPlayerCount = msg.ReadInt32();
                for (int i = 0; i < resyncPlayerCount; i++)
                {
                    byte seatIndex = msg.ReadByte();
                    string playerName = msg.ReadString();
                    bool disconnected = msg.ReadBoolean();
                    float playerChips = (float)msg.ReadDouble();
                    bool playerSittingOut = msg.ReadBoolean();
                    bool hasBigBlind = msg.ReadBoolean();
                    bool postBigBlind = msg.ReadBoolean();
                    bool playerCheckFold = msg.ReadBoolean();
                    bool foldCheckEnabled = msg.ReadBoolean();
                    bool hasCards = msg.ReadBoolean();

                    // Set stuff
                    SeatController seat = resyncTableController.Seats[seatIndex];
                    // Each listed seat gets the manager reference, name, chips, sit-out and
                    // connection state, and its timer is stopped.
                    seat.ClientManager = clientManager;
                    seat.PlayerNameString = playerName;
                    seat.BuyinButton.SetActive(false);
                    seat.Chips.SetActive(true);                   
                    seat.SetChips(playerChips);
                    seat.StopTimer();
                    seat.SetSittingOut(playerSittingOut);
                    seat.BadConnectionImage.gameObject.SetActive(disconnected);
                    seat.Disconnected = disconnected;

                    // For the user's own seat, the server's settings are copied: sit-out,
                    // post-big-blind (shown only with hasBigBlind), and fold/check. Fold/check is
                    // shown when enabled and another seat is acting, and hidden whenever it is
                    // disabled.
                    if (seatIndex == resyncTableController.SeatIndex)
                    {
                        resyncTableController.SitOutToggle.isOn = playerSittingOut;
                      
                        if (playerSittingOut)
                        {
                            resyncTableController.SetActionButtonsActive(false);
                        }                        

                        if (hasBigBlind)
                        {
                            resyncTableController.PostBigBlindToggle.gameObject.SetActive(true);
                            resyncTableController.PostBigBlindButton.gameObject.SetActive(true);
                            resyncTableController.PostBigBlindToggle.isOn = postBigBlind;
                        }
                        else
                        {
                            resyncTableController.PostBigBlindToggle.gameObject.SetActive(false);
                            resyncTableController.PostBigBlindButton.gameObject.SetActive(false);
                        }                        

                        // Enable fold/check buttons
                        if (seatIndex != actionSeatIndex)
                        {
                            if (foldCheckEnabled)
                            {
                                Debug.Log("Resync: Enable fold/check");
                                resyncTableController.FoldCheckToggle.gameObject.SetActive(true);
                                resyncTableController.FoldCheckButton.gameObject.SetActive(true);
                            }
                        }

                        if (!foldCheckEnabled)
                        {
                            resyncTableController.FoldCheckToggle.gameObject.SetActive(false);
                            resyncTableController.FoldCheckButton.gameObject.SetActive(false);
                            Debug.Log("Resync: Disable fold/check");
                        }

                        resyncTableController.FoldCheckToggle.isOn = playerCheckFold;
                    }

                    // hasCards adds three fields. They are read even in Pause so the next player's
                    // fields stay aligned.
                    if (hasCards)
                    {
                        bool playing = msg.ReadBoolean();
                        bool sittingOut = msg.ReadBoolean();
                        float defaultBet = (float) msg.ReadDouble();

                        if (resyncState != TableState.Pause)
                        {
                            if (resyncState != TableState.Showdown)
                            {
                                seat.SetBet(defaultBet);
                            }

                            if (!sittingOut && playing)
                            {
                                seat.Playing = true;
                                seat.DealCards(resyncTableController.Rules);
                            }
                        }
                    }                    
                }

                // In Pause the server sends neither the acting seat nor board cards, so nothing
                // more is read.
                if (resyncState != TableState.Pause)
                {
                    int currPlayer = msg.ReadByte();
                    // At Showdown the acting seat is read, but no turn animation is started.
                    if (resyncState != TableState.Showdown)
                    {
                        SeatController resyncActionSeat = resyncTableController.Seats[currPlayer];
                        resyncActionSeat.PlayActionAnimation = true;

                        if (currPlayer == resyncTableController.SeatIndex)
                        {
                            // The timebank button is only shown when the acting seat is the user's
                            // own.
                            resyncActionSeat.TimebankButton.SetActive(true);
                        }
                    }                   

                    // Set community cards
                    int currProgress = msg.ReadInt32();

                    if (currProgress > 0)
                    {
                        // Board cards here carry a position byte each and are placed 0.1 s apart.
                        var progCards = GetCardStrings(currProgress, msg, true);
                        IEnumerator cards = resyncTableController.SetTableCards(0.1f, progCards);
                        resyncTableController.coroutines.Add(cards);
                        resyncTableController.StartCoroutine(cards);
                    }
                }
                else
                {
                    Debug.Log("Was paused :/");
                }
                break;

            // Updates the buy-in prompt only while it is open and the time is non-zero. The time
            // goes into the input field using default float formatting.
            case MessageType.RatInfo:
                float timeLeftToRat = (float)msg.ReadDouble();
                string ratMessage = msg.ReadString();

                if (clientManager.buyinPrompt.gameObject.activeInHierarchy && timeLeftToRat != 0)
                {
                    clientManager.buyinPrompt.text.text = ratMessage;
                    clientManager.buyinPrompt.input.text = timeLeftToRat.ToString();
                }
                break;

            // Shows the server's notice on the table, upper-cased.
            case MessageType.ServerShutdown:
                int shutdownTableID = msg.ReadInt32();
                string shutdownMessage = msg.ReadString();

                if (!clientManager.OpenTables.ContainsKey(shutdownTableID))
                    return;

                TableController shutdownTable = clientManager.OpenTables[shutdownTableID].GetComponent<TableController>();
                shutdownTable.ShowInfoText(shutdownMessage.ToUpper());
                break;

            // A player chose to show cards. Each SetCards call gets true as an extra last
            // argument, which the Cards and Showdown handlers do not pass.
            case MessageType.ShowCards:
                int showCardsTableID = msg.ReadInt32();                
                byte showCardsSeat = msg.ReadByte();
                byte cardCount = msg.ReadByte();

                if (!clientManager.OpenTables.ContainsKey(showCardsTableID))
                    return;

                TableController showCardsTable = clientManager.OpenTables[showCardsTableID].GetComponent<TableController>();
                
                var cardDealt = GetCardStrings(cardCount, msg, false);
                if (showCardsTable.Rules == Rules.Holdem)
                {
                    showCardsTable.Seats[showCardsSeat].SetCardsHoldem(cardDealt[0], cardDealt[1], true);
                }
                else if (showCardsTable.Rules == Rules.Omaha4)
                {
                    showCardsTable.Seats[showCardsSeat].SetCardsOmaha4(cardDealt[0], cardDealt[1], cardDealt[2], cardDealt[3], true);
                }
                else if (showCardsTable.Rules == Rules.Omaha5)
                {
                    showCardsTable.Seats[showCardsSeat].SetCardsOmaha5(cardDealt[0], cardDealt[1], cardDealt[2], cardDealt[3], cardDealt[4], true);
                }
                break;

            // A newer server hand id triggers a resync. An equal or older one does nothing.
            case MessageType.PollHandID:
                int pollHandIDTableID = msg.ReadInt32();
                int pollHandIDHandID = msg.ReadInt32();

                if (!clientManager.OpenTables.ContainsKey(pollHandIDTableID))
                    return;

                TableController pollHandIDTable = clientManager.OpenTables[pollHandIDTableID].GetComponent<TableController>();

                if (pollHandIDHandID > pollHandIDTable.HandID)
                {
                    pollHandIDTable.RequestResync();
                }
                break;

            // Any reply other than the exact lowercase string yes hides the registration, login
            // and game views and shows the version text.
            case MessageType.VersionInfo:
                string statusUpdate = msg.ReadString();                

                if (statusUpdate != "yes")
                {
                    clientManager.RegistrationPanel.SetActive(false);
                    clientManager.LoginPanel.SetActive(false);
                    clientManager.GameCanvas.SetActive(false);
                    clientManager.VersionText.gameObject.SetActive(true);
                }
                break;
        }
    }
    
    /// <summary>
    /// The message carries table, seat, time, timebank and a paused flag. The timebank is set
    /// before StartTimer, and a paused timer is first started and then paused. The fold/check
    /// toggle is offered to the user when another seat is deciding.
    /// </summary>
    void DecisionTimer(NetIncomingMessage msg)
    {
        int tableID = msg.ReadInt32();
        int seatID = msg.ReadInt32();
        int time = msg.ReadInt32();
        int timebank = msg.ReadInt32();
        bool paused = msg.ReadBoolean();

        if (!clientManager.OpenTables.ContainsKey(tableID))
            return;

        TableController decisionTimerTable = clientManager.OpenTables[tableID].GetComponent<TableController>();
        SeatController seatDecisionTimer = decisionTimerTable.Seats[seatID];
        seatDecisionTimer.Timebank = timebank;

        seatDecisionTimer.StartTimer(time);

        if (paused)
        {
            seatDecisionTimer.PauseTimer();
        }

        // The toggle appears only when another seat is deciding, the user still has cards, has not
        // acted this round, and the toggle is hidden. It is reset to off, so a previous choice
        // does not carry over.
        if (decisionTimerTable.SeatIndex != seatID && decisionTimerTable.HasCards(decisionTimerTable.SeatIndex)
            && !decisionTimerTable.RoundAction && !decisionTimerTable.FoldCheckToggle.gameObject.activeInHierarchy)
        {
            Debug.Log("DecisionTimer: Enable fold/check");
            decisionTimerTable.FoldCheckToggle.isOn = false;
            decisionTimerTable.FoldCheckToggle.gameObject.SetActive(true);
            decisionTimerTable.FoldCheckButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// It is the user's turn. The message carries flags for each action, a highlight flag, the pot,
    /// the current highest bet, the valid raise and the timebank. Seats[SeatIndex] needs the user
    /// to be seated at this table. The handler sets the bet slider range and shows the allowed
    /// buttons.
    /// </summary>
    void ActionRequest(NetIncomingMessage msg)
    {
        // Response to a bet/call
        int tableID = msg.ReadInt32();
        bool enableFold = msg.ReadBoolean();
        bool enableCheck = msg.ReadBoolean();
        bool enableCall = msg.ReadBoolean();
        bool enableRaise = msg.ReadBoolean();
        bool enableBet = msg.ReadBoolean();
        bool enableHighlight = msg.ReadBoolean();
        float totalPot = (float)msg.ReadDouble();
        float currentBet = (float)msg.ReadDouble();
        float validRaise = (float)msg.ReadDouble();
        int timebank = msg.ReadInt32();
        Debug.Log("[Action request]: Fold=" + enableFold + " Check=" + enableCheck + " Call=" + enableCall + " Raise=" + enableRaise + " Bet=" + enableBet);

        if (!clientManager.OpenTables.ContainsKey(tableID))
            return;

        TableController tableController = clientManager.OpenTables[tableID].GetComponent<TableController>();
        SeatController playerController = tableController.Seats[tableController.SeatIndex];
        tableController.HideInfoText();

        // The timebank is updated before the button check below uses the same value.
        playerController.SetTimebank(timebank);

        tableController.TotalPot = totalPot;
        tableController.HighestBet = currentBet;
        tableController.ValidRaise = validRaise;
        // RoundAction is set true so Cards and DecisionTimer do not show the fold/check toggle
        // while the user's own action is pending.
        tableController.RoundAction = true;
        tableController.FoldCheckToggle.gameObject.SetActive(false);
        tableController.FoldCheckButton.gameObject.SetActive(false);

        if (timebank > 0)
        {
            playerController.TimebankButton.SetActive(true);
        }

        float playerChips = playerController.GetChips();
        float playerBet = playerController.GetBet();

        // The minimum raise target is twice the highest bet minus validRaise, with the big blind
        // as a floor. Example: highest 4 and validRaise 2 give 6. With no bet yet, 0 is raised to
        // a big blind of 1.
        float minBet = (float)(tableController.HighestBet * 2) - validRaise;

        // Under pot limit, the slider is capped at the smaller of the total pot and the user's
        // chips plus current bet. Other limits use chips plus bet. Example: pot 30, chips 20 and
        // bet 5 give 25, while a pot of 12 gives 12.
        if (tableController.Limit == Limit.PotLimit)
        {
            if (totalPot > playerChips + playerBet)
            {
                tableController.BetSlider.maxValue = playerChips + playerBet;
            }
            else
            {
                tableController.BetSlider.maxValue = totalPot;             
            }
        }
        else
        {
            tableController.BetSlider.maxValue = playerChips + playerBet;
        }
        
        if (minBet < tableController.BigBlind)
        {
            minBet = (float)tableController.BigBlind;
        }

        // When the minimum is more than the user's chips, the minimum becomes chips plus current
        // bet, the whole stack.
        if (minBet > playerChips)
        {
            tableController.BetSlider.minValue = playerChips + playerBet;
        }
        else
        {
            tableController.BetSlider.minValue = minBet;
        }

        // Set default slider value
        tableController.BetSlider.value = tableController.BetSlider.minValue;

        // Enable buttons
        if (enableFold)
        {
            tableController.FoldButton.gameObject.SetActive(true);
        }

        if (enableCheck)
        {
            tableController.CheckButton.gameObject.SetActive(true);
            tableController.CanCheck = true;
        }

        // Call is offered when enabled and the user can cover the highest bet, or when the
        // highlight flag is set. Rounded to two decimals, a zero difference shows Check instead
        // and a positive one shows CALL plus the difference. Example: highest 2 and own bet 0.5
        // give CALL 1.5.
        if ((enableCall && tableController.HighestBet < playerChips + playerBet) || (enableCall && enableHighlight))
        {
            if (Math.Round(tableController.HighestBet - playerBet, 2) == 0)
            {
                tableController.CheckButton.gameObject.SetActive(true);
                tableController.CanCheck = true;
            }
            else if (Math.Round(tableController.HighestBet - playerBet, 2) > 0.001)
            {
                tableController.CallButton.gameObject.SetActive(true);
                tableController.CallButton.GetComponentInChildren<Text>().text = "CALL " + Math.Round(tableController.HighestBet - playerBet, 2);
            }
        }

        // Raise and Bet are exclusive. Bet is only considered when raising is not allowed.
        if (enableRaise)
        {
            tableController.RaiseButton.gameObject.SetActive(true);
            tableController.SetQuickBetButtonsActive(true);
        }
        else if (enableBet)
        {
            tableController.BetButton.gameObject.SetActive(true);
            tableController.SetQuickBetButtonsActive(true);
        }
        // If matching the highest bet would take all of the user's chips, the quick bet buttons
        // are hidden.
        if (tableController.HighestBet >= playerChips + playerBet)
        {
            tableController.SetQuickBetButtonsActive(false);
        }

        // Highlight the table link if it is not the current table
        if (GlobalVars.Instance.CurrentTable != tableID)
        {
            // For a table not on screen, its lobby link, found by the name TableLink_ plus id,
            // takes the exit button's normal color as a highlight. GameObject.Find returns null
            // when no active object has that name.
            Button tableButton = GameObject.Find("TableLink_" + tableID).GetComponent<Button>();
            ColorBlock cb = tableButton.colors;
            cb.normalColor = tableController.ExitButton.colors.normalColor;
            tableButton.colors = cb;
        }
        clientManager.SoundManager.PlaySound("action_alert");
    }

    /// <summary>
    /// Finishes a join one frame after the table was created, reading the rest of the
    /// ConnectToTable message from where the handler stopped. A reconnect sends the user's own
    /// toggles, dealer and seat first. Then come the hand's dealer, the per-seat bets, the players,
    /// and unless paused the acting seat and board cards. At Showdown the bets are cleared at the
    /// end.
    /// </summary>
    void ConnectToTable(NetIncomingMessage msg, TableController tableController, TableState tableState, bool reconnected, string name, double smallBlind, 
        double bigBlind, double pot, List<float> pots, int tID)
    {
        // Init it
        tableController.Init();

        // Set table stuff
        tableController.TableNameText.text = name.ToUpper() + " - " + smallBlind.ToString("0.##") + "/" + bigBlind.ToString("0.##");

        // Same pot rule as resync: in Pause and PreFlop only the total is set.
        if (tableState != TableState.Pause && tableState != TableState.PreFlop)
        {
            tableController.SetPots(pots, (float)pot);
        }  
        else
        {
            tableController.Pot = pot;
        }

        // These fields are only present on a reconnect, and they come before the common fields
        // read below, so their order is fixed.
        if (reconnected)
        {
            // Get stuff from user
            bool runItTwice = msg.ReadBoolean();
            bool sitOut = msg.ReadBoolean();
            bool showHand = msg.ReadBoolean();
            bool hasBigBlind = msg.ReadBoolean();
            bool postBigBlind = msg.ReadBoolean();
            bool checkFold = msg.ReadBoolean();
            bool foldCheckEnabled = msg.ReadBoolean();

            byte dealerIndex = msg.ReadByte();
            byte seatIndex = msg.ReadByte();

            // Set buyin stuff
            tableController.OutOfChips = false;
            tableController.SeatIndex = seatIndex;

            tableController.RunItTwiceToggle.gameObject.SetActive(true);
            tableController.RunItTwiceButton.gameObject.SetActive(true);
            tableController.SitOutToggle.gameObject.SetActive(true);
            tableController.SitOutButton.gameObject.SetActive(true);
            tableController.ShowHandToggle.gameObject.SetActive(true);
            tableController.ShowHandButton.gameObject.SetActive(true);
            tableController.TipButton.interactable = true;
            tableController.RefillButton.gameObject.SetActive(true);

            // The fold/check toggle is shown only when it is enabled and either the user is not
            // the dealer or already has it switched on. When it is disabled it is hidden
            // regardless.
            if (seatIndex != dealerIndex || checkFold)
            {
                if (foldCheckEnabled)
                {
                    Debug.Log("ConnectToTable: Enable fold/check");
                    tableController.FoldCheckToggle.gameObject.SetActive(true);
                    tableController.FoldCheckButton.gameObject.SetActive(true);
                }                
            }

            if (!foldCheckEnabled)
            {
                tableController.FoldCheckToggle.gameObject.SetActive(false);
                tableController.FoldCheckButton.gameObject.SetActive(false);
            }

            if (hasBigBlind)
            {
                tableController.PostBigBlindToggle.gameObject.SetActive(true);
                tableController.PostBigBlindButton.gameObject.SetActive(true);
            }            

            foreach (var seat in tableController.Seats)
            {
                seat.BuyinButton.SetActive(false);
            }

            // IsSeated is still false on a newly created table, so MoveSeats runs before it is set
            // below.
            if (tableController.Seats.Length > 2 && !tableController.IsSeated)
            {
                tableController.MoveSeats();
            }

            tableController.IsSeated = true;

            // Set toggles
            tableController.RunItTwiceToggle.isOn = runItTwice;
            tableController.SitOutToggle.isOn = sitOut;
            tableController.ShowHandToggle.isOn = showHand;
            tableController.PostBigBlindToggle.isOn = postBigBlind;
            tableController.FoldCheckToggle.isOn = checkFold;
            clientManager.buyinPrompt.gameObject.SetActive(false);
        }

        // The hand's dealer byte is always read, even when paused, unlike the acting seat below.
        byte handDealerIndex = msg.ReadByte();
        if (tableState != TableState.Pause)
        {
            tableController.DealerIndex = handDealerIndex;
            tableController.DealerCoin.SetActive(true);
            tableController.DealerCoin.transform.position = tableController.Seats[handDealerIndex].CoinPosition.transform.position;
        }
        else
        {
            tableController.DealerCoin.SetActive(false);
        }        

        // See if we have bet any chips in this round
        byte numSeats = msg.ReadByte();
        for (int i = 0; i < numSeats; i++)
        {
            double currentBetSize = msg.ReadDouble();

            SeatController resyncSeat = tableController.Seats[i];
            if (tableState != TableState.Showdown && tableState != TableState.Pause)
            {
                resyncSeat.SetBet((float) currentBetSize);
            }                
        }

        // Get all the players at the table
        int playerCount = msg.ReadInt32();
        for (int i = 0; i < playerCount; i++)
        {
            // Each player entry carries seat, name, disconnected flag, chips, sitting-out and
            // has-cards flags. Only entries for seats 0 to 4 are applied.
            byte seatIndex = msg.ReadByte();
            string playerName = msg.ReadString();
            bool disconnected = msg.ReadBoolean();
            float playerChips = (float)msg.ReadDouble();
            bool playerSittingOut = msg.ReadBoolean();
            bool hasCards = msg.ReadBoolean();

            // seatIndex = 0,1,2,3,4
            if (seatIndex < 5 && seatIndex >= 0)
            {
                // Set stuff
                SeatController seat = tableController.Seats[seatIndex];
                seat.ClientManager = clientManager;
                seat.PlayerNameString = playerName;
                seat.BuyinButton.SetActive(false);
                seat.Chips.SetActive(true);
                seat.SetChips(playerChips);
                seat.BadConnectionImage.gameObject.SetActive(disconnected);
                seat.Disconnected = disconnected;
                seat.SetSittingOut(playerSittingOut);

                if (tableController.SeatIndex == seatIndex && playerSittingOut)
                {
                    tableController.SitOutToggle.isOn = true;
                }

                if (hasCards)
                {
                    bool playing = msg.ReadBoolean();
                    bool sittingOut = msg.ReadBoolean();
                    float defaultBet = (float)msg.ReadDouble();

                    // Unlike resync, the default bet is applied at Showdown too. ClearBets at the
                    // end then removes it.
                    if (tableState != TableState.Pause)
                    {
                        tableController.Seats[seatIndex].SetBet(defaultBet);
                        Debug.Log(tableController.Seats[seatIndex].PlayerNameString + " betsize = " + defaultBet);

                        if (!sittingOut && playing)
                        {
                            tableController.Seats[seatIndex].Playing = true;
                            tableController.Seats[seatIndex].DealCards(tableController.Rules);
                        }
                    }                    
                }
            }            
        }

        if (tableState != TableState.Pause)
        {
            // Board cards are read only when the acting seat byte is in 0 to 4.
            byte currPlayer = msg.ReadByte();
            // Play the turn animation
            if (currPlayer < 5 && currPlayer >= 0)
            {
                tableController.Seats[currPlayer].PlayActionAnimation = true;  

                // Set community cards
                int currProgress = msg.ReadInt32();
                if (currProgress > 0)
                {
                    var progCards = GetCardStrings(currProgress, msg, true);
                    IEnumerator cards = tableController.SetTableCards(0.1f, progCards);
                    tableController.coroutines.Add(cards);
                    tableController.StartCoroutine(cards);
                }
            }            
        }

        if (tableState == TableState.Showdown)
        {
            tableController.ClearBets();
        }        
    }

    /// <summary>
    /// Waits, then calls the button's onClick listeners directly. UnityEvent.Invoke runs them
    /// whether or not the button is interactable.
    /// </summary>
    IEnumerator ClickButton(Button button, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        button.onClick.Invoke();
    }

    /// <summary>
    /// Reads numberOfCards cards as a value byte and a suit byte, plus a position byte when asked,
    /// and builds the short names used to look up sprites. The name is the value's digits for
    /// values up to 10, otherwise the first letter of the value's enum name, followed by the suit
    /// name's first letter in lower case. With positions, the position name's first character comes
    /// first. Example: value 7 with a suit whose name starts with S gives 7s. A count of zero
    /// returns an empty list.
    /// </summary>
    List<string> GetCardStrings(int numberOfCards, NetIncomingMessage msg, bool readPosition)
    {
        List<string> cardsList = new List<string>();

        // For all the cards
        for (int i = 0; i < numberOfCards; i++)
        {
            // Read card info
            Card card = new Card();
            card.Value = (Card.VALUE) msg.ReadByte();
            card.Suit = (Card.SUIT)msg.ReadByte();

            if (readPosition)
                card.Position = (Card.POSITION)msg.ReadByte();

            // Set the sprite to the correct card
            string value = String.Empty;
            string suit = card.Suit.ToString().ToLower()[0].ToString();

            if ((int)card.Value > 10)
            {
                value = card.Value.ToString().ToLower()[0].ToString();
            }
            else
            {
                value = ((int)card.Value).ToString();
            }

            if (readPosition)
                cardsList.Add(card.Position.ToString()[0] + value + suit);
            else
                cardsList.Add(value + suit);
        }

        return cardsList;
    }

    /// <summary>
    /// Runs every 10 s after a login. It sends only the type byte, unordered and on the default
    /// channel, and the TimeUpdate handler shows the reply.
    /// </summary>
    void SendTimeRequest()
    {
        if (client != null)
        {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)MessageType.TimeUpdate);
            client.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
    }

    /// <summary>
    /// Shutdown sends a disconnect carrying the reason bye and stops the client's networking.
    /// </summary>
    void OnApplicationQuit()
    {
        if (client != null)
        {
            // Disconnect
            client.Shutdown("bye");
        }        
    }

    /// <summary>
    /// When the application is paused, for example when a mobile app goes to the background, the
    /// client is shut down with the same reason. The field keeps referring to the stopped instance.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (client != null)
            {
                client.Shutdown("bye");
            }
        }
    }
}
