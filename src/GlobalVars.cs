/// <summary>
/// Holds client state shared through GlobalVars.Instance: connection and login flags, server
/// endpoints and port, the account name and password that RememberCredentials reads, sound settings
/// and table selection. Table fields use -1 for none, and CurrentTable is -1 while the lobby is
/// shown.
/// </summary>
public class GlobalVars : Singleton<GlobalVars>
{
    public bool IsConnected, IsLoggedIn;
    public bool SelectedTableHasPassword;

    public string SERVER_IP_V4_LOCAL = "192.168.1.130";
    public string SERVER_IP_V6_LOCAL = "::";
    public string SERVER_IP_V4 = "203.0.113.10";
    public string SERVER_IP_V6 = "2001:db8::10";
    public string TEST_SERVER_IP_V4 = "203.0.113.20";
    public string TEST_SERVER_IP_V6 = "2001:db8::20";
    public string PASSWORD_LINK = "http://cardroom.example/forgot-password";
    public int SERVER_PORT = 15245;
    public string AccName = string.Empty, AccPw = string.Empty;

    public bool SoundEffectsOn = true, MusicOn = true;

    public int CurrentTable = -1;
    public int CurrentSlotMachine = -1;
    public int SelectedTable = -1, SelectedTableMaxUsers = -1;
    public string SelectedTableName = string.Empty;
    public bool SlotsEnabled = true;
}
