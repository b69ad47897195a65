/*
 * Drives one clickable table row in a table list and keeps a single highlighted selection across
 * rows. A click finds the previously selected row by its GameObject name and restores its colours.
 * It then stores this table's details in the GlobalVars singleton, labels and enables the
 * go-to-table button, and turns its own text white.
 */
using Lidgren.Network;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class TableEntryController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public int Index;
	public int ActivePlayers;
	public int MaxPlayers;
	public bool PasswordProtected;

	public Text Name;
	public Text Stakes;
	public Text Limit;
	public Text Players;
	public Image Lock;

	private ClientManager clientManager;
	private NetClient client;
	private Button buttonComponent;
	/// <summary>
	/// Only SetInactive clears this, and ResetColor checks it so faded rows keep their faded
	/// colours.
	/// </summary>
	private bool active = true;

	// Use this for initialization
	void Start () {
		buttonComponent = GetComponent<Button>();
		buttonComponent.onClick.AddListener(() => {
			OnClick();
		});

		// Entries made inactive stay unclickable.
		if (!active) buttonComponent.interactable = false;

		client = GameObject.Find("Client").GetComponent<Client>().NetClient;
		clientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();

		// Other rows find this one by this name in OnClick, so each Index must be unique in the
		// list.
		name = "TableEntryLink_" + Index;

		if (!PasswordProtected) Lock.gameObject.SetActive(false);
	}

	public void OnClick() {
		// If no object has that name, Find returns null and no row is reset.
		GameObject go = GameObject.Find("TableEntryLink_" + Singleton<GlobalVars>.Instance.SelectedTable);
		if (go != null) go.GetComponent<TableEntryController>().ResetColor();

		Singleton<GlobalVars>.Instance.SelectedTable = Index;
		Singleton<GlobalVars>.Instance.SelectedTableMaxUsers = MaxPlayers;
		Singleton<GlobalVars>.Instance.SelectedTableName = Name.text;
		Singleton<GlobalVars>.Instance.SelectedTableHasPassword = PasswordProtected;

		// For example, a table named "Main" gives GO TO TABLE "MAIN".
		clientManager.GoToTableButtonText.text = "GO TO TABLE \"" + Name.text.ToUpper() + "\"";
		clientManager.GoToTableButton.interactable = true;

		TextHover();
	}

	public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) {
	}
	public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) {
	}

	public void ResetColor() {
		if (!active) return;

		Color newColor = new Color(0.647f, 0.666f, 0.67f);

		Name.color = newColor;
		Stakes.color = newColor;
		Limit.color = newColor;
		Lock.color = newColor;
		
		// Only the exact texts "2/2" and "5/5" count as full and get red; any other text, such as
		// "4/5", gets green.
		if (Players.text == "2/2" || Players.text == "5/5") Players.color = new Color(0.611f, 0.098f, 0.094f);
		else Players.color = new Color(0.439f, 0.541f, 0.168f);
	}

	public void SetInactive() {
		Color newColor = new Color(0.647f, 0.666f, 0.67f, 0.4f);

		Name.color = newColor;
		Stakes.color = newColor;
		Limit.color = newColor;
		Lock.color = newColor;

		if (Players.text == "2/2" || Players.text == "5/5") Players.color = new Color(0.611f, 0.098f, 0.094f, 0.4f);
		else Players.color = new Color(0.439f, 0.541f, 0.168f, 0.4f);

		GetComponent<Button>().interactable = false;
		// Done after the recolouring so a later ResetColor returns early and keeps the 0.4 alpha.
		active = false;
	}

	public void TextHover() {
		Name.color = Color.white;
		Stakes.color = Color.white;
		Limit.color = Color.white;
		Lock.color = Color.white;

		if (Players.text == "2/2" || Players.text == "5/5") Players.color = new Color(0.713f, 0.133f, 0.129f);
		else Players.color = new Color(0.67f, 0.827f, 0.184f);
	}
}
