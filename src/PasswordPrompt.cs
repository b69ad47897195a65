/*
 * Shows a modal prompt with a message and keeps the caller's callbacks until a button is pressed.
 * The yes button passes the input field's text to its callback, or an empty string when there is
 * no input field. The prompt hides itself on Start, so it begins hidden until Display is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PasswordPrompt : MonoBehaviour {
	public Text text;
	public InputField input;
	public InfoboxController infoBox;

	private ClientManager clientManager;

	private void Start () {
		clientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();

		gameObject.SetActive(false);
	}

	private System.Action<string> YesButtonFunction { get; set; }
	private System.Action<string> NoButtonFunction { get; set; }

	public void Display(string text, System.Action<string> yesButtonFunction, System.Action<string> noButtonFunction = null) {
		infoBox.gameObject.SetActive(false);
		this.gameObject.SetActive(true);
		this.text.text = text;
		YesButtonFunction = yesButtonFunction;
		NoButtonFunction = noButtonFunction;
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void YesButton() {
		clientManager.SoundManager.PlaySound("tick");

		if (input != null) {
			// With an input field the prompt stays open, so the callback must call Hide. Any
			// exception from the callback, including when none was set, is discarded.
			try {
				YesButtonFunction(input.text);
			} catch { }
		} else {
			if (YesButtonFunction != null) YesButtonFunction(string.Empty);
			gameObject.SetActive(false);
		}
	}
	public void NoButton() {
		clientManager.SoundManager.PlaySound("tick");

		if (NoButtonFunction != null) NoButtonFunction(string.Empty);
		gameObject.SetActive(false);
	}
}
