/*
 * Shows one seat of a poker table: name, chip stack, bet, hole cards and an action countdown, and
 * handles its buy-in and timebank buttons. Chip and bet amounts live only as label text, written
 * rounded to two decimals and parsed back on each read or change. StartTimer starts the countdown
 * that Update runs each frame; PauseTimer freezes it, ActivateTimebank extends it and StopTimer
 * ends it.
 */
using System;
using System.Collections;
using Lidgren.Network;
using UnityEngine;
using UnityEngine.UI;

public class SeatController : MonoBehaviour
{
    public int Index;
    public TableController Table;
    public ClientManager ClientManager;

    public GameObject PlayerName;
    public GameObject Chips;
    public GameObject PlayerBet;
    public GameObject BetPosition;
    public GameObject CoinPosition;
    public GameObject Cards;
    public GameObject BuyinButton;
    public GameObject TimebankButton;
    public GameObject SittingOutImage;
    public Text Bet;
    public Text TimerText;
    public Image BadConnectionImage;
    public Image[] CardImages;
    public MessageBox MessageBox;

    public bool Playing;
    public bool Disconnected;
    public bool PlayActionAnimation;
    public int Timebank;

    private float timeLeft;
    private bool timerRunning;
    private bool timerPaused;

    public string PlayerNameString
    {
        get { return PlayerName.GetComponent<Text>().text; }
        set { PlayerName.GetComponent<Text>().text = value; }
    }

    private void Start()
    {
        // A ClientManager set in the Inspector is kept; otherwise it is taken from the object
        // named GameManager, which must then exist.
        if (ClientManager == null)
        {
            ClientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();
        }

        BuyinButton.GetComponent<Button>().onClick.AddListener(OnBuyinButtonClick);
        TimebankButton.GetComponent<Button>().onClick.AddListener(OnTimebankButtonClick);
    }

    private void Update()
    {
        // The seat to act shows its countdown until the timer stops.
        TimerText.gameObject.SetActive(PlayActionAnimation);

        if (timerRunning && !timerPaused)
        {
            // Clamped at zero so the label never goes negative; it shows whole seconds rounded up,
            // so 3.2 seconds left reads 4 and only exactly 0 reads 0.
            timeLeft = Math.Max(0, timeLeft - Time.deltaTime);
            TimerText.text = Math.Ceiling(timeLeft).ToString();
        }
    }

    private void OnBuyinButtonClick()
    {
        ClientManager.SoundManager.PlaySound("tick");
        // The seat's Index goes to the prompt with BuyinToTable as the callback, the field starts
        // at the table's maximum buy-in, and the yes/no prompt is hidden so the two never show at
        // once.
        ClientManager.buyinPrompt.Display("Choose how many chips you want to buy in with (min " + Table.MinBuyin + ", max " + Table.MaxBuyin + ")", ClientManager.BuyinToTable, null, Index);
        ClientManager.buyinPrompt.input.text = Table.MaxBuyin.ToString();
        ClientManager.buyinPrompt.SetBalance(ClientManager.PlayerCreditsText.text);
        ClientManager.yesNoPrompt.gameObject.SetActive(false);
    }

