/*
 * Holds the card images and description text for one hand-history entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandEventController : MonoBehaviour
{
    public Image[] Cards;
    public Text Description;

    void Start()
    {
    }
}
