using UnityEngine;
using UnityEngine.UI;

public class ChatController : MonoBehaviour
{
    public Image ViewportImage;
    public Text Content;

    public void AddMessage(string text, bool isSystem)
    {
        // Messages from the table itself are greyed, players' lines stay plain.
        if (isSystem)
        {
            text = "<color=#a5aaab>" + text + "</color>";
        }

        if (Content.text != string.Empty)
        {
            Content.text += "\n";
        }

        Content.text += text;
    }
}
