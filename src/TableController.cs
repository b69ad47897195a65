/*
 * Drives the client-side view of one poker table in Unity. It wires the buttons, toggles, slider
 * and chat controls to handlers, and sends player actions and option toggles to the server as
 * Lidgren messages that start with a packet-type byte and TableIndex. It also animates community
 * cards, bet chips and pots. Init must run first: it registers the listeners, finds ClientManager
 * on the "GameManager" object and fills the two card-image lists before calling ResetTable. The
 * dealing coroutines share dealtCards, CancelAnimations and the coroutines list, and MoveSeats and
 * ResetSeats rotate the five seat layouts and undo the rotation using the seatsMoved count.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Concurrent;
using System;
using Lidgren.Network;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects child objects named Player1 to Player5, each with children CoinPosition, PlayerBet and
/// PlayerBetPos, because MoveSeats and ResetSeats look them up by these exact names on every step.
/// </summary>
public class TableController : MonoBehaviour {

    [Header("Main")]
    public int TableIndex;
    /// <summary>
    /// Sent after TableIndex with fold, check, call, raise and bet, so each action is tied to the
    /// hand it was made in.
    /// </summary>
    public int HandID;
    /// <summary>
    /// Read by ResetTable(true): seat buy-in buttons come back only while this is false, so a
    /// seated player is not offered a second seat.
    /// </summary>
    public bool IsSeated = false;
    /// <summary>
    /// When true and a seat is held, CheckStatus opens the buy-in prompt asking for a refill.
    /// </summary>
    public bool OutOfChips = false;
    /// <summary>
    /// When true, the fold button asks for confirmation first. SetActionButtonsActive(false) clears
    /// it.
    /// </summary>
    public bool CanCheck = false;
    public bool CanLeave = true;
    public string TableName;
    public Rules Rules;
    /// <summary>
    /// Read by the max-bet shortcut, where PotLimit caps the slider at TotalPot. SetRules assigns
    /// it from a raw byte.
    /// </summary>
    public Limit Limit;
    /// <summary>
    /// -1 means no seat is held, and CheckStatus tests for that value. Otherwise it indexes Seats
    /// in every bet, refill and slider handler.
    /// </summary>
    public int SeatIndex = -1;

    /// <summary>
    /// Selects which board slots the dealing coroutines fill. SafetyStateCheck skips its check in
    /// Pause and Showdown.
    /// </summary>
    public TableState TableState;

    public Button FoldButton;
    public Button CheckButton;
    public Button CallButton;
    public Button RaiseButton;
    public Button BetButton;

    public Button MinBetButton;
    public Button ThreeBetButton;
    public Button PotBetButton;
    public Button MaxBetButton;
    public InputField BetInput;
    public Slider BetSlider;
    /// <summary>
    /// Resources path prefix. A card named X is loaded from CARDS_FOLDER + "/" + X, so names passed
    /// in must match texture asset names exactly.
    /// </summary>
    const string CARDS_FOLDER = "Cards/Community";

    /// <summary>
    /// PotObjects and PotTexts are parallel by pot index. SetPots and CombinePotAnimation index
    /// both with the same i, so each must be at least as long as any pots list received.
    /// </summary>
    public GameObject[] PotObjects;
    public Text[] PotTexts;
    public GameObject InfoTextBackground;
    public Text InfoText;
    public Text TableNameText;
    
    public Toggle RunItTwiceToggle;
    public Button RunItTwiceButton;
    public Toggle SitOutToggle;
    public Button SitOutButton;
    public Toggle ShowHandToggle;
    public Button ShowHandButton;
    public Toggle PostBigBlindToggle;
    public Button PostBigBlindButton;
    public Toggle FoldCheckToggle;
    public Button FoldCheckButton;
    /// <summary>
    /// Container of the four bet shortcut buttons. It is shown and hidden together with the bet
    /// input and slider.
    /// </summary>
    public GameObject BetShortcuts;

    public Button ExitButton;
    public Button RefillButton;
    public Button TipButton;

    public Button CloseHandHistoryButton;

    public Button SendChatButton;
    public Button ChatToggleButton;
    public InputField ChatInputField;
    public ChatController ChatController;


    private ClientManager clientManager;

    public Image Card1Image;
    public Image Card2Image;
    public Image Card3Image;
    public Image Card4Image;
    public Image Card5Image;
    public Image Card1Image_2;
    public Image Card2Image_2;
    public Image Card3Image_2;
    public Image Card4Image_2;
    public Image Card5Image_2;
    /// <summary>
    /// Filled in Init in board order, so index i is the i-th card of the first board. CardImages_2
    /// holds the second board in the same order.
    /// </summary>
    List<Image> CardImages = new List<Image>();
    List<Image> CardImages_2 = new List<Image>();
    /// <summary>
    /// Ten targets: 0 to 4 are the first board and 5 to 9 the second. Slots 0 and 5 are also the
    /// start points from which TableCardAnimation slides cards.
    /// </summary>
    public RectTransform[] CardPositions;

    public SeatController[] Seats;

    public GameObject DealerCoin;

	// Hand history
	public GameObject HandHistoryWindow;
	/// <summary>
	/// RequestHandhistory destroys every child of the left content before the window opens, so
	/// entries from an earlier request never pile up.
	/// </summary>
	public GameObject HandHistoryLeftContent;
	public GameObject HandHistoryRightContent;
	public GameObject HandEvent;
	public Text SelectedHandEventTitle;
	public Text SelectedHandEventText;
	public Text TableIDText;
	public Text HandIDText;

    /// <summary>
    /// After MoveSeats rotates the layout, DealerCoin is placed at this seat's CoinPosition.
    /// </summary>
    public int DealerIndex;
    public int SmallBlindIndex;
    public int BigBlindIndex;

    public double Pot = 0;
    /// <summary>
    /// HighestBet and ValidRaise feed the min-bet shortcut: the minimum total is twice the highest
    /// bet less ValidRaise.
    /// </summary>
    public double HighestBet = 0;
    public double ValidRaise = 0;
    /// <summary>
    /// Base for the half-pot and three-quarter-pot shortcuts, and the cap of the max shortcut under
    /// pot limit.
    /// </summary>
    public double TotalPot = 0;
    public double MinBuyin = 0;
    /// <summary>
    /// Upper limit for refills. The refill prompt and CheckStatus prefill MaxBuyin minus the seat's
    /// chips.
    /// </summary>
    public double MaxBuyin = 0;
    public double SmallBlind = 0;
    public double BigBlind = 0;

    /// <summary>
    /// Set by SetTableCards. The staggered DealTableCards coroutine tests it before every card and
    /// stops, so a direct placement is not overwritten by a late animation.
    /// </summary>
    public bool CancelAnimations = false;
    bool combiningPot = false;
    public bool RoundAction = false;

    /// <summary>
    /// Set by MoveSeats so that a running CombinePotAnimation leaves its movement loop early.
    /// CombinePotAnimation clears it again when it finishes.
    /// </summary>
    bool moveSeats = false;
    /// <summary>
    /// Main camera pixel width, used as pixels per second in MoveTowards, so a card or chip travels
    /// at most one screen width per second. For example, at 1920 px a 0.5 s animation moves at most
    /// 960 px.
    /// </summary>
    int animationSpeed;

    /// <summary>
    /// ResetTable destroys and clears these. Entries already destroyed elsewhere compare equal to
    /// null in Unity and are skipped.
    /// </summary>
    public List<GameObject> TempPotObjects = new List<GameObject>();

    /// <summary>
    /// Seconds accumulated by Update toward interpolationPeriod.
    /// </summary>
    float time = 0;

    public Image BackgroundImage;
    public Image TableImage;
    public Image DealerImage;

    /// <summary>
    /// Must run once before any other call. Most handlers rely on clientManager and the card lists,
    /// which are set only here.
    /// </summary>
    public void Init() {
        // Captured once, so a later change of window width does not change animation speed.
        animationSpeed = Camera.main.pixelWidth;
        ExitButton.onClick.AddListener(() => OnExitButtonClick());
        RefillButton.onClick.AddListener(() => OnRefillButtonClick());
        TipButton.onClick.AddListener(() => OnTipButtonClick());
        SendChatButton.onClick.AddListener(() => OnSendChatButtonClick());

        FoldButton.onClick.AddListener(() => OnFoldButtonClick());
        CheckButton.onClick.AddListener(() => OnCheckButtonClick());
        CallButton.onClick.AddListener(() => OnCallButtonClick());
        RaiseButton.onClick.AddListener(() => OnRaiseButtonClick());
        BetButton.onClick.AddListener(() => OnBetButtonClick());
        MinBetButton.onClick.AddListener(() => OnMinBetButtonClick());
        ThreeBetButton.onClick.AddListener(() => OnThreeBetButtonClick());
        PotBetButton.onClick.AddListener(() => OnPotBetButtonClick());
        MaxBetButton.onClick.AddListener(() => OnMaxBetButtonClick());

        ChatToggleButton.onClick.AddListener(() => OnChatToggleButtonClick());

        CloseHandHistoryButton.onClick.AddListener(() => CloseHandHistory());
        // The slider and input listeners ignore the value passed in and read BetSlider and
        // BetInput directly.
        BetSlider.onValueChanged.AddListener((float a) => OnBetSliderChange());
        BetInput.onEndEdit.AddListener((string a) => OnBetInputEdit(BetInput));

        // Every action button, the bet input, the slider and the shortcuts start hidden until the
        // server offers a turn.
        SetActionButtonsActive(false);
        // Each option is a Toggle that only shows state, paired with a Button that sends the
        // request. Both start hidden and the toggles start off.
        RunItTwiceToggle.gameObject.SetActive(false);
        RunItTwiceToggle.isOn = false;
        RunItTwiceButton.onClick.AddListener(() => ToggleRIT());
        RunItTwiceButton.gameObject.SetActive(false);

        SitOutToggle.gameObject.SetActive(false);
        SitOutToggle.isOn = false;
        SitOutButton.onClick.AddListener(() => ToggleSitOut());
        SitOutButton.gameObject.SetActive(false);

        ShowHandToggle.gameObject.SetActive(false);
        ShowHandToggle.isOn = false;
        ShowHandButton.onClick.AddListener(() => ToggleShowHand());
        ShowHandButton.gameObject.SetActive(false);

        PostBigBlindToggle.gameObject.SetActive(false);
        PostBigBlindToggle.isOn = false;
        PostBigBlindButton.onClick.AddListener(() => TogglePostBigBlind());
        PostBigBlindButton.gameObject.SetActive(false);

        FoldCheckToggle.gameObject.SetActive(false);
        FoldCheckToggle.isOn = false;
        FoldCheckButton.onClick.AddListener(() => ToggleFoldCheck());
        FoldCheckButton.gameObject.SetActive(false);

        InfoTextBackground.SetActive(false);

        // Found by object name. If no "GameManager" object with a ClientManager exists, every
        // network handler below fails.
        clientManager = GameObject.Find("GameManager").GetComponent<ClientManager>();

        TipButton.interactable = false;

        RefillButton.gameObject.SetActive(false);

        PotObjectsSetActive(false);

        // The order of these adds defines the board index used in SetTableCards and
        // DealTableCardsDelay.
        CardImages.Add(Card1Image);
        CardImages.Add(Card2Image);
        CardImages.Add(Card3Image);
        CardImages.Add(Card4Image);
        CardImages.Add(Card5Image);

        CardImages_2.Add(Card1Image_2);
        CardImages_2.Add(Card2Image_2);
        CardImages_2.Add(Card3Image_2);
        CardImages_2.Add(Card4Image_2);
        CardImages_2.Add(Card5Image_2);

        // Passing false keeps seat names and sitting-out state, and returns all ten board images
        // to CardPositions hidden.
        ResetTable(false);
    }

    /// <summary>
    /// Forwards the flag to every seat in Seats.
    /// </summary>
    public void SetSeatImagesEnabled(bool enabled) {
        foreach (SeatController seat in Seats) {
            seat.SetImagesEnabled(enabled);
        }
    }

    /// <summary>
    /// DealTableCards, CombinePot and the card animations they start add their enumerators here, so
    /// ClearCoroutines can stop them all. PotDistributionAnimation and SetTableCards are started by
    /// callers and are not added here.
    /// </summary>
    public List<IEnumerator> coroutines = new List<IEnumerator>();

    /// <summary>
    /// Stops each recorded enumerator and then empties the list, so the next hand starts with an
    /// empty record.
    /// </summary>
    public void ClearCoroutines() {
        foreach (var item in coroutines) {
            StopCoroutine(item);
        }
        coroutines.Clear();
    }
    /// <summary>
    /// Unity calls this with false when the app resumes. A resync is then requested, because
    /// messages may have been missed while paused.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
        } else
        {
           RequestResync();
        }
    }
    /// <summary>
    /// Every interpolationPeriod seconds (2.5) it runs the state check and a hand-id poll, which is
    /// about every 150 frames at 60 fps. Resetting time to 0 drops any overshoot rather than
    /// carrying it forward.
    /// </summary>
    void Update() {
        time += Time.deltaTime;
        if (time >= interpolationPeriod) {
            time = 0;
            SafetyStateCheck();
            PollHandID();
        }
    }

    /// <summary>
    /// A seat marked Playing whose Cards object is inactive means the view has fallen out of step
    /// with the hand. The loop does not break, so two such seats send two resync requests in one
    /// check.
    /// </summary>
    void SafetyStateCheck() {
        if (TableState == TableState.Pause || TableState == TableState.Showdown) return;
        for (int i = 0; i < Seats.Length; i++) {
            if (Seats[i].Playing && !Seats[i].Cards.activeInHierarchy) {
                RequestResync();
            }
        }
    }
    /// <summary>
    /// Returns false for indexes outside Seats, including -1, instead of throwing.
    /// </summary>
    public bool HasCards(int index) {
        if (index > -1 && index < Seats.Length) {
            return Seats[index].Cards.activeInHierarchy;
        }
        return false;
    }
    /// <summary>
    /// Sent ReliableUnordered: delivery is guaranteed but the message may arrive out of order with
    /// other messages. The layout is the type byte followed by the int TableIndex.
    /// </summary>
    void PollHandID() {
        Debug.Log("Poll hand id");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.POLLHANDID);
        om.Write(TableIndex);
        client.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
    }
    /// <summary>
    /// Same layout as the poll but ReliableOrdered. Called on resume and by SafetyStateCheck.
    /// </summary>
    public void RequestResync() {
        Debug.Log("Send resync request");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.RESYNC);
        om.Write(TableIndex);
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        
    }
    /// <summary>
    /// Sends the opposite of the toggle's current isOn as the requested new value and leaves the
    /// toggle unchanged. For example, with the toggle off it writes true.
    /// </summary>
    void ToggleRIT() {
        
        Debug.Log("Toggle RIT");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.TOGGLERIT);
        om.Write(TableIndex);
        

        if (!RunItTwiceToggle.isOn) {
            om.Write(true);
        } else {
            om.Write(false);
        }

        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// Same pattern as ToggleRIT: type byte, TableIndex, then the inverse of SitOutToggle.isOn.
    /// </summary>
    void ToggleSitOut() {
        Debug.Log("Toggle Sitout");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.SITOUT);
        om.Write(TableIndex);
        if (!SitOutToggle.isOn) {
            om.Write(true);
        } else {
            om.Write(false);
        }
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// Requests the inverse of ShowHandToggle.isOn and does not change the toggle.
    /// </summary>
    void ToggleShowHand() {
        Debug.Log("Toggle Showhand");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.TOGGLESHOWHAND);
        om.Write(TableIndex);
        if (!ShowHandToggle.isOn) {
            om.Write(true);
        } else {
            om.Write(false);
        }
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// Requests the inverse of PostBigBlindToggle.isOn and does not change the toggle.
    /// </summary>
    void TogglePostBigBlind() {
        Debug.Log("Toggle post BB");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.TOGGLEPOSTBB);
        om.Write(TableIndex);
        if (!PostBigBlindToggle.isOn) {
            om.Write(true);
        } else {
            om.Write(false);
        }
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }
    /// <summary>
    /// Requests the inverse of FoldCheckToggle.isOn and does not change the toggle.
    /// </summary>
    void ToggleFoldCheck() {
        Debug.Log("Toggle fold/check");
        NetClient client = clientManager.Client.NetClient;

        NetOutgoingMessage om = client.CreateMessage();
        om.Write((byte) PacketTypes.TOGGLEFOLDCHECK);
        om.Write(TableIndex);
        if (!FoldCheckToggle.isOn) {
            om.Write(true);
        } else {
            om.Write(false);
        }
        client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Leaving goes through the yes/no prompt with CloseCurrentTable as its callback. The buy-in
    /// prompt is hidden so that two prompts are not open at once.
    /// </summary>
    void OnExitButtonClick() {
        clientManager.SoundManager.PlaySound("tick");
        clientManager.yesNoPrompt.Display("Are you sure you want to leave this table?", clientManager.CloseCurrentTable);
        clientManager.buyinPrompt.gameObject.SetActive(false);
    }
    /// <summary>
    /// Opens only when the seat is below MaxBuyin, and prefills the gap rounded to 2 decimals. For
    /// example, MaxBuyin 100 with 62.5 chips gives 37.5. The yes/no prompt is hidden for the same
    /// reason the exit handler hides the buy-in prompt.
    /// </summary>
    void OnRefillButtonClick() {
        clientManager.SoundManager.PlaySound("tick");
        float chips = Seats[SeatIndex].GetChips();
        if (chips < MaxBuyin) {
            float diff = (float)Math.Round(MaxBuyin - chips, 2);
            clientManager.buyinPrompt.Display("Choose how many chips you want to add (max " + diff + ")", clientManager.RefillChips);
            clientManager.buyinPrompt.input.text = diff.ToString();
            clientManager.buyinPrompt.SetBalance(clientManager.PlayerCreditsText.text);
            clientManager.yesNoPrompt.gameObject.SetActive(false);
        }
    }
    void OnTipButtonClick() {
        clientManager.SoundManager.PlaySound("tick");
        clientManager.TipDealer(0, 0);
    }

    void CloseHandHistory() {
        HandHistoryWindow.SetActive(false);
    }

    /// <summary>
    /// Empty input sends nothing. Otherwise the text goes to the server and is echoed locally as
    /// the upper-cased account name, a colon and the text, and then the field is cleared.
    /// </summary>
    void OnSendChatButtonClick() {
        if (ChatInputField.text.Length > 0) {
            clientManager.SendChatMessage(ChatInputField.text, TableIndex);
            ChatController.AddMessage(GlobalVars.Instance.AccName.ToUpper() + ": " + ChatInputField.text, false);
            ChatInputField.text = String.Empty;
        }
    }

    /// <summary>
    /// When a free check is available, folding is confirmed through the yes/no prompt, which calls
    /// FoldCurrentHand. Otherwise it folds at once, passing zeros to fill the callback-shaped
    /// parameters.
    /// </summary>
    void OnFoldButtonClick() {
        if (CanCheck) {
            clientManager.yesNoPrompt.Display("You can check for free. Are you sure you wish to fold your cards?", FoldCurrentHand);
        }
        else {
            FoldCurrentHand(0, 0);
        }
    }
    /// <summary>
    /// Matches the prompt callback signature (float, int), and both arguments are ignored. Nothing
    /// is sent unless the client is Connected, so a click while disconnected does nothing.
    /// </summary>
    public void FoldCurrentHand(float f, int i) {
        NetClient client = clientManager.Client.NetClient;
        if (client.ConnectionStatus == NetConnectionStatus.Connected) {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)PacketTypes.FOLD);
            om.Write(TableIndex);
            om.Write(HandID);
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }
    /// <summary>
    /// Same layout as fold: type byte, TableIndex, HandID. It is sent only when Connected.
    /// </summary>
    void OnCheckButtonClick() {
        NetClient client = clientManager.Client.NetClient;
        if (client.ConnectionStatus == NetConnectionStatus.Connected) {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)PacketTypes.CHECK);
            om.Write(TableIndex);
            om.Write(HandID);
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// Sends CALL with no amount, and only when Connected.
    /// </summary>
    void OnCallButtonClick() {
        NetClient client = clientManager.Client.NetClient;
        if (client.ConnectionStatus == NetConnectionStatus.Connected) {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)PacketTypes.CALL);
            om.Write(TableIndex);
            om.Write(HandID);
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// BetInput holds the total wanted in front of the seat this round, so the message carries only
    /// the extra chips. For example, input 12.5 with 2 already bet sends 10.5. Both values are
    /// rounded to 2 decimals first.
    /// </summary>
    void OnRaiseButtonClick() {
        float amount = (float)Math.Round(float.Parse(BetInput.text), 2);
        float currentBet = (float)Math.Round(Seats[SeatIndex].GetBet(), 2);
        NetClient client = clientManager.Client.NetClient;
        if (client.ConnectionStatus == NetConnectionStatus.Connected) {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)PacketTypes.RAISE);
            om.Write(TableIndex);
            om.Write(HandID);
            om.Write((double)amount - currentBet);
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// Works like the raise handler but with packet type BET: the amount sent is the input total
    /// less the seat's current bet, both rounded to 2 decimals.
    /// </summary>
    void OnBetButtonClick() {

        float amount = (float)Math.Round(float.Parse(BetInput.text), 2);
        float currentBet = (float)Math.Round(Seats[SeatIndex].GetBet(), 2);
        
        NetClient client = clientManager.Client.NetClient;
        if (client.ConnectionStatus == NetConnectionStatus.Connected) {
            NetOutgoingMessage om = client.CreateMessage();
            om.Write((byte)PacketTypes.BET);
            om.Write(TableIndex);
            om.Write(HandID);
            om.Write((double)amount - currentBet);
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }
    /// <summary>
    /// The minimum total is twice HighestBet less ValidRaise, less the seat's own bet, capped at
    /// its chips. For example, HighestBet 4, ValidRaise 2 and own bet 1 give 8 - 2 - 1 = 5. Setting
    /// the slider fires OnBetSliderChange, which copies the value into BetInput.
    /// </summary>
    void OnMinBetButtonClick() {
        float currentChips = Seats[SeatIndex].GetChips();
        float minBet = (float)(HighestBet * 2 - ValidRaise) - Seats[SeatIndex].GetBet();
        if (minBet > currentChips) {
            BetSlider.value = currentChips;
        }
        else {
            BetSlider.value = minBet;
        }
    }
    /// <summary>
    /// Half of TotalPot, capped at the seat's chips. For example, TotalPot 30 gives 15.
    /// </summary>
    void OnThreeBetButtonClick() {
        float currentChips = Seats[SeatIndex].GetChips();
        if (TotalPot / 2 > currentChips) {
            BetSlider.value = currentChips;
        }
        else {
            BetSlider.value = (float)Math.Round(TotalPot / 2, 2);
        }
    }
    /// <summary>
    /// Three quarters of TotalPot, capped at the seat's chips. For example, TotalPot 30 gives 22.5.
    /// </summary>
    void OnPotBetButtonClick() {
        float currentChips = Seats[SeatIndex].GetChips();
        if (TotalPot * 0.75 > currentChips) {
            BetSlider.value = currentChips;
        }
        else {
            BetSlider.value = (float)Math.Round(TotalPot * 0.75, 2);
        }
    }
    /// <summary>
    /// The slider value is a total bet, so all-in is chips plus the current bet. For example, 50
    /// chips with 5 bet gives 55. Under pot limit the value is TotalPot unless TotalPot exceeds the
    /// chips alone. Unity also clamps the assignment to the slider's range.
    /// </summary>
    void OnMaxBetButtonClick() {
        float currentChips = Seats[SeatIndex].GetChips();
        float currentBet = Seats[SeatIndex].GetBet();
        if (Limit == Limit.PotLimit) {
            if (TotalPot > currentChips) {
                BetSlider.value = currentChips + currentBet;
            }
            else {
                BetSlider.value = (float)TotalPot;
            }
        } else {
            BetSlider.value = currentChips + currentBet;
        }
        
    }
    /// <summary>
    /// Hiding the chat widens the toggle to 220 px with the label "SHOW CHAT". Showing it narrows
    /// the toggle by aspect ratio: 16:9 (1.78) gives 120, 16:10 (1.6) gives 105, and 4:3 (1.33)
    /// gives 98. All widths use a 20 px left inset.
    /// </summary>
    void OnChatToggleButtonClick() {
        bool active = ChatController.gameObject.activeInHierarchy;
        if (active) {
            ChatController.gameObject.SetActive(false);
            ChatInputField.gameObject.SetActive(false);
            SendChatButton.gameObject.SetActive(false);
            ChatToggleButton.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 20, 220);
            ChatToggleButton.GetComponentInChildren<Text>().text = "SHOW CHAT";
        }
        else {
            ChatController.gameObject.SetActive(true);
            ChatInputField.gameObject.SetActive(true);
            SendChatButton.gameObject.SetActive(true);
            ChatToggleButton.GetComponentInChildren<Text>().text = "HIDE";
            if (Camera.main.aspect >= 1.7) {
                ChatToggleButton.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 20, 120);
            } else if (Camera.main.aspect >= 1.5) {
                ChatToggleButton.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 20, 105);
            } else {
                ChatToggleButton.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 20, 98);
            }
        }
    }

    /// <summary>
    /// Mirrors the slider into BetInput rounded to 2 decimals. Both action labels read "All IN"
    /// only when the slider is at its maximum and that value covers the seat's chips. Otherwise
    /// they read BET and RAISE.
    /// </summary>
    void OnBetSliderChange() {
        SeatController currentSeat = Seats[SeatIndex];
        float currentChips = currentSeat.GetChips();
        BetInput.text = Math.Round(BetSlider.value, 2).ToString();
        if (BetSlider.value >= BetSlider.maxValue && BetSlider.value >= currentChips) {
            BetButton.GetComponentInChildren<Text>().text = "All IN";
            RaiseButton.GetComponentInChildren<Text>().text = "All IN";
        }
        else {
            BetButton.GetComponentInChildren<Text>().text = "BET";
            RaiseButton.GetComponentInChildren<Text>().text = "RAISE";
        }
    }

    /// <summary>
    /// Clamps typed text into the slider range but does not move the slider. For example, with
    /// range 2 to 100, typing 150 becomes "100". An in-range value keeps the text exactly as typed.
    /// </summary>
    void OnBetInputEdit(InputField input) {
        float amount = (float)Math.Round(float.Parse(input.text), 2);
        if (amount < BetSlider.minValue) {
            input.text = BetSlider.minValue.ToString();
        }
        else if (amount > BetSlider.maxValue) {
            input.text = BetSlider.maxValue.ToString();
        }
    }

	/// <summary>
	/// Sends the request and clears the previous entries, then opens the window, so the list stays
	/// empty until the server's reply is handled elsewhere.
	/// </summary>
	public void RequestHandhistory() {
		NetClient client = clientManager.Client.NetClient;

		NetOutgoingMessage om = client.CreateMessage();
		om.Write((byte)PacketTypes.REQUESTTABLEHANDHISTORY);
		om.Write(TableIndex);
		
		client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);

        foreach(Transform child in HandHistoryLeftContent.transform) {
            Destroy(child.gameObject);
        }

        HandHistoryWindow.SetActive(true);
	}
    /// <summary>
    /// Hiding also clears CanCheck, so the fold confirmation does not fire on a later turn.
    /// </summary>
    public void SetActionButtonsActive(bool active) {
        FoldButton.gameObject.SetActive(active);
        CheckButton.gameObject.SetActive(active);
        CallButton.gameObject.SetActive(active);
        RaiseButton.gameObject.SetActive(active);
        BetButton.gameObject.SetActive(active);
        SetQuickBetButtonsActive(active);

        if (!active) {
            CanCheck = false;
        }
    }

    /// <summary>
    /// Toggles the bet input, slider and shortcut container together.
    /// </summary>
    public void SetQuickBetButtonsActive(bool active) {
        BetInput.gameObject.SetActive(active);
        BetSlider.gameObject.SetActive(active);
        BetShortcuts.gameObject.SetActive(active);
    }

    /// <summary>
    /// Shows the text on its background panel. HideInfoText hides the panel and empties the text.
    /// </summary>
    public void ShowInfoText(string text) {
        InfoTextBackground.SetActive(true);
        InfoText.text = text;
    }
    public void HideInfoText() {
        InfoTextBackground.SetActive(false);
        InfoText.text = string.Empty;
    }
    /// <summary>
    /// Runs DealTableCardsDelay after the delay and records it, so ClearCoroutines can stop it.
    /// </summary>
    public void DealTableCards(List<string> cards, float delay, bool dealAllCards = false) {
        IEnumerator cor = DealTableCardsDelay(cards, delay, dealAllCards);
        coroutines.Add(cor);
        StartCoroutine(cor);
    }
    /// <summary>
    /// One flag per board slot, in the same order as CardPositions. A slot's flag is set when its
    /// animation starts, so later deal calls skip it. ResetTable clears all ten.
    /// </summary>
    bool[] dealtCards = new bool[10];

    DateTime setTableCards = DateTime.UtcNow;


    /// <summary>
    /// Seconds between Update's state checks and hand-id polls.
    /// </summary>
    float interpolationPeriod = 2.5f;

    /// <summary>
    /// Places every given card on its board at once after the delay, without sliding, and plays one
    /// card sound.
    /// </summary>
    public IEnumerator SetTableCards(float delay, List<string> cards) {
        yield return new WaitForSeconds(delay);

        // Setting this first stops any staggered deal still waiting between cards.
        CancelAnimations = true;
        int upperCards = 0;
        // Each entry is a one-character prefix followed by the texture name under CARDS_FOLDER. A
        // prefix of 'n' clears runItTwice. A prefix of 'l' sends the card to the second board. Any
        // other prefix puts the card on the first board at the same index.
        for (int i = 0; i < cards.Count; i++) {
            char first = cards[i][0];
            // Entries are rewritten in place without their prefix, so the caller's list no longer
            // holds prefixes afterwards.
            cards[i] = cards[i].Remove(0, 1);
            bool runItTwice = first != 'n';
            bool firstRow = first != 'l';
            Texture2D cardTexture = (Texture2D)Resources.Load(CARDS_FOLDER + "/" + cards[i]);
            if (firstRow) {
                CardImages[i].sprite = Sprite.Create(cardTexture, new Rect(0, 0, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                CardImages[i].transform.gameObject.SetActive(true);
                var v3 = CardImages[i].transform.position;
                // Cards of a single board are moved to mid-screen height. Only upper-board cards
                // are counted in upperCards.
                if (!runItTwice) {
                    // Screen.height / 2 is integer division, which centres a single board
                    // vertically on the screen. For example, a height of 1081 gives 540.
                    v3.y = Screen.height / 2;
                }
                else {
                    upperCards++;
                }
                CardImages[i].transform.position = v3;
            }
            else {
                // A second-board entry at list index i maps to second-board slot i - upperCards.
                // For example, with five upper-board cards followed by five 'l' entries, i = 5 to
                // 9 map to CardImages_2[0] to [4].
                CardImages_2[i - upperCards].sprite = Sprite.Create(cardTexture, new Rect(0, 0, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
                CardImages_2[i - upperCards].transform.gameObject.SetActive(true);
                CardImages_2[i - upperCards].transform.position = new Vector3(CardImages_2[i - upperCards].transform.position.x, CardImages_2[i - upperCards].transform.position.y, CardImages_2[i - upperCards].transform.position.z); 
            }
        }
        clientManager.SoundManager.PlaySound("card");
    }

    /// <summary>
    /// With dealAllCards true it animates every entry from its prefix and neither checks nor sets
    /// dealtCards. Otherwise it uses unprefixed cards according to TableState: on Flop the first
    /// three cards go to slots 0 to 2, and on Turn or River cards[0] goes to slot 3 or 4, each only
    /// if the slots are not yet dealt.
    /// </summary>
    IEnumerator DealTableCardsDelay(List<string> cards, float delay, bool dealAllCards) {
        yield return new WaitForSeconds(delay);
        if (dealAllCards) {
            int upperCards = 0;
            for (int i = 0; i < cards.Count; i++) {
                char first = cards[i][0];
                cards[i] = cards[i].Remove(0, 1);
                bool runItTwice = first != 'n';
                bool firstRow = first != 'l';
                // Slots 0 to 4 of dealtCards and CardPositions are the first board, and slots 5 to
                // 9 are the second. As in SetTableCards, a second-board card skips the first-board
                // cards counted so far, animates CardImages_2 and targets that index plus 5.
                if (firstRow && runItTwice) {
                    upperCards++;
                }
                // Example: three upper-board cards followed by an 'l' entry at i = 3 give
                // upperCards 3, so CardImages_2[0] is used and it slides to CardPositions[3 - 3 +
                // 5] = slot 5.
                var corou = TableCardAnimation(0.5f, firstRow ? CardImages[i] : CardImages_2[i - upperCards], cards[i], firstRow, runItTwice, firstRow ? i : i - upperCards + 5);
                coroutines.Add(corou);
                StartCoroutine(corou);
            }
        }
        else {
            switch (TableState) {
                case TableState.Flop:
                // The flop is dealt only when none of its three slots has been dealt, so a
                // repeated Flop call does nothing.
                if (!dealtCards[0] && !dealtCards[1] && !dealtCards[2]) {
                    // These street deals always pass runItTwice false on the first board, so the
                    // cards end up centred at mid-screen height.
                    var c1cor = TableCardAnimation(0.5f, Card1Image, cards[0], true, false, 0);
                    var c2cor = TableCardAnimation(0.5f, Card2Image, cards[1], true, false, 1);
                    var c3cor = TableCardAnimation(0.5f, Card3Image, cards[2], true, false, 2);
                    coroutines.Add(c1cor);
                    coroutines.Add(c2cor);
                    coroutines.Add(c3cor);
                    StartCoroutine(c1cor);
                    StartCoroutine(c2cor);
                    StartCoroutine(c3cor);
                    dealtCards[0] = true;
                    dealtCards[1] = true;
                    dealtCards[2] = true;
                }
                break;
                case TableState.Turn:
                if (!dealtCards[3]) {
                    var c4cor = TableCardAnimation(0.5f, Card4Image, cards[0], true, false, 3);
                    coroutines.Add(c4cor);
                    StartCoroutine(c4cor);
                    dealtCards[3] = true;
                }
                break;
                case TableState.River:
                if (!dealtCards[4]) {
                    var c5cor = TableCardAnimation(0.5f, Card5Image, cards[0], true, false, 4);
                    coroutines.Add(c5cor);
                    StartCoroutine(c5cor);
                    dealtCards[4] = true;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Deals the cards that follow the current TableState, one every delay seconds. PreFlop fills
    /// five slots, Flop fills the turn and river slots, and Turn fills only the river slot.
    /// firstRow picks slots 0 to 4 or 5 to 9. TableState is read once at the start.
    /// </summary>
    public IEnumerator DealTableCards(List<string> cardList, float delay, bool firstRow, bool runItTwice, int handID) {
        Debug.Log("Start DealTableCards, current table state is " + TableState.ToString());
        // Copied, so the caller's list is not changed while the cards are dealt over several
        // frames.
        List<string> cards = new List<string>(cardList);

		switch (TableState) {
            case TableState.PreFlop:
            // Checked before each card, so SetTableCards can end the sequence at any point.
            if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[0]) {
                var c1cor = TableCardAnimation(0.5f, Card1Image, cards[0], firstRow, runItTwice, 0);
                coroutines.Add(c1cor);
                StartCoroutine(c1cor);
                dealtCards[0] = true;
            } else if (!firstRow && !dealtCards[5]) {
                var c1cor = TableCardAnimation(0.5f, Card1Image_2, cards[0], firstRow, runItTwice, 5);
                coroutines.Add(c1cor);
                StartCoroutine(c1cor);
                dealtCards[5] = true;
            } else {
                yield break;
            }
            // Waiting before the next card is what staggers the deal.
            yield return new WaitForSeconds(delay);
            if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[1]) {
                var c2cor = TableCardAnimation(0.5f, Card2Image, cards[1], firstRow, runItTwice, 1);
                coroutines.Add(c2cor);
                StartCoroutine(c2cor);
                dealtCards[1] = true;
            } else if (!firstRow && !dealtCards[6]) {
                var c2cor = TableCardAnimation(0.5f, Card2Image_2, cards[1], firstRow, runItTwice, 6);
                coroutines.Add(c2cor);
                StartCoroutine(c2cor);
                dealtCards[6] = true;
            } else {
                yield break;
            }
            yield return new WaitForSeconds(delay);
            if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[2]) {
                Debug.Log("[First row]");
                foreach (var card in cards)
                    Debug.Log("Card: " + card);
                var c3cor = TableCardAnimation(0.5f, Card3Image, cards[2], firstRow, runItTwice, 2);
                coroutines.Add(c3cor);
                StartCoroutine(c3cor);
                dealtCards[2] = true;
            }
            else if (!firstRow && !dealtCards[7]) { 
                Debug.Log("[Second row]");
                foreach (var card in cards)
                    Debug.Log("Card: " + card);
                var c3cor = TableCardAnimation(0.5f, Card3Image_2, cards[2], firstRow, runItTwice, 7);
                coroutines.Add(c3cor);
                StartCoroutine(c3cor);
                dealtCards[7] = true;
            } else {
                yield break;
            }

            yield return new WaitForSeconds(delay);
            if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[3]) {
                var c4cor = TableCardAnimation(0.5f, Card4Image, cards[3], firstRow, runItTwice, 3);
                coroutines.Add(c4cor);
                StartCoroutine(c4cor);
                dealtCards[3] = true;
            } else if (!firstRow && !dealtCards[8]) {
                var c4cor = TableCardAnimation(0.5f, Card4Image_2, cards[3], firstRow, runItTwice, 8);
                coroutines.Add(c4cor);
                StartCoroutine(c4cor);
                dealtCards[8] = true;
            } else {
                yield break;
            }
            yield return new WaitForSeconds(delay);
            if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[4]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image, cards[4], firstRow, runItTwice, 4);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[4] = true;
            } else if (!firstRow && !dealtCards[9]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image_2, cards[4], firstRow, runItTwice, 9);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[9] = true;
            } else {
                yield break;
            }
            break;
            case TableState.Flop:
			if (CancelAnimations) {
                yield break;
            }
			// On the flop, cards[0] is the fourth board card: slot 3, or slot 8 on the second
			// board.
			if (firstRow && !dealtCards[3]) {
                var c4cor = TableCardAnimation(0.5f, Card4Image, cards[0], firstRow, runItTwice, 3);
                coroutines.Add(c4cor);
                StartCoroutine(c4cor);
                dealtCards[3] = true;
            } else if (!firstRow && !dealtCards[8]) {
                var c4cor = TableCardAnimation(0.5f, Card4Image_2, cards[0], firstRow, runItTwice, 8);
                coroutines.Add(c4cor);
                StartCoroutine(c4cor);
                dealtCards[8] = true;
            } else {
                yield break;
            }
            yield return new WaitForSeconds(delay);
			if (CancelAnimations) {
                yield break;
            }
            if (firstRow && !dealtCards[4]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image, cards[1], firstRow, runItTwice, 4);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[4] = true;
            } else if (!firstRow && !dealtCards[9]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image_2, cards[1], firstRow, runItTwice, 9);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[9] = true;
            } else {
                yield break;
            }
            break;
            case TableState.Turn:
            if (CancelAnimations) {
                yield break;
            }
            // On the turn, cards[0] is the fifth board card: slot 4, or slot 9 on the second
            // board.
            if (firstRow && !dealtCards[4]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image, cards[0], firstRow, runItTwice, 4);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[4] = true;
            } else if (!firstRow && !dealtCards[9]) {
                var c5cor = TableCardAnimation(0.5f, Card5Image_2, cards[0], firstRow, runItTwice, 9);
                coroutines.Add(c5cor);
                StartCoroutine(c5cor);
                dealtCards[9] = true;
            } else {
                yield break;
            }
            break;
        }

    }

    /// <summary>
    /// Prefills the gap to MaxBuyin rounded to 2 decimals. For example, MaxBuyin 100 with 0.4 chips
    /// left gives 99.6. The prompt's cancel callback is CancelBuyin, and SeatIndex is passed along
    /// with the callbacks.
    /// </summary>
    public void CheckStatus() {
        if (OutOfChips && SeatIndex != -1) {
            clientManager.buyinPrompt.Display("You don't have enough chips. A minimum of one big blind is required to play. Please refill.", clientManager.BuyinToTable, clientManager.CancelBuyin, SeatIndex);
            clientManager.buyinPrompt.input.text = Math.Round(MaxBuyin - Seats[SeatIndex].GetChips(), 2).ToString();
            clientManager.buyinPrompt.SetBalance(clientManager.PlayerCreditsText.text);
        }
    }

    /// <summary>
    /// Always clears pots, temporary pot objects, bets, dealt flags and all ten board images, and
    /// folds each seat's cards, stops its timer and clears Playing. With total true it also blanks
    /// seat names, clears sitting out, hides the action buttons and shows buy-in buttons if not
    /// seated.
    /// </summary>
    public void ResetTable(bool total) {
        ExitButton.interactable = true;
        Pot = 0;
        foreach (Text pot in PotTexts) {
            pot.text = string.Empty;
        }
        PotObjectsSetActive(false);

        foreach (var potGo in TempPotObjects) {
            if (potGo != null)
                Destroy(potGo);
        }

        TempPotObjects.Clear();

        foreach (SeatController seat in Seats) {
            seat.Bet.text = string.Empty;
            seat.PlayerBet.SetActive(false);
            seat.Chips.SetActive(false);
            seat.FoldCards();
            seat.StopTimer();
            seat.Playing = false;
            if (total) {
                seat.PlayerName.GetComponent<Text>().text = "EMPTY SEAT";
                seat.SetSittingOut(false);
                if (!IsSeated) {
                    seat.BuyinButton.SetActive(true);
                }
            }

        }
        if (total) {
            SetActionButtonsActive(false);
        }

        // Bet chips moved by CombinePotAnimation return to their resting BetPosition.
        for (int i = 0; i < Seats.Length; i++) {
            Seats[i].PlayerBet.transform.position = Seats[i].BetPosition.transform.position;
        }

        ClearBets();

        // 10 matches the length of dealtCards: five slots per board.
        for (int i = 0; i < 10; i++) {
            dealtCards[i] = false;
        }

        // The images must return to their slots because the dealing code moves them, for example
        // to mid-screen height for a single board.
        Card1Image.transform.position = CardPositions[0].position;
        Card2Image.transform.position = CardPositions[1].position;
        Card3Image.transform.position = CardPositions[2].position;
        Card4Image.transform.position = CardPositions[3].position;
        Card5Image.transform.position = CardPositions[4].position;

        Card1Image_2.transform.position = CardPositions[5].position;
        Card2Image_2.transform.position = CardPositions[6].position;
        Card3Image_2.transform.position = CardPositions[7].position;
        Card4Image_2.transform.position = CardPositions[8].position;
        Card5Image_2.transform.position = CardPositions[9].position;

        Card1Image.gameObject.SetActive(false);
        Card2Image.gameObject.SetActive(false);
        Card3Image.gameObject.SetActive(false);
        Card4Image.gameObject.SetActive(false);
        Card5Image.gameObject.SetActive(false);

        Card1Image_2.gameObject.SetActive(false);
        Card2Image_2.gameObject.SetActive(false);
        Card3Image_2.gameObject.SetActive(false);
        Card4Image_2.gameObject.SetActive(false);
        Card5Image_2.gameObject.SetActive(false);
    }

    /// <summary>
    /// Invoke finds the method by its name string after `time` seconds. Renaming ResetHand would
    /// silently stop the delayed reset.
    /// </summary>
    public void ResetTableInvoke(float time) {
        Invoke("ResetHand", time);
    }

    // Invoke calls only methods without parameters; the delayed reset clears the hand.
    void ResetHand() {
        ResetTable(false);
    }

    /// <summary>
    /// A pot shows only above 0.001, and smaller values count as empty. Pot takes totalPot only
    /// when at least one pot is shown. For example, pots [12.3456, 0] show "12.35" and hide the
    /// second pot object.
    /// </summary>
    public void SetPots(List<float> pots, float totalPot) {
        for (int i = 0; i < pots.Count; i++) {
            if (pots[i] > 0.001) {
                Pot = totalPot;
                PotTexts[i].text = Math.Round(pots[i], 2).ToString();
                PotObjects[i].SetActive(true);
            }
            else {
                PotObjects[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The raw bytes are cast to the enums without a range check.
    /// </summary>
    public void SetRules(byte rules, byte limit) {
        Rules = (Rules)rules;
        Limit = (Limit)limit;
    }

    /// <summary>
    /// Empties every seat's bet text and hides its bet chips.
    /// </summary>
    public void ClearBets() {
        foreach (SeatController seat in Seats) {
            seat.Bet.text = String.Empty;
            seat.PlayerBet.SetActive(false);
        }
    }

    /// <summary>
    /// Number of one-step rotations MoveSeats has applied. ResetSeats undoes that many and sets it
    /// back to 0.
    /// </summary>
    int seatsMoved = 0;

    /// <summary>
    /// First undoes any earlier rotation, then rotates 5 - SeatIndex times. In each step PlayerK
    /// takes PlayerK+1's layout and Player5 takes Player1's. For example, SeatIndex 2 gives 3
    /// steps, and Player3 ends up in Player1's original slot. SeatIndex 0 rotates nothing.
    /// </summary>
    public void MoveSeats() {
        // Ends any running pot-combine movement, because seat positions are about to change under
        // it.
        moveSeats = true;
        for (int i = 0; i < Seats.Length; i++) {
            Seats[i].PlayerBet.transform.position = Seats[i].BetPosition.transform.position;
        }
        if (seatsMoved != 0)
            ResetSeats();
        if (SeatIndex != 0)
            for (int i = 0; i < 5 - SeatIndex; i++) {
                GameObject playerobj = transform.Find("Player1").gameObject;
                GameObject coinpos = playerobj.transform.Find("CoinPosition").gameObject;
                GameObject playerbet = playerobj.transform.Find("PlayerBet").gameObject;
                GameObject playerbetpos = playerobj.transform.Find("PlayerBetPos").gameObject;
                RectTransform playerrect = playerobj.GetComponent<RectTransform>();
                RectTransform playerbetrect = playerbet.GetComponent<RectTransform>();
                RectTransform pbetpos = playerbetpos.GetComponent<RectTransform>();

                GameObject playerobj2 = transform.Find("Player2").gameObject;
                GameObject coinpos2 = playerobj2.transform.Find("CoinPosition").gameObject;
                GameObject playerbet2 = playerobj2.transform.Find("PlayerBet").gameObject;
                GameObject playerbetpos2 = playerobj2.transform.Find("PlayerBetPos").gameObject;
                RectTransform playerrect2 = playerobj2.GetComponent<RectTransform>();
                RectTransform playerbetrect2 = playerbet2.GetComponent<RectTransform>();
                RectTransform pbetpos2 = playerbetpos2.GetComponent<RectTransform>();

                GameObject playerobj3 = transform.Find("Player3").gameObject;
                GameObject coinpos3 = playerobj3.transform.Find("CoinPosition").gameObject;
                GameObject playerbet3 = playerobj3.transform.Find("PlayerBet").gameObject;
                GameObject playerbetpos3 = playerobj3.transform.Find("PlayerBetPos").gameObject;
                RectTransform playerrect3 = playerobj3.GetComponent<RectTransform>();
                RectTransform playerbetrect3 = playerbet3.GetComponent<RectTransform>();
                RectTransform pbetpos3 = playerbetpos3.GetComponent<RectTransform>();

                GameObject playerobj4 = transform.Find("Player4").gameObject;
                GameObject coinpos4 = playerobj4.transform.Find("CoinPosition").gameObject;
                GameObject playerbet4 = playerobj4.transform.Find("PlayerBet").gameObject;
                GameObject playerbetpos4 = playerobj4.transform.Find("PlayerBetPos").gameObject;
                RectTransform playerrect4 = playerobj4.GetComponent<RectTransform>();
                RectTransform playerbetrect4 = playerbet4.GetComponent<RectTransform>();
                RectTransform pbetpos4 = playerbetpos4.GetComponent<RectTransform>();

                GameObject playerobj5 = transform.Find("Player5").gameObject;
                GameObject coinpos5 = playerobj5.transform.Find("CoinPosition").gameObject;
                GameObject playerbet5 = playerobj5.transform.Find("PlayerBet").gameObject;
                GameObject playerbetpos5 = playerobj5.transform.Find("PlayerBetPos").gameObject;
                RectTransform playerrect5 = playerobj5.GetComponent<RectTransform>();
                RectTransform playerbetrect5 = playerbet5.GetComponent<RectTransform>();
                RectTransform pbetpos5 = playerbetpos5.GetComponent<RectTransform>();

                // Player1's values are saved before being overwritten, so they can go to Player5
                // at the end of the step.
                Vector3 seatPosition = playerobj.transform.position;
                Vector3 coinPosition = coinpos.transform.position;
                Vector3 betPosition = playerbet.transform.position;
                Vector3 betAnchorPosition = playerbetpos.transform.position;

                Vector2 seatPivot = playerrect.pivot;
                Vector2 seatAnchorMin = playerrect.anchorMin;
                Vector2 seatAnchorMax = playerrect.anchorMax;
                Vector2 seatOffsetMin = playerrect.offsetMin;
                Vector2 seatOffsetMax = playerrect.offsetMax;
                Vector2 betPivot = playerbetrect.pivot;
                Vector2 betAnchorPivot = pbetpos.pivot;

                // Pivot, anchors and offsets are copied before position, so the world position set
                // last is the one that holds.
                playerrect.pivot = playerrect2.pivot;
                playerbetrect.pivot = playerbetrect2.pivot;
                pbetpos.pivot = pbetpos2.pivot;
                playerrect.anchorMin = playerrect2.anchorMin;
                playerrect.anchorMax = playerrect2.anchorMax;
                playerrect.offsetMin = playerrect2.offsetMin;
                playerrect.offsetMax = playerrect2.offsetMax;
                playerobj.transform.position = playerobj2.transform.position;
                coinpos.transform.position = coinpos2.transform.position;
                playerbet.transform.position = playerbet2.transform.position;
                playerbetpos.transform.position = playerbetpos2.transform.position;

                playerrect2.pivot = playerrect3.pivot;
                pbetpos2.pivot = pbetpos3.pivot;
                playerrect2.anchorMin = playerrect3.anchorMin;
                playerrect2.anchorMax = playerrect3.anchorMax;
                playerrect2.offsetMin = playerrect3.offsetMin;
                playerrect2.offsetMax = playerrect3.offsetMax;
                playerbetrect2.pivot = playerbetrect3.pivot;
                playerobj2.transform.position = playerobj3.transform.position;
                coinpos2.transform.position = coinpos3.transform.position;
                playerbet2.transform.position = playerbet3.transform.position;
                playerbetpos2.transform.position = playerbetpos3.transform.position;

                playerrect3.pivot = playerrect4.pivot;
                playerrect3.anchorMin = playerrect4.anchorMin;
                playerrect3.anchorMax = playerrect4.anchorMax;
                playerrect3.offsetMin = playerrect4.offsetMin;
                playerrect3.offsetMax = playerrect4.offsetMax;
                playerbetrect3.pivot = playerbetrect4.pivot;
                pbetpos3.pivot = pbetpos4.pivot;
                playerobj3.transform.position = playerobj4.transform.position;
                coinpos3.transform.position = coinpos4.transform.position;
                playerbet3.transform.position = playerbet4.transform.position;
                playerbetpos3.transform.position = playerbetpos4.transform.position;

                playerrect4.pivot = playerrect5.pivot;
                pbetpos4.pivot = pbetpos5.pivot;
                playerrect4.anchorMin = playerrect5.anchorMin;
                playerrect4.anchorMax = playerrect5.anchorMax;
                playerrect4.offsetMin = playerrect5.offsetMin;
                playerrect4.offsetMax = playerrect5.offsetMax;
                playerbetrect4.pivot = playerbetrect5.pivot;
                playerobj4.transform.position = playerobj5.transform.position;
                coinpos4.transform.position = coinpos5.transform.position;
                playerbet4.transform.position = playerbet5.transform.position;
                playerbetpos4.transform.position = playerbetpos5.transform.position;

                playerrect5.pivot = seatPivot;
                pbetpos5.pivot = betAnchorPivot;
                playerrect5.anchorMin = seatAnchorMin;
                playerrect5.anchorMax = seatAnchorMax;
                playerrect5.offsetMin = seatOffsetMin;
                playerrect5.offsetMax = seatOffsetMax;
                playerbetrect5.pivot = betPivot;
                playerobj5.transform.position = seatPosition;
                coinpos5.transform.position = coinPosition;
                playerbet5.transform.position = betPosition;
                playerbetpos5.transform.position = betAnchorPosition;

                seatsMoved++;
            }
        // Placed after the rotation, because the CoinPosition objects move together with their
        // seats.
        DealerCoin.transform.position = Seats[DealerIndex].CoinPosition.transform.position;
    }

    /// <summary>
    /// Shows or hides every pot object together.
    /// </summary>
    public void PotObjectsSetActive(bool value) {
        foreach (GameObject obj in PotObjects) {
            obj.SetActive(value);
        }
    }
    /// <summary>
    /// Each step is the inverse of a MoveSeats step: Player5's layout is saved, PlayerK takes
    /// PlayerK-1's layout down to Player2, and Player1 takes the saved one. Running seatsMoved
    /// steps returns to the original layout.
    /// </summary>
    public void ResetSeats() {
        for (int i = 0; i < seatsMoved; i++) {
            GameObject playerobj = transform.Find("Player1").gameObject;
            GameObject coinpos = playerobj.transform.Find("CoinPosition").gameObject;
            GameObject playerbet = playerobj.transform.Find("PlayerBet").gameObject;
            GameObject playerbetpos = playerobj.transform.Find("PlayerBetPos").gameObject;
            RectTransform playerrect = playerobj.GetComponent<RectTransform>();
            RectTransform playerbetrect = playerbet.GetComponent<RectTransform>();
            RectTransform pbetpos = playerbetpos.GetComponent<RectTransform>();

            GameObject playerobj2 = transform.Find("Player2").gameObject;
            GameObject coinpos2 = playerobj2.transform.Find("CoinPosition").gameObject;
            GameObject playerbet2 = playerobj2.transform.Find("PlayerBet").gameObject;
            GameObject playerbetpos2 = playerobj2.transform.Find("PlayerBetPos").gameObject;
            RectTransform playerrect2 = playerobj2.GetComponent<RectTransform>();
            RectTransform playerbetrect2 = playerbet2.GetComponent<RectTransform>();
            RectTransform pbetpos2 = playerbetpos2.GetComponent<RectTransform>();

            GameObject playerobj3 = transform.Find("Player3").gameObject;
            GameObject coinpos3 = playerobj3.transform.Find("CoinPosition").gameObject;
            GameObject playerbet3 = playerobj3.transform.Find("PlayerBet").gameObject;
            GameObject playerbetpos3 = playerobj3.transform.Find("PlayerBetPos").gameObject;
            RectTransform playerrect3 = playerobj3.GetComponent<RectTransform>();
            RectTransform playerbetrect3 = playerbet3.GetComponent<RectTransform>();
            RectTransform pbetpos3 = playerbetpos3.GetComponent<RectTransform>();

            GameObject playerobj4 = transform.Find("Player4").gameObject;
            GameObject coinpos4 = playerobj4.transform.Find("CoinPosition").gameObject;
            GameObject playerbet4 = playerobj4.transform.Find("PlayerBet").gameObject;
            GameObject playerbetpos4 = playerobj4.transform.Find("PlayerBetPos").gameObject;
            RectTransform playerrect4 = playerobj4.GetComponent<RectTransform>();
            RectTransform playerbetrect4 = playerbet4.GetComponent<RectTransform>();
            RectTransform pbetpos4 = playerbetpos4.GetComponent<RectTransform>();

            GameObject playerobj5 = transform.Find("Player5").gameObject;
            GameObject coinpos5 = playerobj5.transform.Find("CoinPosition").gameObject;
            GameObject playerbet5 = playerobj5.transform.Find("PlayerBet").gameObject;
            GameObject playerbetpos5 = playerobj5.transform.Find("PlayerBetPos").gameObject;
            RectTransform playerrect5 = playerobj5.GetComponent<RectTransform>();
            RectTransform playerbetrect5 = playerbet5.GetComponent<RectTransform>();
            RectTransform pbetpos5 = playerbetpos5.GetComponent<RectTransform>();

            Vector3 seatPosition = playerobj5.transform.position;
            Vector3 coinPosition = coinpos5.transform.position;
            Vector3 betPosition = playerbet5.transform.position;
            Vector3 betAnchorPosition = playerbetpos5.transform.position;

            Vector2 seatPivot = playerrect5.pivot;
            Vector2 betPivot = playerbetrect5.pivot;
            Vector2 betAnchorPivot = pbetpos5.pivot;
            Vector2 seatAnchorMin = playerrect5.anchorMin;
            Vector2 seatAnchorMax = playerrect5.anchorMax;
            Vector2 seatOffsetMin = playerrect5.offsetMin;
            Vector2 seatOffsetMax = playerrect5.offsetMax;
            playerrect5.pivot = playerrect4.pivot;
            playerrect5.anchorMin = playerrect4.anchorMin;
            playerrect5.anchorMax = playerrect4.anchorMax;
            playerrect5.offsetMin = playerrect4.offsetMin;
            playerrect5.offsetMax = playerrect4.offsetMax;
            playerbetrect5.pivot = playerbetrect4.pivot;
            pbetpos5.pivot = pbetpos4.pivot;
            playerobj5.transform.position = playerobj4.transform.position;
            coinpos5.transform.position = coinpos4.transform.position;
            playerbet5.transform.position = playerbet4.transform.position;
            playerbetpos5.transform.position = playerbetpos4.transform.position;

            playerrect4.pivot = playerrect3.pivot;
            pbetpos4.pivot = pbetpos3.pivot;
            playerrect4.anchorMin = playerrect3.anchorMin;
            playerrect4.anchorMax = playerrect3.anchorMax;
            playerrect4.offsetMin = playerrect3.offsetMin;
            playerrect4.offsetMax = playerrect3.offsetMax;
            playerbetrect4.pivot = playerbetrect3.pivot;
            playerobj4.transform.position = playerobj3.transform.position;
            coinpos4.transform.position = coinpos3.transform.position;
            playerbet4.transform.position = playerbet3.transform.position;
            playerbetpos4.transform.position = playerbetpos3.transform.position;

            playerrect3.pivot = playerrect2.pivot;
            playerrect3.anchorMin = playerrect2.anchorMin;
            playerrect3.anchorMax = playerrect2.anchorMax;
            playerrect3.offsetMin = playerrect2.offsetMin;
            playerrect3.offsetMax = playerrect2.offsetMax;
            playerbetrect3.pivot = playerbetrect2.pivot;
            pbetpos3.pivot = pbetpos2.pivot;
            playerobj3.transform.position = playerobj2.transform.position;
            coinpos3.transform.position = coinpos2.transform.position;
            playerbet3.transform.position = playerbet2.transform.position;
            playerbetpos3.transform.position = playerbetpos2.transform.position;

            playerrect2.pivot = playerrect.pivot;
            playerrect2.anchorMin = playerrect.anchorMin;
            playerrect2.anchorMax = playerrect.anchorMax;
            playerrect2.offsetMin = playerrect.offsetMin;
            playerrect2.offsetMax = playerrect.offsetMax;
            playerbetrect2.pivot = playerbetrect.pivot;
            pbetpos2.pivot = pbetpos.pivot;
            playerobj2.transform.position = playerobj.transform.position;
            coinpos2.transform.position = coinpos.transform.position;
            playerbet2.transform.position = playerbet.transform.position;
            playerbetpos2.transform.position = playerbetpos.transform.position;

            playerrect.pivot = seatPivot;
            playerrect.anchorMin = seatAnchorMin;
            playerrect.anchorMax = seatAnchorMax;
            playerrect.offsetMin = seatOffsetMin;
            playerrect.offsetMax = seatOffsetMax;
            playerbetrect.pivot = betPivot;
            pbetpos.pivot = betAnchorPivot;
            playerobj.transform.position = seatPosition;
            coinpos.transform.position = coinPosition;
            playerbet.transform.position = betPosition;
            playerbetpos.transform.position = betAnchorPosition;
        }
        seatsMoved = 0;
    }

    /// <summary>
    /// Starts CombinePotAnimation with a 0.5 s movement and records it, so ClearCoroutines can stop
    /// it.
    /// </summary>
    public void CombinePot(List<float> pots, float totalPot, Vector3 target, bool foldWin, bool firstRIT = false) {
        IEnumerator cor = CombinePotAnimation(0.5f, pots, totalPot, target, foldWin, firstRIT);
        coroutines.Add(cor);
        StartCoroutine(cor);
    }

    /// <summary>
    /// Slides the bet chips of seats with a positive bet toward target, then snaps them back and
    /// hides them, and shows the new pot amounts. With firstRIT each pot is doubled in the caller's
    /// list. For example, 7.5 becomes 15, but Pot takes the undoubled totalPot. With foldWin the
    /// texts update but the pot objects stay hidden.
    /// </summary>
    IEnumerator CombinePotAnimation(float animationTime, List<float> pots, float totalPot, Vector3 target, bool foldWin, bool firstRIT) {
        float time = 0;
        // Ends after animationTime, or early once MoveSeats sets moveSeats.
        while (time < animationTime && !moveSeats) {
            time += Time.deltaTime;
            foreach (SeatController seat in Seats) {
                if (seat.GetBet() > 0) {
                    seat.PlayerBet.transform.position = Vector3.MoveTowards(seat.PlayerBet.transform.position, target, animationSpeed * Time.deltaTime);
                }
            }
            yield return null;
        }

        for (int i = 0; i < Seats.Length; i++) {
            Seats[i].PlayerBet.transform.position = Seats[i].BetPosition.transform.position;
        }

        ClearBets();
        Pot = totalPot;
        for (int i = 0; i < pots.Count; i++) {
            if (firstRIT) {
                pots[i] = (float)Math.Round(pots[i] * 2, 2);
            }
            PotTexts[i].text = Math.Round(pots[i], 2).ToString();
            if (!foldWin) {
                PotObjects[i].SetActive(true);
            }
        }

        // Clearing the flag here lets the next combine animation run its full length.
        moveSeats = false;
    }

    /// <summary>
    /// Loads and shows the card, starts it at the first slot of its board (0 or 5) and slides it to
    /// CardPositions[cardIndex]. A single-board card on the first board targets mid-screen height.
    /// </summary>
    IEnumerator TableCardAnimation(float animationTime, Image cardImage, string cardString, bool firstRow, bool runItTwice, int cardIndex) {
        float time = 0;
        Texture2D cardTexture = (Texture2D)Resources.Load(CARDS_FOLDER + "/" + cardString);
        cardImage.sprite = Sprite.Create(cardTexture, new Rect(0, 0, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));
        cardImage.transform.gameObject.SetActive(true);
        
        var target = CardPositions[cardIndex].position;
        if (!runItTwice && firstRow) {
            target.y = Screen.height / 2;
        }
        if (firstRow)
            cardImage.transform.position = CardPositions[0].position;
        else 
            cardImage.transform.position = CardPositions[5].position;

        clientManager.SoundManager.PlaySound("card");

        while (time < animationTime) {
            time += Time.deltaTime;
            cardImage.transform.position = Vector3.MoveTowards(cardImage.transform.position, target, animationSpeed * Time.deltaTime);
            yield return null;
        }

        // Snaps to the target, because the movement may fall short. For example, at 1280 px wide a
        // 0.5 s run covers at most 640 px.
        cardImage.transform.position = target;
    }

    /// <summary>
    /// Waits delay, slides potObject toward the target seat's name for animationTime, then pauses
    /// another animationTime. Only then does it pass amount to SetChips, play the coin sound for
    /// the local seat and destroy the object. For example, delay 1 and animationTime 0.5 take 2 s
    /// in total.
    /// </summary>
    public IEnumerator PotDistributionAnimation(float delay, float animationTime, GameObject potObject, float amount, int targetIndex) {
        distributingPot = true;
        float time = 0;
        while (time < delay) {
            time += Time.deltaTime;
            yield return null;
        }

        time = 0;
        while (time < animationTime) {
			time += Time.deltaTime;
			// The movement is skipped while potObject is null or has been destroyed, so the timing
			// still runs to the end.
			if (potObject != null && Seats[targetIndex] != null) {
				potObject.transform.position = Vector3.MoveTowards(potObject.transform.position, Seats[targetIndex].PlayerName.transform.position, animationSpeed * Time.deltaTime);
			}
			yield return null;
        }

        time = 0;
        while (time < animationTime) {
            time += Time.deltaTime;
            yield return null;
        }

        Seats[targetIndex].SetChips(amount);

        if (targetIndex == SeatIndex) {
            clientManager.SoundManager.PlaySound("coins");
        }

        Destroy(potObject);
        distributingPot = false;
    }

    /// <summary>
    /// True from the start of PotDistributionAnimation until its end. With overlapping runs, the
    /// first to finish clears it.
    /// </summary>
    bool distributingPot = false;
}
