/*
 * Lobby link button that switches the view to poker table number Index and highlights itself.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0219
public class TableLinkController : MonoBehaviour
{
    public int Index;
    public bool isLobbyLink = false;
    public Text LinkText;
    public Button ButtonComponent;
    public Color ActiveColor = new Color(0.152f, 0.325f, 0.494f);

    private ClientManager clientManager;

    private void Start()
    {
        ButtonComponent = GetComponent<Button>();
        // The listener is added in code, so each instance registers its own OnClick.
        ButtonComponent.onClick.AddListener(() => { OnClick(); });
        clientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();
    }

    private void OnClick()
    {
        clientManager.SoundManager.PlaySound("tick");
        clientManager.SetLobbyActive(false);
        clientManager.SetPokerTablesActive(true);

        // Relies on the table object being named "Table_" plus Index, for example "Table_2".
        var game = GameObject.Find("Table_" + Index);
        var table = game.GetComponent<TableController>();
        // Drawing last among its siblings puts this table in front of the other tables.
        game.transform.SetAsLastSibling();
        table.CheckStatus();

        Singleton<GlobalVars>.Instance.CurrentTable = Index;

        SetActive();
        clientManager.DisableTableRendering(Index);
        clientManager.ActivateTableRendering(Index);
    }

    /// <summary>
    /// Applies the highlight after a 0.1-second delay.
    /// </summary>
    public void InvokeActive()
    {
        Invoke("SetActive", 0.1f);
    }

    /// <summary>
    /// Resets every link first, then copies the lobby button's colours, changing only the normal
    /// colour.
    /// </summary>
    public void SetActive()
    {
        clientManager.SetTableLinksInactive();
        ColorBlock block = clientManager.LobbyButton.colors;
        block.normalColor = ActiveColor;
        ButtonComponent.colors = block;
    }
}
