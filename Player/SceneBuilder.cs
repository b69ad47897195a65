/*
 * Builds the client scene in code and fills in every field the scripts read. Load fixes the
 * culture first, then creates the GameManager object with ClientManager, GlobalVars and
 * SoundManager, and the Client. It applies the command-line options to GlobalVars and the Client.
 * Finally it builds the top bar with the lobby, the login screen, the prompts, the connection
 * notice and the prefabs. Each builder writes its objects straight into ClientManager fields, so
 * they share that one manager as their state. Objects meant to start hidden are created inactive.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The scene the Unity editor would hold: every object, prefab and inspector field the scripts use.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>
        /// Load writes this into Application.version.
        /// </summary>
        public const string Version = "1.0.0";

        /// <summary>
        /// Load makes one clip per name, so Clips[i] carries the name soundNames[i].
        /// </summary>
        private static readonly string[] soundNames = { "tick", "success", "error", "card", "chips", "coins", "tip", "action_alert" };

        public static void Load(string[] args)
        {
            // The scripts format and parse amounts with the current culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // The default culture covers threads started later, and CurrentCulture covers this
            // one. Both are set before any script runs.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Application.version = Version;

            // ClientManager, GlobalVars and SoundManager all share this one object.
            GameObject gameManager = new GameObject("GameManager");
            ClientManager manager = gameManager.AddComponent<ClientManager>();
            GlobalVars globals = gameManager.AddComponent<GlobalVars>();
            manager.SoundManager = gameManager.AddComponent<SoundManager>();
            manager.SoundManager.Clips = new AudioClip[soundNames.Length];

            for (int i = 0; i < soundNames.Length; i++)
            {
                // Each clip holds one sample, one channel at 44100 Hz, and is not streamed. It has
                // a name but no real sound.
                manager.SoundManager.Clips[i] = AudioClip.Create(soundNames[i], 1, 1, 44100, false);
            }

            // The card back sprite comes from the Resources path "Cards/back".
            manager.CardBack = Ui.Sprite("Cards/back");

            manager.Client = new GameObject("Client").AddComponent<Client>();
            // The client gets its back reference to the manager before anything else touches it.
            manager.Client.clientManager = manager;
            // This runs after the Client exists, because --local-debug and --test-server set flags
            // on it.
            ApplySettings(args, globals, manager.Client);

            manager.GameCanvas = Ui.Canvas("GameCanvas");
            BuildTopBar(manager);
            BuildLoginScreen(manager);
            BuildPrompts(manager);
            BuildConnectionNotice(manager);
            Prefabs.Build(manager);
        }

        private static void ApplySettings(string[] args, GlobalVars globals, Client client)
        {
            // With no options, the client targets loopback at this default port.
            string server = "127.0.0.1";
            int port = 15245;

            for (int i = 0; i < args.Length; i++)
            {
                // Options are matched exactly and in any order. A repeated option is allowed, and
                // the last one wins. Any other word throws ArgumentException, including a stray
                // value with no option in front of it.
                switch (args[i])
                {
                    case "--server":
                        server = Value(args, ref i);
                        break;
                    case "--port":
                        // int.Parse with the invariant culture throws FormatException on
                        // non-digits and OverflowException past the int range.
                        port = int.Parse(Value(args, ref i), CultureInfo.InvariantCulture);
                        break;
                    case "--local-debug":
                        client.LocalDebug = true;
                        break;
                    case "--test-server":
                        client.TestServer = true;
                        break;
                    default:
                        throw new ArgumentException("unknown option: " + args[i]);
                }
            }

            string v4 = "127.0.0.1";
            string v6 = "::1";
            IPAddress address;

            // Only an IPv6 literal goes to v6. An IPv4 literal or a host name (TryParse fails)
            // goes to v4. The other family keeps its loopback address, so "--server ::1" leaves v4
            // as 127.0.0.1.
            if (IPAddress.TryParse(server, out address) && address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                v6 = server;
            }
            else
            {
                v4 = server;
            }

            // Every mode reaches the given server, none the fixed addresses of GlobalVars.
            globals.SERVER_IP_V4_LOCAL = v4;
            globals.SERVER_IP_V4 = v4;
            globals.TEST_SERVER_IP_V4 = v4;
            globals.SERVER_IP_V6_LOCAL = v6;
            globals.SERVER_IP_V6 = v6;
            globals.TEST_SERVER_IP_V6 = v6;
            // The port applies to every mode and both address families.
            globals.SERVER_PORT = port;
        }

        private static string Value(string[] args, ref int i)
        {
            // The option must not be the last argument, or it has no value to take.
            if (i + 1 >= args.Length)
            {
                throw new ArgumentException(args[i] + " needs a value");
            }

            // The pre-increment moves i onto the value, so the caller's loop skips it. For
            // {"--port", "9000"}, i goes 0 to 1 here, then to 2, and the loop ends.
            return args[++i];
        }

        private static void BuildTopBar(ClientManager manager)
        {
            // The bar has no parent, so its position is in screen units. It is centred across the
            // width, its 80-high body fills the top 80 pixels, and it starts hidden.
            GameObject topBar = Ui.Node("TopBar", null, Screen.width / 2f, Screen.height - 40, Screen.width, 80, false);
            Transform root = topBar.transform;
            manager.TopBar = topBar;

            // The lobby lies under the top bar: logging out hides the bar, and with it the lobby,
            // as the login screen covers it in the editor's scene.
            BuildLobby(manager, root);
            // Only LOBBY and LOG OUT are wired here. The three labels start empty.
            manager.LobbyButton = Ui.Button(root, "LobbyButton", "LOBBY", -860, 0, 160, 60, () => manager.LobbyLink(true));
            manager.UsernameText = Ui.Label(root, "UsernameText", string.Empty, 300, 0, 200);
            manager.PlayerCreditsText = Ui.Label(root, "PlayerCreditsText", string.Empty, 500, 0, 160);
            manager.ServerTimeText = Ui.Label(root, "ServerTimeText", string.Empty, 660, 0, 120);
            Ui.Button(root, "LogoutButton", "LOG OUT", 860, 0, 160, 60, manager.LogoutButton);
        }

        private static void BuildLobby(ClientManager manager, Transform topBar)
        {
            // The lobby sits 540 below the bar's centre, carries its own Canvas and starts hidden.
            GameObject lobby = Ui.Node("Lobby", topBar, 0, -540, Screen.width, 1000, false);
            lobby.AddComponent<Canvas>();
            Transform root = lobby.transform;
            manager.Lobby = lobby;

            // HOLD'EM calls ShowHoldemTablesPanel(true). The two Omaha buttons call their panels
            // with no argument.
            manager.HoldemButton = Ui.Button(root, "HoldemButton", "HOLD'EM", -660, 380, onClick: () => manager.ShowHoldemTablesPanel(true));
            manager.Omaha4Button = Ui.Button(root, "Omaha4Button", "OMAHA 4", -440, 380, onClick: manager.ShowOmaha4TablesPanel);
            manager.Omaha5Button = Ui.Button(root, "Omaha5Button", "OMAHA 5", -220, 380, onClick: manager.ShowOmaha5TablesPanel);

            // Only the Hold'em list starts active. The Omaha panels sit 5 and 10 lower and start
            // hidden, and each panel has one content node.
            manager.HoldemTables = Ui.Node("HoldemTables", root, -200, 0, 1200, 660);
            manager.HoldemTablesContent = Ui.Node("HoldemTablesContent", manager.HoldemTables.transform, 0, 0, 1200, 660);
            manager.Omaha4Tables = Ui.Node("Omaha4Tables", root, -200, -5, 1200, 660, false);
            manager.Omaha4TablesContent = Ui.Node("Omaha4TablesContent", manager.Omaha4Tables.transform, 0, 0, 1200, 660);
            manager.Omaha5Tables = Ui.Node("Omaha5Tables", root, -200, -10, 1200, 660, false);
            manager.Omaha5TablesContent = Ui.Node("Omaha5TablesContent", manager.Omaha5Tables.transform, 0, 0, 1200, 660);

            manager.GoToTableButton = Ui.Button(root, "GoToTableButton", "SELECT A TABLE", -200, -380, 600, 60, manager.ConnectToTable);
            // GO TO TABLE starts disabled with the text "SELECT A TABLE". Its child Text is kept
            // so that text can change later.
            manager.GoToTableButton.interactable = false;
            manager.GoToTableButtonText = manager.GoToTableButton.GetComponentInChildren<Text>();

            manager.PlayerCountText = Ui.Label(root, "PlayerCountText", string.Empty, 700, 380);
            manager.UserList = Ui.Node("UserList", root, 700, 0, 300, 660);
        }

        private static void BuildLoginScreen(ClientManager manager)
        {
            Transform screen = Ui.Canvas("LoginScreen").transform;

            GameObject panels = Ui.Node("LoginAndRegPanel", screen, 0, 0, 600, 800);
            Transform root = panels.transform;
            manager.LoginAndRegPanel = panels;

            Ui.Button(root, "LogoButton", "POKER", 0, 340, 300, 80, manager.HWIDLogoLink);
            // IDText starts hidden.
            manager.IDText = Ui.Label(root, "IDText", string.Empty, 0, 290, 600, 40, false);

            Text versionLabel = Ui.Label(root, "VersionNumber", string.Empty, 0, -360);
            // VersionNumberText is handed the very label it sits on.
            versionLabel.gameObject.AddComponent<VersionNumberText>().Text = versionLabel;
            // The TEST SERVER label is stored on the Client, not the manager, and starts hidden.
            manager.Client.TestServerText = Ui.Label(root, "TestServerText", "TEST SERVER", 0, -320, 300, 40, false).gameObject;

            // The info boxes start shown; their Start hides them.
            manager.InfoBoxLogin = InfoBox(root, "InfoBoxLogin", 0, 480);
            manager.InfoBoxReg = InfoBox(root, "InfoBoxReg", 0, 500);

            GameObject login = Ui.Node("LoginPanel", root, 0, 0, 500, 500);
            Transform loginRoot = login.transform;
            manager.LoginPanel = login;
            manager.LoginUsernameField = Ui.Input(loginRoot, "LoginUsernameField", 0, 140);
            // Only the inner Text of the username field is kept in addition to the field.
            manager.LoginUsernameText = manager.LoginUsernameField.textComponent;
            manager.LoginPasswordField = Ui.Input(loginRoot, "LoginPasswordField", 0, 80);
            manager.LoginRememberToggle = Ui.Toggle(loginRoot, "LoginRememberToggle", "REMEMBER ME", -180, 20);
            manager.LoginButton = Ui.Button(loginRoot, "LoginButton", "LOG IN", 0, -40, 400, 50, manager.Login);
            Ui.Button(loginRoot, "ForgotPasswordLink", "FORGOT PASSWORD?", 0, -100, 400, 40, manager.ForgotPasswordLink);
            Ui.Button(loginRoot, "CreateAccountButton", "CREATE ACCOUNT", 0, -150, 400, 40, manager.ShowRegistrationPanel);
            manager.LoginStatusText = Ui.Label(loginRoot, "LoginStatusText", string.Empty, 0, -200, 400);

            GameObject registration = Ui.Node("RegistrationPanel", root, 0, -10, 500, 600, false);
            Transform regRoot = registration.transform;
            manager.RegistrationPanel = registration;
            // For username, e-mail, names and referral only the inner Text is kept. The two
            // password fields are kept whole.
            manager.RegUsernameText = Ui.Input(regRoot, "RegUsernameField", 0, 220).textComponent;
            manager.RegPasswordField = Ui.Input(regRoot, "RegPasswordField", 0, 160);
            manager.RegPassword2Field = Ui.Input(regRoot, "RegPassword2Field", 0, 100);
            manager.RegEmailText = Ui.Input(regRoot, "RegEmailField", 0, 40).textComponent;
            manager.RegFirstnameText = Ui.Input(regRoot, "RegFirstnameField", 0, -20).textComponent;
            manager.RegSurnameText = Ui.Input(regRoot, "RegSurnameField", 0, -80).textComponent;
            manager.RegReferralText = Ui.Input(regRoot, "RegReferralField", 0, -140).textComponent;
            manager.RegButton = Ui.Button(regRoot, "RegButton", "SIGN UP", 0, -200, 400, 50, manager.Register);
            Ui.Button(regRoot, "BackButton", "BACK", 0, -260, 400, 40, manager.ShowLoginPanel);
            manager.RegStatusText = Ui.Label(regRoot, "RegStatusText", string.Empty, 0, -300, 400);

            // Outside the panels: the version check hides those and shows this.
            manager.VersionText = Ui.Label(screen, "VersionText", "A NEW VERSION IS AVAILABLE. PLEASE UPDATE.", 0, 0, 800, 60, false);
        }

        private static InfoboxController InfoBox(Transform parent, string name, float x, float y)
        {
            // The box is built active, with a bare Image behind a title above and content below.
            GameObject box = Ui.Node(name, parent, x, y, 600, 160);
            box.AddComponent<Image>();
            InfoboxController infoBox = box.AddComponent<InfoboxController>();
            infoBox.Title = Ui.Label(box.transform, "Title", string.Empty, 0, 40, 560);
            infoBox.Content = Ui.Label(box.transform, "Content", string.Empty, 0, -20, 560, 50);
            return infoBox;
        }

        private static void BuildPrompts(ClientManager manager)
        {
            Transform root = Ui.Canvas("Prompts").transform;

            // The two basic prompts are built by Prompt, so they start hidden. Each prompt sits 10
            // lower on the y axis than the one before.
            manager.yesNoPrompt = Prompt(root, "YesNoPrompt", 0, 0, "YES", "NO");
            manager.okPrompt = Prompt(root, "OkPrompt", 0, 10, "OK", null);

            manager.buyinPrompt = Prompt(root, "BuyinPrompt", 0, 20, "OK", "CANCEL");
            // The buy-in prompt adds a balance label and an amount field to the shared layout.
            manager.buyinPrompt.balanceText = Ui.Label(manager.buyinPrompt.transform, "BalanceText", string.Empty, 0, 20, 500);
            manager.buyinPrompt.input = Ui.Input(manager.buyinPrompt.transform, "Input", 0, -30, 300);

            // Starts shown: its Start hides it. Its info box sits beside it, so that box's Start runs
            // at once too instead of when the prompt first shows.
            GameObject password = Ui.Node("PasswordPrompt", root, 0, 30, 600, 300);
            PasswordPrompt passwordPrompt = password.AddComponent<PasswordPrompt>();
            passwordPrompt.text = Ui.Label(password.transform, "Text", string.Empty, 0, 90, 560, 80);
            passwordPrompt.input = Ui.Input(password.transform, "Input", 0, 10, 300);
            // JOIN and CANCEL call the password prompt's own YesButton and NoButton.
            Ui.Button(password.transform, "YesButton", "JOIN", -110, -100, 200, 50, passwordPrompt.YesButton);
            Ui.Button(password.transform, "NoButton", "CANCEL", 110, -100, 200, 50, passwordPrompt.NoButton);
            passwordPrompt.infoBox = InfoBox(root, "PasswordInfoBox", 0, 240);
            manager.passwordPrompt = passwordPrompt;
        }

        private static PromptController Prompt(Transform parent, string name, float x, float y, string yes, string no)
        {
            // The prompt starts hidden. With no second label it gets one centred button, OkButton,
            // wired to YesButton. Otherwise it gets Yes and No buttons at x = -110 and 110.
            GameObject go = Ui.Node(name, parent, x, y, 600, 300, false);
            PromptController prompt = go.AddComponent<PromptController>();
            prompt.text = Ui.Label(go.transform, "Text", string.Empty, 0, 90, 560, 80);

            if (no == null)
            {
                Ui.Button(go.transform, "OkButton", yes, 0, -100, 200, 50, prompt.YesButton);
            }
            else
            {
                Ui.Button(go.transform, "YesButton", yes, -110, -100, 200, 50, prompt.YesButton);
                Ui.Button(go.transform, "NoButton", no, 110, -100, 200, 50, prompt.NoButton);
            }

            return prompt;
        }

        private static void BuildConnectionNotice(ClientManager manager)
        {
            // A root at the bottom edge: ConnectionNotice slides it between y = 0 and -200.
            GameObject bar = Ui.Node("ConnectionNotice", null, Screen.width / 2f, 0, Screen.width, 60);
            manager.ConnectionNotice = bar.AddComponent<ConnectionNotice>();
            // The notice moves at speed 400, and its text starts as "TRYING TO CONNECT".
            manager.ConnectionNotice.Speed = 400;
            manager.ConnectionText = Ui.Label(bar.transform, "ConnectionText", "TRYING TO CONNECT", 0, 0, 600);
        }
    }
}
