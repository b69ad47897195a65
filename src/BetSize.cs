using UnityEngine;

/// <summary>
/// Runs in the editor as well, so the width follows the bet label there too.
/// </summary>
[ExecuteInEditMode]
public class BetSize : MonoBehaviour {
	public RectTransform Bet;

	private RectTransform rectTransform;

	// Use this for initialization
	private void Start () {
		rectTransform = GetComponent<RectTransform>();
	}

	// Update is called once per frame
	private void Update () {
		// Width is 110 plus the bet label's width: a 40-wide bet gives 150.
		rectTransform.sizeDelta = new Vector2(110 + Bet.rect.width, rectTransform.sizeDelta.y);
	}
}
