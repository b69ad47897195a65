/*
 * Runs the login, registration and lobby screens of a Unity poker client and sends lobby and table
 * actions to the server as Lidgren messages that begin with a MessageType byte. Input is checked
 * here before it reaches Client, and remembered credentials go through DataManager. Table windows
 * are built from prefabs and tracked in OpenTables and TableLinks, both keyed by table index.
 * GlobalVars.Instance carries the shared selection: SelectedTable picks the table to join or
 * build, and CurrentTable (-1 in the lobby) is the table named by exit, buy-in, refill and tip
 * messages. The lobby canvas sortingOrder records whether the lobby is in front, and table polling
 * checks it.
 */
using System;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClientManager : MonoBehaviour
{
    public GameObject TopBar, LoginAndRegPanel, LoginPanel, RegistrationPanel, Lobby;
    public Button LobbyButton;

    public Button LoginButton;
    public InputField LoginUsernameField, LoginPasswordField;
    public Text LoginUsernameText, LoginStatusText, IDText;
    public Toggle LoginRememberToggle;

    public Button RegButton;
    public Text RegUsernameText, RegEmailText, RegFirstnameText, RegSurnameText, RegReferralText, RegStatusText;
    public InputField RegPasswordField, RegPassword2Field;

    public GameObject TableEntry, HoldemTablesContent, Omaha4TablesContent, Omaha5TablesContent;
    public GameObject HoldemTables, Omaha4Tables, Omaha5Tables;
    public Button HoldemButton, Omaha4Button, Omaha5Button;
    
    public GameObject UserEntry, UserList;

    /// <summary>
    /// Table index to table window. CreateTableInstance adds entries and DestroyTable removes them.
    /// ConnectToTable refuses to join once five are open.
    /// </summary>
    public Dictionary<int, GameObject> OpenTables = new Dictionary<int, GameObject>();

    public GameObject Table2Prefab;
    public GameObject Table5Prefab, TableLinkPrefab;
    public GameObject HandHistoryPrefab, HandEventPrefab;

    public GameObject GameCanvas;

    public PromptController yesNoPrompt, okPrompt, buyinPrompt;
    public PasswordPrompt passwordPrompt;
    public Button GoToTableButton;
    public Text GoToTableButtonText, ConnectionText, PlayerCountText, PlayerCreditsText, ServerTimeText, UsernameText;
    public ConnectionNotice ConnectionNotice;
    public Sprite CardBack;

    public InfoboxController InfoBoxReg, InfoBoxLogin;
    public Text VersionText;
    public SoundManager SoundManager;

    public Client Client;

    /// <summary>
    /// Table index to its top-bar link button. It is kept in step with OpenTables by the same add
    /// and remove calls.
    /// </summary>
    public Dictionary<int, GameObject> TableLinks = new Dictionary<int, GameObject>();

    /// <summary>
    /// Logo clicks counted by HWIDLogoLink. It is never reset, so every click from the tenth on
    /// rewrites the ID text.
    /// </summary>
    private int clickCount;

    void Awake()
    {
        Application.targetFrameRate = 30;
    }

    void Start()
    {
        // Passing false shows the Hold'em list at startup without playing the tick sound.
        ShowHoldemTablesPanel(false);
        // LoadCredentials reads Client.encryptionKey, so Client must already be assigned when
        // Start runs.
        LoadCredentials();
    }

    void RestoreConnection()
    {
        Client.cantConnect = false;
    }

    /// <summary>
    /// Username must be 3 to 16 characters and password 6 to 64. The first failed check shows a
    /// message and returns before anything is sent.
    /// </summary>
    public void Login()
    {
        SoundManager.PlaySound("tick");

        if (LoginUsernameText.text.Length < 3 || LoginUsernameText.text.Length > 16)
        {
            InfoBoxLogin.Display(InfoboxType.Information, "Please enter your username.");
            return;
        }

        if (LoginPasswordField.text.Length < 6 || LoginPasswordField.text.Length > 64)
        {
            InfoBoxLogin.Display(InfoboxType.Information, "Please enter your password.");
            return;
        }

        Client.Login(LoginUsernameText.text, LoginPasswordField.text, string.Empty);

        // These values are stored once the request is sent, without waiting for a reply.
        // RememberCredentials encrypts them later, so it must run after Login.
        GlobalVars.Instance.AccName = LoginUsernameText.text;
        GlobalVars.Instance.AccPw = LoginPasswordField.text;
    }

    /// <summary>
    /// Checks run in a fixed order: username length, password match, password length, email, first
    /// name. Only the first failure is shown. For example, "abc" against "abd" reports a mismatch,
    /// not a short password.
    /// </summary>
    public void Register()
    {
        SoundManager.PlaySound("tick");

        if (RegUsernameText.text.Length < 3 || RegUsernameText.text.Length > 16)
        {
            InfoBoxReg.Display(InfoboxType.Information, "Username needs to be between 3 and 16 characters in length.");
        }
        else
        {
            if (RegPasswordField.text != RegPassword2Field.text)
            {
                InfoBoxReg.Display(InfoboxType.Information, "Passwords do not match.");
            }
            else
            {
                if (RegPasswordField.text.Length < 6 || RegPasswordField.text.Length > 64)
                {
                    InfoBoxReg.Display(InfoboxType.Information,
                        "Password needs to be between 6 and 64 characters in length.");
                }
                else if (
                    RegEmailText.text.Length < 5 || RegEmailText.text.Length > 64 || !RegEmailText.text.Contains("@"))
                {
                    InfoBoxReg.Display(InfoboxType.Information, "Please enter a valid email address.");
                }
                else
                {
                    if (RegFirstnameText.text.Length < 2 || RegFirstnameText.text.Length > 50)
                    {
                        InfoBoxReg.Display(InfoboxType.Information, "Please enter your full name.");
                    }
                    else
                    {
                        Client.RegisterAccount(RegUsernameText.text, RegPasswordField.text, RegEmailText.text,
                            RegFirstnameText.text, RegReferralText.text);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With the toggle on, it writes AccName and AccPw as hashed-key TripleDES Base64 to
    /// session.dat. With it off, it overwrites the file with empty strings so LoadCredentials
    /// leaves the fields blank. Any exception from encryption or file IO is logged and swallowed.
    /// </summary>
    public void RememberCredentials()
    {
        var encryptionKey = Client.encryptionKey;

        try
        {
            if (LoginRememberToggle.isOn)
            {
                DataManager.SaveData(new GameData()
                {
                    Username = DataManager.Encrypt(GlobalVars.Instance.AccName, encryptionKey, true),
                    Password = DataManager.Encrypt(GlobalVars.Instance.AccPw, encryptionKey, true),
                }, "session.dat");
            }
            else
            {
                DataManager.SaveData(new GameData()
                {
                    Username = string.Empty,
                    Password = string.Empty,
                }, "session.dat");
            }
        }
        catch (Exception)
        {
            Debug.Log("Couldn't store login credentials");
        }
    }

    /// <summary>
    /// It returns early when session.dat is missing or unreadable, because LoadData then returns
    /// null. It fills the fields only when both stored strings are non-empty. Malformed stored text
    /// makes Decrypt throw, and that is not caught here.
    /// </summary>
    public void LoadCredentials()
    {
        var encryptionKey = Client.encryptionKey;
        var data = DataManager.LoadData("session.dat");

        if (data == null) return;
        if (data.Username != string.Empty && data.Password != string.Empty)
        {
            var username = DataManager.Decrypt(data.Username, encryptionKey, true);
            var password = DataManager.Decrypt(data.Password, encryptionKey, true);

            LoginUsernameField.text = username;
            LoginPasswordField.text = password;
        }
    }

    public void LogoutButton()
    {
        SoundManager.PlaySound("tick");

        // Logout is passed as the confirm callback. Prompt callbacks take a float and an int,
        // which Logout ignores.
        yesNoPrompt.Display("Logging out will close all open tables. Are you sure you want to log out?", Logout);
    }

    /// <summary>
    /// Only the Logout type byte is sent. No local tables or panels are changed here.
    /// </summary>
    public void Logout(float f, int i)
    {
        NetOutgoingMessage om = Client.NetClient.CreateMessage();

        om.Write((byte)MessageType.Logout);

        Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// It polls only while the lobby canvas has sortingOrder 1, which SetLobbyActive sets. The
    /// repeating call from AutoRefreshTables therefore sends nothing while a table is in front.
    /// </summary>
    public void RequestTablesList()
    {
        if (Lobby.GetComponent<Canvas>().sortingOrder == 1)
        {
            NetOutgoingMessage om = Client.NetClient.CreateMessage();

            om.Write((byte)MessageType.TableList);

            Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    public void ConnectToTable()
    {
        SoundManager.PlaySound("tick");

        // With no selection (-1) or five tables already open, the click does nothing beyond the
        // sound.
        if (GlobalVars.Instance.SelectedTable != -1 && OpenTables.Count < 5)
        {
            if (GlobalVars.Instance.SelectedTableHasPassword)
            {
                // Protected tables go through the prompt, which hands the typed text to
                // ConnectToTableWithPassword.
                passwordPrompt.Display(
                    "This table is password-protected. Please enter the password below.",
                    ConnectToTableWithPassword);
            }
            else
            {
                NetOutgoingMessage om = Client.NetClient.CreateMessage();
                // Layout is the type byte, an int32 table index, then the password string, which
                // is empty for open tables.
                om.Write((byte)MessageType.ConnectToTable);
                om.Write(GlobalVars.Instance.SelectedTable);
                om.Write(string.Empty);
                Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
            }
        }
    }

    public void ConnectToTableWithPassword(string password)
    {
        // An empty password keeps the prompt open with an error instead of sending.
        if (password == string.Empty)
        {
            passwordPrompt.infoBox.Display(InfoboxType.Information, "Password field cannot be empty");
        }
        else
        {
            NetOutgoingMessage om = Client.NetClient.CreateMessage();
            om.Write((byte)MessageType.ConnectToTable);
            om.Write(GlobalVars.Instance.SelectedTable);
            om.Write(password);
            Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// It builds the window for GlobalVars SelectedTable and returns null when nothing is selected.
    /// maxPlayers only picks the prefab: 2 gets the two-seat table and any other count (3, 6, 9)
    /// the five-seat one. The new table becomes current, gets a numbered top-bar link, and the view
    /// switches from lobby to tables.
    /// </summary>
    public TableController CreateTableInstance(byte rules, byte limit, float smallBlind, float bigBlind, int maxPlayers)
    {
        if (GlobalVars.Instance.SelectedTable != -1)
        {
            // No table is stored under -1, because entries are added only when SelectedTable isn't
            // -1. Excluding -1 therefore hides every table already open.
            DisableTableRendering(-1);

            GameObject go;

            //Set prefab based on player count
            if (maxPlayers == 2)
                go = Instantiate(Table2Prefab);
            else
                go = Instantiate(Table5Prefab);

            // SetParent keeps world position by default, so scale and local position are reset
            // afterwards.
            go.transform.SetParent(GameCanvas.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            RectTransform rect = go.GetComponent<RectTransform>();

            // Anchors spanning 0 to 1 with a zero sizeDelta stretch the table over the whole
            // GameCanvas.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;

            TableController controller = go.GetComponent<TableController>();

            controller.TableIndex = GlobalVars.Instance.SelectedTable;
            controller.SmallBlind = smallBlind;
            controller.BigBlind = bigBlind;
            controller.SetRules(rules, limit);
            controller.TableIDText.text = "TABLE ID: #" + GlobalVars.Instance.SelectedTable;

            go.name = "Table_" + GlobalVars.Instance.SelectedTable;

            #region Create table link gameobject

            GameObject tableLink = Instantiate(TableLinkPrefab);
            // Find looks up by name and only sees active objects, so the top bar must be named
            // "TopBar" and be active here.
            tableLink.transform.SetParent(GameObject.Find("TopBar").transform);
            tableLink.transform.localScale = Vector3.one;
            // DestroyTable finds the remaining links through this tag when renumbering.
            tableLink.tag = "table_link";

            TableLinkController linkController = tableLink.GetComponent<TableLinkController>();

            linkController.Index = GlobalVars.Instance.SelectedTable;
            // Count is read before the Add below, so the third table opened gets the label "3".
            linkController.LinkText.text = (OpenTables.Count + 1).ToString();
            linkController.InvokeActive();

            tableLink.name = "TableLink_" + GlobalVars.Instance.SelectedTable;

            #endregion

            GlobalVars.Instance.CurrentTable = GlobalVars.Instance.SelectedTable;
            // Dictionary.Add throws if this index is already open, which stops the method before
            // the lobby swap.
            OpenTables.Add(GlobalVars.Instance.SelectedTable, go);
            TableLinks.Add(GlobalVars.Instance.SelectedTable, tableLink);

            // The lobby list entry is found by name. If it exists, it is greyed out and the go-to
            // button disabled.
            GameObject linkObj = GameObject.Find("TableEntryLink_" + GlobalVars.Instance.SelectedTable);
            if (linkObj != null)
            {
                linkObj.GetComponent<TableEntryController>().SetInactive();
                GoToTableButton.interactable = false;
            }

            SetLobbyActive(false);
            SetPokerTablesActive(true);

            return controller;
        }

        return null;
    }

    /// <summary>
    /// It sends ExitTable for the current table. It differs from CancelBuyin only in the trailing
    /// boolean.
    /// </summary>
    public void CloseCurrentTable(float f, int i)
    {
        if (GlobalVars.Instance.CurrentTable != -1)
        {
            var om = Client.NetClient.CreateMessage();

            om.Write((byte)MessageType.ExitTable);
            om.Write(GlobalVars.Instance.CurrentTable);
            om.Write(true);

            Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// Objects are found by the names CreateTableInstance gave them. Removing a missing key does
    /// nothing.
    /// </summary>
    public void DestroyTable(int index)
    {
        GameObject table = GameObject.Find("Table_" + index);

        OpenTables.Remove(index);
        TableLinks.Remove(index);
        Destroy(table);

        GameObject link = GameObject.Find("TableLink_" + index);

        // DestroyImmediate removes the link at once, so the tag search below no longer returns it.
        // Destroy would leave it in place until the end of the frame. For example, closing link 2
        // of 1, 2, 3 leaves 1 and 2, in the order FindGameObjectsWithTag returns.
        DestroyImmediate(link);

        //Renumber remaining links/tables
        GameObject[] tables = GameObject.FindGameObjectsWithTag("table_link");

        for (int i = 0; i < tables.Length; i++)
        {
            TableLinkController controller = tables[i].GetComponent<TableLinkController>();
            controller.LinkText.text = (i + 1).ToString();
        }
    }

    public void CancelBuyin(float f, int i)
    {
        if (GlobalVars.Instance.CurrentTable != -1)
        {
            var om = Client.NetClient.CreateMessage();

            om.Write((byte)MessageType.ExitTable);
            om.Write(GlobalVars.Instance.CurrentTable);
            om.Write(false);

            Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);

            Debug.Log("Cancel: " + GlobalVars.Instance.CurrentTable);
        }
    }

    /// <summary>
    /// Only the type byte and current table index are sent, with no amount.
    /// </summary>
    public void TipDealer(float f, int i)
    {
        if (GlobalVars.Instance.CurrentTable != -1)
        {
            var om = Client.NetClient.CreateMessage();

            om.Write((byte)MessageType.TipDealer);
            om.Write(GlobalVars.Instance.CurrentTable);

            Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// The lobby button and each table link are set to the inactive normal color. A link whose
    /// normal color equals its table's ExitButton normal color is skipped. Each link's table must
    /// exist under "Table_" plus its index.
    /// </summary>
    public void SetTableLinksInactive()
    {
        Color inactive = new Color(0.243f, 0.254f, 0.262f);
        ColorBlock linkColors = LobbyButton.colors;

        linkColors.normalColor = inactive;
        LobbyButton.colors = linkColors;

        foreach (var tableLink in TableLinks)
        {
            var controller = tableLink.Value.GetComponent<TableLinkController>();
            var tableController = GameObject.Find("Table_" + controller.Index).GetComponent<TableController>();

            if (controller.ButtonComponent.colors.normalColor != tableController.ExitButton.colors.normalColor)
            {
                var colors = controller.ButtonComponent.colors;
                colors.normalColor = inactive;
                controller.ButtonComponent.colors = colors;
            }
        }
    }

    /// <summary>
    /// The signature matches the prompt callback. Layout is the type byte, an int32 table, a byte
    /// seat (only 0 to 255 survive the cast) and the amount widened to double.
    /// </summary>
    public void BuyinToTable(float amount, int seatIndex)
    {
        var om = Client.NetClient.CreateMessage();

        om.Write((byte)MessageType.BuyinToTable);
        om.Write(GlobalVars.Instance.CurrentTable);
        om.Write((byte)seatIndex);
        om.Write((double)amount);

        Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// seatIndex is not written. The server gets only the table and the amount.
    /// </summary>
    public void RefillChips(float amount, int seatIndex)
    {
        var om = Client.NetClient.CreateMessage();

        om.Write((byte)MessageType.RefillChipsRequest);
        om.Write(GlobalVars.Instance.CurrentTable);
        om.Write((double)amount);

        Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// The table index comes from the caller, not from CurrentTable, so chat can target any open
    /// table.
    /// </summary>
    public void SendChatMessage(string message, int tableIndex)
    {
        var om = Client.NetClient.CreateMessage();
        om.Write((byte)MessageType.ChatMessage);
        om.Write(tableIndex);
        om.Write(message);
        Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    public void ShowHoldemTablesPanel(bool playSound)
    {
        if (playSound)
        {
            SoundManager.PlaySound("tick");
        }

        HoldemTables.SetActive(true);
        Omaha4Tables.SetActive(false);
        Omaha5Tables.SetActive(false);

        // ColorBlock is a struct copied from a button. Only normal, highlighted and pressed colors
        // are overwritten, and the other fields keep the source button's values.
        ColorBlock active = HoldemButton.colors;
        ColorBlock inactive = Omaha4Button.colors;

        active.normalColor = new Color(0.611f, 0.76f, 0.184f);
        active.highlightedColor = new Color(0.709f, 0.843f, 0.309f);
        active.pressedColor = new Color(0.501f, 0.623f, 0.145f);

        inactive.normalColor = new Color(0.258f, 0.266f, 0.27f);
        inactive.highlightedColor = new Color(0.407f, 0.411f, 0.415f);
        inactive.pressedColor = new Color(0.258f, 0.266f, 0.27f);

        HoldemButton.colors = active;
        Omaha4Button.colors = inactive;
        Omaha5Button.colors = inactive;
    }

    public void ShowOmaha4TablesPanel()
    {
        SoundManager.PlaySound("tick");

        HoldemTables.SetActive(false);
        Omaha4Tables.SetActive(true);
        Omaha5Tables.SetActive(false);

        ColorBlock active = Omaha4Button.colors;
        // Here the inactive block is copied from HoldemButton, and it is then applied to both
        // Hold'em and the five-card Omaha button.
        ColorBlock inactive = HoldemButton.colors;

        active.normalColor = new Color(0.611f, 0.76f, 0.184f);
        active.highlightedColor = new Color(0.709f, 0.843f, 0.309f);
        active.pressedColor = new Color(0.501f, 0.623f, 0.145f);

        inactive.normalColor = new Color(0.258f, 0.266f, 0.27f);
        inactive.highlightedColor = new Color(0.407f, 0.411f, 0.415f);
        inactive.pressedColor = new Color(0.258f, 0.266f, 0.27f);

        HoldemButton.colors = inactive;
        Omaha4Button.colors = active;
        Omaha5Button.colors = inactive;
    }

    public void ShowOmaha5TablesPanel()
    {
        SoundManager.PlaySound("tick");

        HoldemTables.SetActive(false);
        Omaha4Tables.SetActive(false);
        Omaha5Tables.SetActive(true);

        ColorBlock active = Omaha5Button.colors;
        // The same shared inactive block is applied to both Hold'em and the four-card Omaha
        // button.
        ColorBlock inactive = HoldemButton.colors;

        active.normalColor = new Color(0.611f, 0.76f, 0.184f);
        active.highlightedColor = new Color(0.709f, 0.843f, 0.309f);
        active.pressedColor = new Color(0.501f, 0.623f, 0.145f);

        inactive.normalColor = new Color(0.258f, 0.266f, 0.27f);
        inactive.highlightedColor = new Color(0.407f, 0.411f, 0.415f);
        inactive.pressedColor = new Color(0.258f, 0.266f, 0.27f);

        HoldemButton.colors = inactive;
        Omaha4Button.colors = inactive;
        Omaha5Button.colors = active;
    }

    public void ShowRegistrationPanel()
    {
        SoundManager.PlaySound("tick");

        LoginPanel.SetActive(false);
        RegistrationPanel.SetActive(true);
    }

    public void ForgotPasswordLink()
    {
        Application.OpenURL(GlobalVars.Instance.PASSWORD_LINK);
    }

    public void HWIDLogoLink()
    {
        // It reveals the device identifier from the tenth click on.
        clickCount++;

        if (clickCount >= 10)
        {
            IDText.gameObject.SetActive(true);
            IDText.text = "ID: " + SystemInfo.deviceUniqueIdentifier;
        }
    }

    public void ShowLoginPanel()
    {
        SoundManager.PlaySound("tick");

        RegistrationPanel.SetActive(false);
        InfoBoxReg.gameObject.SetActive(false);

        // Both password fields are cleared on leaving registration, while the other registration
        // fields keep their text.
        RegPasswordField.text = string.Empty;
        RegPassword2Field.text = string.Empty;

        LoginPanel.SetActive(true);
    }

    #region Miscellaneous methods

    public void AutoRefreshTables(float repeatRate)
    {
        // Cancelling first stops repeated calls from stacking extra repeats. Both calls use the
        // method name as a string, so renaming RequestTablesList stops the polling without any
        // compile error.
        CancelInvoke("RequestTablesList");
        // The first request goes out after 0.01 s, then once every repeatRate seconds.
        InvokeRepeating("RequestTablesList", 0.01f, repeatRate);
    }

    #endregion

    #region Panel and Canvas setters/getters

    public void LobbyLink(bool playSound)
    {
        if (playSound)
        {
            SoundManager.PlaySound("tick");
        }

        SetTableLinksInactive();

        Color enabled = new Color(0.152f, 0.325f, 0.494f);
        ColorBlock colors = LobbyButton.colors;

        colors.normalColor = enabled;
        LobbyButton.colors = colors;

        // With CurrentTable at -1, the exit, tip and cancel handlers do nothing until a table is
        // current again.
        GlobalVars.Instance.CurrentTable = -1;

        // The lobby must be shown first, because the first poll after 0.01 s checks the
        // sortingOrder set here.
        SetLobbyActive(true);
        SetPokerTablesActive(false);

        AutoRefreshTables(10f);

        NetOutgoingMessage om = Client.NetClient.CreateMessage();
        // Only the type byte is sent, asking for the account's credits.
        om.Write((byte)MessageType.CreditsRequest);
        Client.NetClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    public void SetLobbyActive(bool active)
    {
        if (active)
        {
            Lobby.gameObject.SetActive(true);
            Lobby.GetComponent<Canvas>().sortingOrder = 1;
        }
        else
        {
            Lobby.gameObject.SetActive(false);
            Lobby.GetComponent<Canvas>().sortingOrder = 0;
        }
    }

    /// <summary>
    /// Hiding only lowers the sort order and leaves GameCanvas active, unlike SetLobbyActive, which
    /// also deactivates the lobby.
    /// </summary>
    public void SetPokerTablesActive(bool active)
    {
        if (active)
        {
            GameCanvas.gameObject.SetActive(true);
            GameCanvas.GetComponent<Canvas>().sortingOrder = 1;
        }
        else
        {
            GameCanvas.GetComponent<Canvas>().sortingOrder = 0;
        }
    }

    #endregion

    public void ActivateTableRendering(int tableIndex)
    {
        // An index that isn't open is ignored.
        if (OpenTables.ContainsKey(tableIndex))
        {
            var controller = OpenTables[tableIndex].GetComponent<TableController>();
            SetTableRendering(controller, true);
        }
    }

    public void DisableTableRendering(int excludeIndex)
    {
        foreach (var table in OpenTables)
        {
            if (table.Key == excludeIndex)
            {
                continue;
            }

            var controller = table.Value.GetComponent<TableController>();
            SetTableRendering(controller, false);
        }
    }

    /// <summary>
    /// Only Image components are toggled, so a hidden table keeps its objects and scripts active
    /// while it stops drawing. The two rows of five card images are switched together.
    /// </summary>
    private void SetTableRendering(TableController controller, bool active)
    {
        controller.ChatController.ViewportImage.enabled = active;
        controller.SetSeatImagesEnabled(active);

        controller.Card1Image.enabled = active;
        controller.Card2Image.enabled = active;
        controller.Card3Image.enabled = active;
        controller.Card4Image.enabled = active;
        controller.Card5Image.enabled = active;

        controller.Card1Image_2.enabled = active;
        controller.Card2Image_2.enabled = active;
        controller.Card3Image_2.enabled = active;
        controller.Card4Image_2.enabled = active;
        controller.Card5Image_2.enabled = active;

        controller.BackgroundImage.enabled = active;
        controller.TableImage.enabled = active;
        controller.DealerImage.enabled = active;
    }

    private void OnApplicationPause(bool pause)
    {
    }
}