    private void OnTimebankButtonClick()
    {
        ClientManager.SoundManager.PlaySound("tick");

        NetClient client = ClientManager.Client.NetClient;
        NetOutgoingMessage om = client.CreateMessage();
        // The request is the TIMEBANK byte followed by this table's TableIndex, sent reliable and
        // ordered.
        om.Write((byte)PacketTypes.TIMEBANK);
        om.Write(Table.TableIndex);
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    public void SetPlayerName(string name)
    {
        PlayerNameString = name;
    }

    public float GetChips()
    {
        return ReadAmount(Chips.GetComponent<Text>().text);
    }

    public void SetChips(float chips)
    {
        Chips.SetActive(true);
        // Rounded to two decimals before display, so 12.3456 shows as 12.35; the stack label is
        // also made visible.
        Chips.GetComponent<Text>().text = Math.Round(chips, 2).ToString();
    }

    public void IncreaseChips(float chips)
    {
        // Read, add and write back through the label: a seat showing 10 given 2.5 shows 12.5.
        SetChips(GetChips() + chips);
    }

    public void ReduceChips(float chips)
    {
        SetChips(GetChips() - chips);
    }

    public void IncreaseChipsAfterDelay(float delay, float chips)
    {
        // The chips are added after delay seconds; if this object is deactivated or destroyed
        // first, the coroutine stops and they are never added.
        StartCoroutine(IncreaseChipsDelay(delay, chips));
    }

    private IEnumerator IncreaseChipsDelay(float delay, float chips)
    {
        yield return new WaitForSeconds(delay);
        IncreaseChips(chips);
    }

    public float GetBet()
    {
        return ReadAmount(Bet.text);
    }

    /// <summary>
    /// Sets the seat's whole bet for the street; chips are set separately.
    /// </summary>
    public void SetBet(float bet)
    {
        Bet.text = Math.Round(bet, 2).ToString();
        // The bet marker is hidden for 0 or any amount up to 0.001.
        PlayerBet.SetActive(bet > 0.001f);
    }

    public void RaiseBet(float bet)
    {
        // Takes the new total, not an increment: after SetBet(2), RaiseBet(6) shows 6.
        SetBet(bet);
    }

    private static float ReadAmount(string text)
    {
        // An empty label counts as 0; any other text must parse as a float, or float.Parse throws.
        return text == string.Empty ? 0 : float.Parse(text);
    }

    /// <summary>
    /// Shows card backs, as many as the rules deal.
    /// </summary>
    public void DealCards(Rules rules)
    {
        // Holdem gives 2, Omaha4 gives 4 and every other value 5; with six images, Omaha5 shows
        // the first five backs and hides the sixth.
        int count = rules == Rules.Holdem ? 2 : rules == Rules.Omaha4 ? 4 : 5;

        for (int i = 0; i < CardImages.Length; i++)
        {
            CardImages[i].sprite = ClientManager.CardBack;
            CardImages[i].gameObject.SetActive(i < count);
        }

        Cards.SetActive(true);
    }

    public void SetCardsHoldem(string card1, string card2, bool show = false)
    {
        SetCards(show, card1, card2);
    }

    public void SetCardsOmaha4(string card1, string card2, string card3, string card4, bool show = false)
    {
        SetCards(show, card1, card2, card3, card4);
    }

    public void SetCardsOmaha5(string card1, string card2, string card3, string card4, string card5, bool show = false)
    {
        SetCards(show, card1, card2, card3, card4, card5);
    }

    /// <summary>
    /// Turns the cards face up; show also brings back cards that were folded away.
    /// </summary>
    private void SetCards(bool show, params string[] cards)
    {
        for (int i = 0; i < cards.Length; i++)
        {
            Texture2D texture = (Texture2D)Resources.Load("Cards/" + cards[i]);
            CardImages[i].sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            CardImages[i].gameObject.SetActive(true);
        }

        // Without show the container keeps its state, so cards set after FoldCards stay hidden
        // until shown.
        if (show)
        {
            Cards.SetActive(true);
        }
    }

    public void FoldCards()
    {
        // Only the container is hidden; the card sprites stay in place, and Playing turns false.
        Cards.SetActive(false);
        Playing = false;
    }

    public void SetSittingOut(bool sittingOut)
    {
        SittingOutImage.SetActive(sittingOut);
    }

    public void SetImagesEnabled(bool enabled)
    {
        foreach (Image image in GetComponentsInChildren<Image>(true))
        {
            image.enabled = enabled;
        }
    }

    public void StartTimer(int time)
    {
        timeLeft = time;
        timerRunning = true;
        timerPaused = false;
        PlayActionAnimation = true;
        TimerText.text = time.ToString();
    }

    public void StopTimer()
    {
        // timeLeft and the label keep their last values; the next Update hides the label because
        // PlayActionAnimation is now false.
        timerRunning = false;
        PlayActionAnimation = false;
        TimebankButton.SetActive(false);
    }

    public void PauseTimer()
    {
        timerPaused = true;
    }

    public void UnpauseTimer()
    {
        timerPaused = false;
    }

    public void SetTimebank(int timebank)
    {
        Timebank = timebank;
    }

    /// <summary>
    /// Adds the seat's timebank to the running turn, once.
    /// </summary>
    public void ActivateTimebank()
    {
        // With 4.5 seconds left and a timebank of 30, timeLeft becomes 34.5, shown as 35; a second
        // call adds 0 because the bank is emptied.
        timeLeft += Timebank;
        Timebank = 0;
        TimebankButton.SetActive(false);
    }
}
