/*
 * Shows text on a background Image with a half-second fade in, then fades both out after a given
 * duration.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0219
public class MessageBox : MonoBehaviour
{
    public Text Text;

    private Image background;

    private bool fading = false;

    private void Start()
    {
        background = GetComponent<Image>();
    }

    public void Display(string text, float duration)
    {
        // Stops any pending fade-out so a new message stays for its own full duration.
        CancelInvoke("Fade");

        // Start runs only once the object is first active, so the Image is also looked up here
        // when Display is called earlier.
        if (background == null)
        {
            background = GetComponent<Image>();
        }

        gameObject.SetActive(true);
        // Alpha starts near zero so the cross-fade up to 1 is visible.
        Text.canvasRenderer.SetAlpha(0.01f);
        Text.CrossFadeAlpha(1, 0.5f, false);
        background.canvasRenderer.SetAlpha(0.01f);
        background.CrossFadeAlpha(1, 0.5f, false);

        Text.text = text;

        Invoke("Fade", duration);
    }

    /// <summary>
    /// Lowers alpha only; the object stays active.
    /// </summary>
    void Fade()
    {       
        Text.CrossFadeAlpha(0f, 0.5f, false);
        background.CrossFadeAlpha(0f, 0.5f, false);
    }     
}
