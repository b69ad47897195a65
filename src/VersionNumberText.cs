/*
 * Shows the application's version in a UI Text at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumberText : MonoBehaviour
{
    public Text Text;

    private void Start()
    {
        Text.text = "Version: " + Application.version;
    }
}
