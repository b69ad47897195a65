/*
 * Builds every prefab the client clones, from table-list rows, table links and user entries to
 * hand-history rows, hand events and the 2-seat and 5-seat tables, and stores each on the
 * ClientManager. Every prefab hangs under one inactive holder, so none of its components becomes
 * active. The hand-event prefab is built first because the history-entry prefab and both table
 * prefabs keep a reference to it. Table lays out the whole table and calls Seat once per entry of
 * a seat array. Seat places its bet and coin markers from that seat's own place. CardRow supplies
 * the five-card rows of hand events, history rows and seats.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The prefabs the scripts instantiate: table entry, table link, user entry, hand history entry,
    /// hand event and the 2-seat and 5-seat tables.
    /// </summary>
    internal static class Prefabs
    {
        // Seat places around the table centre, Player1 first.
        private static readonly Vector2[] twoSeats = { new Vector2(0, -330), new Vector2(0, 330) };

        /// <summary>
        /// Index 0 is the same bottom-centre place as in twoSeats. The rest run left, upper left,
        /// upper right and right. Each place becomes seat Player(i+1), so this order fixes the seat
        /// numbering.
        /// </summary>
        private static readonly Vector2[] fiveSeats =
        {
            new Vector2(0, -330), new Vector2(-650, -150), new Vector2(-450, 250), new Vector2(450, 250), new Vector2(650, -150)
        };

        /// <summary>
        /// The holder has no parent, so it is a root object. Its 100x100 size does not matter
        /// because it never becomes active.
        /// </summary>
        public static void Build(ClientManager manager)
        {
            // Prefabs live under an inactive holder: never found, never updated.
            Transform holder = Ui.Node("Prefabs", null, 0, 0, 100, 100, false).transform;

            manager.TableEntry = TableEntry(holder);
            manager.TableLinkPrefab = TableLink(holder);
            // The user entry is only a label with no controller. Whatever fills it sets its text
            // on the clone.
            manager.UserEntry = Ui.Label(holder, "UserEntry", string.Empty, 0, 0).gameObject;
            // This must come before the next three lines, which each pass the finished hand-event
            // prefab along.
            manager.HandEventPrefab = HandEvent(holder);
            manager.HandHistoryPrefab = HandHistoryEntry(holder, manager.HandEventPrefab);
            manager.Table2Prefab = Table(holder, "Table2", twoSeats, manager.HandEventPrefab);
            manager.Table5Prefab = Table(holder, "Table5", fiveSeats, manager.HandEventPrefab);
        }

        private static GameObject TableEntry(Transform holder)
        {
            // This is a 1100-wide row. Its labels sit left to right at x = -380, -100, 120 and
            // 320, with the lock icon at 480. The Button added next gets no listener here.
            GameObject go = Ui.Node("TableEntry", holder, 0, 0, 1100, 40);
            Transform t = go.transform;
            go.AddComponent<Button>();
            TableEntryController entry = go.AddComponent<TableEntryController>();
            entry.Name = Ui.Label(t, "Name", string.Empty, -380, 0, 300);
            entry.Stakes = Ui.Label(t, "Stakes", string.Empty, -100, 0, 200);
            entry.Limit = Ui.Label(t, "Limit", string.Empty, 120, 0, 200);
            entry.Players = Ui.Label(t, "Players", string.Empty, 320, 0, 100);
            // As a Placeholder, the lock gets a sprite loaded from Resources under the name
            // "Lock".
            entry.Lock = Ui.Placeholder(t, "Lock", 480, 0, 30, 30);
            return go;
        }

        private static GameObject TableLink(Transform holder)
        {
            GameObject go = Ui.Node("TableLink", holder, 0, 0, 60, 60);
            TableLinkController link = go.AddComponent<TableLinkController>();
            // ButtonComponent and the label are the link's only parts. The button starts with no
            // listener.
            link.ButtonComponent = go.AddComponent<Button>();
            link.LinkText = Ui.Label(go.transform, "LinkText", string.Empty, 0, 0, 60, 60);
            return go;
        }

        private static GameObject HandEvent(Transform holder)
        {
            GameObject go = Ui.Node("HandEvent", holder, 0, 0, 560, 60);
            HandEventController handEvent = go.AddComponent<HandEventController>();
            // With shown = 2, Card1 and Card2 start active and Card3 to Card5 start inactive.
            handEvent.Cards = CardRow(go.transform, -220, 0, 2);
            handEvent.Description = Ui.Label(go.transform, "Description", string.Empty, 100, 0, 360, 60);
            return go;
        }

        private static GameObject HandHistoryEntry(Transform holder, GameObject handEvent)
        {
            GameObject go = Ui.Node("HandHistoryEntry", holder, 0, 0, 380, 90);
            Transform t = go.transform;
            go.AddComponent<Button>();
            HandHistoryController entry = go.AddComponent<HandHistoryController>();
            // The history row keeps the hand-event prefab, not a clone of it.
            entry.HandEvent = handEvent;

            // IDText comes first so it is the label the button shows.
            entry.IDText = Ui.Label(t, "IDText", string.Empty, -90, 25, 180, 30);
            entry.TitleText = Ui.Label(t, "TitleText", string.Empty, -90, 0, 180, 30);
            entry.DateText = Ui.Label(t, "DateText", string.Empty, -90, -25, 180, 30);
            // The entry is 380 wide, so its left edge is at -190. A 10-wide strip centred at -185
            // covers x = -190 to -180, flush with that edge.
            entry.ActiveIndicator = Ui.Placeholder(t, "ActiveIndicator", -185, 0, 10, 90).gameObject;
            entry.CardsHolder = Ui.Node("CardsHolder", t, 100, 20, 170, 40);
            // With shown = 0, all five cards start inactive in both holders. Starting at -60 with
            // a 30 step, they sit at -60, -30, 0, 30 and 60 inside the 170-wide holder.
            entry.Cards = CardRow(entry.CardsHolder.transform, -60, 0, 0);
            entry.CardsHolder2 = Ui.Node("CardsHolder2", t, 100, -25, 170, 40);
            entry.Cards2 = CardRow(entry.CardsHolder2.transform, -60, 0, 0);
            return go;
        }

        // Five card images Card1..Card5 in a row; those from index shown on start inactive.
        private static Image[] CardRow(Transform parent, float x, float y, int shown)
        {
            Image[] cards = new Image[5];

            for (int i = 0; i < cards.Length; i++)
            {
                // The cards are 28 wide and spaced 30 apart, so they leave 2-unit gaps. For
                // example, x = -220 gives centres at -220, -190, -160, -130 and -100.
                cards[i] = Ui.Picture(parent, "Card" + (i + 1), x + 30 * i, y, 28, 40, i < shown);
            }

            return cards;
        }

        private static GameObject Table(Transform holder, string name, Vector2[] seatPlaces, GameObject handEvent)
        {
            // A zero sizeDelta with anchors stretched from 0 to 1 makes the table exactly as large
            // as whatever it is placed under.
            GameObject go = Ui.Node(name, holder, 0, 0, 0, 0);
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            Transform t = go.transform;
            TableController table = go.AddComponent<TableController>();

            // The pictures are added back to front: background, then felt, then dealer image.
            // Later siblings draw on top.
            table.BackgroundImage = Ui.Picture(t, "BackgroundImage", 0, 0, 1920, 1080);
            table.TableImage = Ui.Picture(t, "TableImage", 0, 0, 1300, 650);
            table.DealerImage = Ui.Picture(t, "DealerImage", 0, 390, 120, 120);

            table.TableNameText = Ui.Label(t, "TableNameText", string.Empty, -740, 500, 400);
            table.TableIDText = Ui.Label(t, "TableIDText", string.Empty, -740, 465, 400);
            table.HandIDText = Ui.Label(t, "HandIDText", string.Empty, -740, 430, 400);

            table.ExitButton = Ui.Button(t, "ExitButton", "EXIT", 880, 500, 120, 50);
            // The scripts copy this colour onto the link of a table waiting for the player.
            ColorBlock exitColors = table.ExitButton.colors;
            exitColors.normalColor = new Color(0.95f, 0.55f, 0.1f);
            table.ExitButton.colors = exitColors;
            table.RefillButton = Ui.Button(t, "RefillButton", "REFILL", 750, 500, 120, 50, active: false);
            // HISTORY is the only table button wired here, to table.RequestHandhistory. The other
            // buttons are created with no listener.
            Ui.Button(t, "HandHistoryButton", "HISTORY", 620, 500, 120, 50, table.RequestHandhistory);
            table.TipButton = Ui.Button(t, "TipButton", "TIP", 110, 390, 80, 40);

            // The text is a child of its background, so hiding that one inactive object hides
            // both.
            table.InfoTextBackground = Ui.Picture(t, "InfoTextBackground", 0, 180, 600, 50, false).gameObject;
            table.InfoText = Ui.Label(table.InfoTextBackground.transform, "InfoText", string.Empty, 0, 0, 580, 50);

            table.PotObjects = new GameObject[5];
            table.PotTexts = new Text[5];

            for (int i = 0; i < 5; i++)
            {
                // The five pots sit in a row at x = -240, -120, 0, 120 and 240, all at y = 130,
                // and start hidden.
                table.PotObjects[i] = Ui.Picture(t, "Pot" + (i + 1), -240 + 120 * i, 130, 100, 40, false).gameObject;
                table.PotTexts[i] = Ui.Label(table.PotObjects[i].transform, "Text", string.Empty, 0, 0, 100, 40);
            }

            // Slots 0-4 are the first board row, 5-9 the second.
            Transform positions = Ui.Node("CardPositions", t, 0, 0, 700, 300).transform;
            table.CardPositions = new RectTransform[10];
            Image[] board = new Image[10];

            for (int i = 0; i < 10; i++)
            {
                // For example, i = 7 gives x = -240 + 120 * 2 = 0 and y = -60, and the image is
                // named Card3Image_2.
                float x = -240 + 120 * (i % 5);
                float y = i < 5 ? 60 : -60;
                // The position markers live under CardPositions, which sits at the table origin.
                // The board images are direct children of the table. Both get the same local
                // coordinates, so each image lies over its marker.
                table.CardPositions[i] = (RectTransform)Ui.Node("CardPosition" + (i + 1), positions, x, y, 100, 140).transform;
                board[i] = Ui.Picture(t, "Card" + (i % 5 + 1) + "Image" + (i < 5 ? string.Empty : "_2"), x, y, 100, 140, false);
            }

            // The fields take slots 0 to 4 as the first row and 5 to 9 as the _2 row.
            table.Card1Image = board[0];
            table.Card2Image = board[1];
            table.Card3Image = board[2];
            table.Card4Image = board[3];
            table.Card5Image = board[4];
            table.Card1Image_2 = board[5];
            table.Card2Image_2 = board[6];
            table.Card3Image_2 = board[7];
            table.Card4Image_2 = board[8];
            table.Card5Image_2 = board[9];

            table.DealerCoin = Ui.Placeholder(t, "DealerCoin", 0, -200, 40, 40, false).gameObject;

            // The seat count follows the array passed in: 2 for Table2 and 5 for Table5.
            table.Seats = new SeatController[seatPlaces.Length];

            for (int i = 0; i < seatPlaces.Length; i++)
            {
                table.Seats[i] = Seat(t, i, seatPlaces[i], table);
            }

            // The five action buttons are spaced 150 apart from x = 250 to 850 and all start
            // hidden.
            table.FoldButton = Ui.Button(t, "FoldButton", "FOLD", 250, -490, 140, 60, active: false);
            table.CheckButton = Ui.Button(t, "CheckButton", "CHECK", 400, -490, 140, 60, active: false);
            table.CallButton = Ui.Button(t, "CallButton", "CALL", 550, -490, 140, 60, active: false);
            table.RaiseButton = Ui.Button(t, "RaiseButton", "RAISE", 700, -490, 140, 60, active: false);
            table.BetButton = Ui.Button(t, "BetButton", "BET", 850, -490, 140, 60, active: false);

            // The slider node is inactive before its Slider is added.
            table.BetSlider = Ui.Node("BetSlider", t, 550, -420, 400, 30, false).AddComponent<Slider>();
            table.BetInput = Ui.Input(t, "BetInput", 850, -420, 140, 40);
            // Input takes no active flag, so the bet field is hidden after its InputField is
            // already on it.
            table.BetInput.gameObject.SetActive(false);
            table.BetShortcuts = Ui.Node("BetShortcuts", t, 550, -365, 600, 40, false);
            Transform shortcuts = table.BetShortcuts.transform;
            // The four shortcuts sit at -225, -75, 75 and 225 inside BetShortcuts. They are built
            // active, but their inactive parent hides them.
            table.MinBetButton = Ui.Button(shortcuts, "MinBetButton", "MIN", -225, 0, 140, 40);
            table.ThreeBetButton = Ui.Button(shortcuts, "ThreeBetButton", "1/2 POT", -75, 0, 140, 40);
            table.PotBetButton = Ui.Button(shortcuts, "PotBetButton", "3/4 POT", 75, 0, 140, 40);
            table.MaxBetButton = Ui.Button(shortcuts, "MaxBetButton", "MAX", 225, 0, 140, 40);

            // Each option is a toggle showing the server's state and a button asking to change it.
            table.RunItTwiceToggle = Ui.Toggle(t, "RunItTwiceToggle", null, -920, -80, false);
            table.RunItTwiceButton = Ui.Button(t, "RunItTwiceButton", "RUN IT TWICE", -760, -80, 260, 40, active: false);
            table.SitOutToggle = Ui.Toggle(t, "SitOutToggle", null, -920, -120, false);
            table.SitOutButton = Ui.Button(t, "SitOutButton", "SIT OUT", -760, -120, 260, 40, active: false);
            table.ShowHandToggle = Ui.Toggle(t, "ShowHandToggle", null, -920, -160, false);
            table.ShowHandButton = Ui.Button(t, "ShowHandButton", "SHOW HAND", -760, -160, 260, 40, active: false);
            table.PostBigBlindToggle = Ui.Toggle(t, "PostBigBlindToggle", null, -920, -200, false);
            table.PostBigBlindButton = Ui.Button(t, "PostBigBlindButton", "POST BIG BLIND", -760, -200, 260, 40, active: false);
            table.FoldCheckToggle = Ui.Toggle(t, "FoldCheckToggle", null, -920, -240, false);
            table.FoldCheckButton = Ui.Button(t, "FoldCheckButton", "CHECK/FOLD", -760, -240, 260, 40, active: false);

            GameObject chat = Ui.Node("Chat", t, -720, -400, 440, 160);
            table.ChatController = chat.AddComponent<ChatController>();
            table.ChatController.ViewportImage = Ui.Picture(chat.transform, "Viewport", 0, 0, 440, 160);
            // The chat text is a child of the viewport image, 10 smaller on each side of it.
            table.ChatController.Content = Ui.Label(table.ChatController.ViewportImage.transform, "Content", string.Empty, 0, 0, 420, 150);
            table.ChatInputField = Ui.Input(t, "ChatInputField", -780, -510, 320, 40);
            table.SendChatButton = Ui.Button(t, "SendChatButton", "SEND", -560, -510, 100, 40);
            table.ChatToggleButton = Ui.Button(t, "ChatToggleButton", "HIDE", -880, -300, 120, 40);

            // Last, so it lies over the table. Rows that must stay in the right content have
            // "Selected" in their names.
            table.HandHistoryWindow = Ui.Node("HandHistoryWindow", t, 0, 0, 1200, 800, false);
            Transform window = table.HandHistoryWindow.transform;
            table.HandHistoryLeftContent = Ui.Node("HandHistoryLeftContent", window, -400, 0, 380, 700);
            table.HandHistoryRightContent = Ui.Node("HandHistoryRightContent", window, 190, 0, 780, 700);
            // The title and body for the chosen event live under the right pane, which holds the
            // rows marked "Selected".
            table.SelectedHandEventTitle = Ui.Label(table.HandHistoryRightContent.transform, "SelectedHandEventTitle", string.Empty, 0, 320, 760);
            table.SelectedHandEventText = Ui.Label(table.HandHistoryRightContent.transform, "SelectedHandEventText", string.Empty, 0, 0, 760, 560);
            table.CloseHandHistoryButton = Ui.Button(window, "CloseHandHistoryButton", "CLOSE", 520, 370, 120, 40);
            // The table keeps the same hand-event prefab reference as the history entries.
            table.HandEvent = handEvent;

            return go;
        }

        // A seat is a direct child of the table named Player1..PlayerN, as MoveSeats expects.
        private static SeatController Seat(Transform table, int index, Vector2 place, TableController controller)
        {
            // The node is 220x120 with a bare Image as its seat background. Seat and Table link
            // the controller both ways.
            GameObject go = Ui.Node("Player" + (index + 1), table, place.x, place.y, 220, 120);
            Transform t = go.transform;
            go.AddComponent<Image>();
            SeatController seat = go.AddComponent<SeatController>();
            seat.Index = index;
            seat.Table = controller;

            // The bet and the dealer coin lie between the seat and the table centre.
            Vector2 bet = place * -0.45f;
            Vector2 coin = place * -0.25f + new Vector2(80, 0);

            seat.Cards = Ui.Node("Cards", t, 0, 85, 160, 60, false);
            // All five card images are active (shown = 5), but the inactive Cards node hides the
            // whole row.
            seat.CardImages = CardRow(seat.Cards.transform, -60, 0, 5);
            // The name starts as "EMPTY SEAT". Chips starts hidden.
            seat.PlayerName = Ui.Label(t, "PlayerName", "EMPTY SEAT", 0, 20, 200).gameObject;
            seat.Chips = Ui.Label(t, "Chips", string.Empty, 0, -20, 200, 40, false).gameObject;

            seat.PlayerBet = Ui.Node("PlayerBet", t, bet.x, bet.y, 150, 40, false);
            seat.Bet = Ui.Label(seat.PlayerBet.transform, "Bet", string.Empty, 20, 0, 40, 40);
            // BetSize gets the Bet label's RectTransform.
            seat.PlayerBet.AddComponent<BetSize>().Bet = seat.Bet.rectTransform;
            // PlayerBetPos stays active at the same place as the hidden PlayerBet.
            seat.BetPosition = Ui.Node("PlayerBetPos", t, bet.x, bet.y, 150, 40);
            seat.CoinPosition = Ui.Node("CoinPosition", t, coin.x, coin.y, 40, 40);

            seat.BuyinButton = Ui.Button(t, "BuyinButton", "BUY IN", 0, -70, 160, 40).gameObject;
            // BUY IN starts shown and TIMEBANK starts hidden.
            seat.TimebankButton = Ui.Button(t, "TimebankButton", "TIMEBANK", 0, -115, 160, 40, active: false).gameObject;
            seat.SittingOutImage = Ui.Picture(t, "SittingOutImage", 0, 0, 220, 120, false).gameObject;
            Ui.Label(seat.SittingOutImage.transform, "Text", "SITTING OUT", 0, 0, 200);
            seat.TimerText = Ui.Label(t, "TimerText", string.Empty, 130, 40, 60, 40, false);
            seat.BadConnectionImage = Ui.Placeholder(t, "BadConnectionImage", -130, 40, 40, 40, false);

            // The message box floats above the seat at y = 150, with a bare Image behind its text.
            GameObject box = Ui.Node("MessageBox", t, 0, 150, 240, 50, false);
            box.AddComponent<Image>();
            seat.MessageBox = box.AddComponent<MessageBox>();
            seat.MessageBox.Text = Ui.Label(box.transform, "Text", string.Empty, 0, 0, 230, 50);

            return seat;
        }
    }
}
