/*
 * Yes/No prompt that stores the callbacks given to Display and calls one of them when its button
 * is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0219
public class PromptController : MonoBehaviour
{
    /// <summary>
    /// Called with the parsed input and the stored index, or with (0, 0) when the prompt has no
    /// input field.
    /// </summary>
    private System.Action<float, int> YesButtonFunction { get; set; }
    private System.Action<float, int> NoButtonFunction { get; set; }
    public Text text;
    public Text balanceText;
    public InputField input;
    private int index;
    private ClientManager clientManager;

    private void Start()
    {
        clientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();
    }

    public void Display(string text, System.Action<float, int> yesButtonFunction, System.Action<float, int> noButtonFunction = null, int index = 0)
    {        
        gameObject.SetActive(true);
        this.text.text = text;
        YesButtonFunction = yesButtonFunction;
        NoButtonFunction = noButtonFunction;
        // Passed to the Yes callback alongside the entered number.
        this.index = index;
    }

    public void SetBalance(string balance)
    {
        balanceText.text = "Your balance: <color=\"#ABD32FFF\">" + balance + "</color>";
    }

    public void YesButton()
    {
        clientManager.SoundManager.PlaySound("tick");  
        // With an input field, the prompt stays open after Yes, and an empty field does nothing.
        if (input != null)
        {
            if (input.text != string.Empty)
            {
                // Text that fails float.Parse, and any exception from the callback, is discarded
                // without feedback.
                try
                {
                    YesButtonFunction(float.Parse(input.text), index);
                }
                catch
                {
                }
            }
        }
        else
        {
            if (YesButtonFunction != null)
            {
                YesButtonFunction(0, 0);                
            }

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// No closes the prompt even when no callback was given.
    /// </summary>
    public void NoButton()
    {
        clientManager.SoundManager.PlaySound("tick");
        if (NoButtonFunction != null)
        {
            NoButtonFunction(0, 0);
        }
        gameObject.SetActive(false);
    }
}
