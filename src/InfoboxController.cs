/*
 * Shows a colored message panel: Display activates it, sets the body text, and picks a title and
 * background color by message kind. Update resizes the panel every frame to fit its content.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoboxController : MonoBehaviour {

    public Text Title;
    public Text Content;

    public void Display(InfoboxType type, string content)
    {
        gameObject.SetActive(true);
        this.Content.text = content;

        // A type not listed here leaves the previous title and color in place.
        switch (type)
        {
            case InfoboxType.Success:
                Title.text = "SUCCESS!";
                GetComponent<Image>().color = new Color(0.717f, 0.898f, 0.094f);
                break;
            case InfoboxType.Error:
                Title.text = "ERROR!";
                GetComponent<Image>().color = new Color(0.972f, 0.235f, 0.207f);
                break;
            case InfoboxType.Information:
                Title.text = "INFORMATION!";
                GetComponent<Image>().color = new Color(0.07f, 0.623f, 0.866f);
                break;
        }
    }

	// Use this for initialization
	void Start () {
        gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
    {
        RectTransform t = GetComponent<RectTransform>();
        // The width is kept and the height becomes the content height plus 110, so 200-high
        // content gives a 310-high panel.
        t.sizeDelta = new Vector2(t.rect.width, Content.rectTransform.rect.height + 110);
	}
}
