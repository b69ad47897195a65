/*
 * Turns a hand history list entry into a button. When the entry is flagged active, a click marks
 * it as the only selected entry among its siblings and rebuilds the table's detail panel from its
 * hand events. Events without a hand are appended as timestamped text to one shared text field.
 * Events with a hand become instantiated card rows, with card images loaded from Resources by card
 * code. Start must run before any click, since it wires the button and hides the indicator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HandHistoryController : MonoBehaviour
{
    private const string CARDS_FOLDER = "Cards";
    public TableController TableController;

    public GameObject HandEvent;
    public GameObject ActiveIndicator;
    public Text IDText;
    public Text TitleText;
    public Text DateText;
    public List<HandEvent> HandEvents = new List<HandEvent>();
    public GameObject CardsHolder;
    public GameObject CardsHolder2;
    public Image[] Cards;
    public Image[] Cards2;
    public bool IsActive;

    private void Start()
    {
        Button btn = GetComponent<Button>();
        btn.onClick.AddListener(() => OnClick());
        ActiveIndicator.SetActive(false);
    }

    private void OnClick()
    {
        // Clicks do nothing unless IsActive is set, and in that case no sibling marker changes
        // either.
        if(IsActive == true)
        {
            // Clearing every indicator first, this one included, and then showing this one leaves
            // exactly one entry marked.
            ChangeActiveMarker();
            ActiveIndicator.SetActive(true);

            Text tableHandEventTitle = TableController.SelectedHandEventTitle;
            Text tableHandEventText = TableController.SelectedHandEventText;
            GameObject handHistoryRightContent = TableController.HandHistoryRightContent;

            tableHandEventTitle.text = IDText.text + " Table ID #" + TableController.TableIndex;
            tableHandEventText.text = string.Empty;

            // Children whose name contains "Selected" are kept. All other rows left from an
            // earlier click are destroyed.
            foreach(Transform child in TableController.HandHistoryRightContent.transform)
            {
                if(!child.name.Contains("Selected"))
                {
                    Destroy(child.gameObject);
                }
            }

            foreach(var e in HandEvents)
            {
                if(e.Hand == null)
                {
                    tableHandEventText.text += "<color=#008080ff>" + e.GameTime.ToShortTimeString() + "</color>\n";
                    tableHandEventText.text += "<b>" + e.Issuer.ToUpper() + ":</b> ";
                    tableHandEventText.text += e.Event + "\n";
                }
                else
                {
                    GameObject ev = Instantiate(TableController.HandEvent);
                    HandEventController eventController = ev.GetComponent<HandEventController>();

                    // The count defaults to 2 for any rule other than Omaha4 or Omaha5, which also
                    // reveal the extra slots 2–3 or 2–4.
                    int cardCnt = 2;

                    if(TableController.Rules == Rules.Omaha4)
                    {
                        cardCnt = 4;
                        eventController.Cards[2].gameObject.SetActive(true);
                        eventController.Cards[3].gameObject.SetActive(true);
                    }
                    else if(TableController.Rules == Rules.Omaha5)
                    {
                        cardCnt = 5;
                        eventController.Cards[2].gameObject.SetActive(true);
                        eventController.Cards[3].gameObject.SetActive(true);
                        eventController.Cards[4].gameObject.SetActive(true);
                    }

                    string[] cardsString = new string[cardCnt];
                    // Split replaces the sized array, so the loop follows the token count instead
                    // of cardCnt. For example, "Ah  Kd" gives "Ah", "", "Kd", which fills slots 0
                    // and 2.
                    cardsString = e.Hand.Split(' ');

                    for(int i = 0;i < cardsString.Length;++i)
                    {
                        if(cardsString[i] != string.Empty)
                        {
                            LoadCardImage(e, i, eventController, cardsString);
                        }
                    }

                    eventController.Description.text = "<b>" + e.Issuer.ToUpper() + ":</b> ";
                    eventController.Description.text += e.Event;
                    ev.transform.SetParent(TableController.HandHistoryRightContent.transform);
                    // Index 1 places each new row right after the first child, so later events end
                    // up above earlier ones.
                    ev.transform.SetSiblingIndex(1);
                    ev.transform.localScale = Vector3.one;
                }
            }
        }
    }

    private void LoadCardImage(HandEvent e, int i, HandEventController controller, string[] cardString)
    {
        cardString[i] = cardString[i].Replace("T", "10"); //Because in simulator we have a ten but as T but the path contains pictures with 10

        // The replacement also rewrites the caller's array entry; for example, "Th" loads
        // Cards/10h as a full-texture sprite with a centred pivot.
        Texture2D texture = (Texture2D)Resources.Load(CARDS_FOLDER + "/" + cardString[i]);
        controller.Cards[i].sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
    private void ChangeActiveMarker()
    {
        // Searching from the parent covers this entry, its siblings and any deeper descendants.
        HandHistoryController[] controllers = transform.parent.GetComponentsInChildren<HandHistoryController>();
        foreach (var c in controllers)
        {
            c.ActiveIndicator.SetActive(false);
        }
    }
}
