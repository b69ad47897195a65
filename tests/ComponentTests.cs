/*
 * Checks small UI components and prompts on their own. Tests build bare GameObjects, mostly with
 * Make, set the fields each component needs and step time with Engine.Frame, RunFor or RunUntil.
 * The constructor resets the engine, points persistentDataPath at a fresh temporary folder and
 * records each logged message into logs, which the log-based tests search. Dispose resets again
 * and deletes the folder. The prompt tests call MakeGameManager before the prompt's first frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>
/// The small components and the prompt rules, each on objects built in the test.
/// </summary>
public class ComponentTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "pokerapp-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> logs = new List<string>();

    public ComponentTests()
    {
        Engine.Reset();
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        // xUnit creates a new instance for each test, so this list holds only the current test's
        // messages.
        Application.logMessageReceived += (condition, stackTrace, type) => logs.Add(condition);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Creates a GameObject, parents it when a parent is given, and returns the added component.
    /// </summary>
    private static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        return go.AddComponent<T>();
    }

    // The GameManager the prompts look up in Start; ClientManager is kept from starting (it needs the whole scene).
    private static void MakeGameManager()
    {
        GameObject manager = new GameObject("GameManager");
        SoundManager sound = manager.AddComponent<SoundManager>();
        sound.Clips = new AudioClip[0];
        ClientManager client = manager.AddComponent<ClientManager>();
        client.enabled = false;
        client.SoundManager = sound;
    }

    [Fact]
    public void MessageBoxFadesInThenOutAndANewMessageDropsThePendingFade()
    {
        MessageBox box = Make<MessageBox>("MessageBox");
        box.gameObject.AddComponent<Image>();
        box.Text = Make<Text>("Text", box.transform);
        CanvasRenderer text = box.Text.canvasRenderer;
        CanvasRenderer background = box.GetComponent<Image>().canvasRenderer;

        // Display starts both the text and the background near zero alpha, and both are fully
        // faded in within 0.6 s.
        box.Display("Fold", 1f);
        Assert.True(text.GetAlpha() < 0.1f && background.GetAlpha() < 0.1f);
        Engine.RunFor(0.6f);
        Assert.Equal("Fold", box.Text.text);
        Assert.True(text.GetAlpha() > 0.99f && background.GetAlpha() > 0.99f);

        // The first message's fade would start 0.4 s into the second one.
        box.Display("Raise", 1f);
        Engine.RunFor(0.7f);
        Assert.Equal("Raise", box.Text.text);
        Assert.True(text.GetAlpha() > 0.99f && background.GetAlpha() > 0.99f);

        // Both renderers have faded out 1.7 s after the second Display.
        Engine.RunFor(1f);
        Assert.True(text.GetAlpha() < 0.01f && background.GetAlpha() < 0.01f);
    }

    [Fact]
    public void InfoboxSetsTitleAndColourByTypeAndFollowsContentHeight()
    {
        InfoboxController box = Make<InfoboxController>("Infobox");
        box.gameObject.AddComponent<Image>();
        box.Title = Make<Text>("Title", box.transform);
        box.Content = Make<Text>("Content", box.transform);
        Image image = box.GetComponent<Image>();
        RectTransform rect = (RectTransform)box.transform;
        rect.sizeDelta = new Vector2(400f, 50f);
        // A frame runs first, so the component's first frame is done before Display is called.
        Engine.Frame();

        box.Display(InfoboxType.Success, "Saved.");
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal("Saved.", box.Content.text);
        Assert.Equal("SUCCESS!", box.Title.text);
        Color success = new Color(0.717f, 0.898f, 0.094f);
        Assert.Equal(success, image.color);

        // Another type keeps the title and colour, whichever set them.
        box.Display((InfoboxType)7, "Other.");
        Assert.Equal("Other.", box.Content.text);
        Assert.Equal("SUCCESS!", box.Title.text);
        Assert.Equal(success, image.color);

        box.Display(InfoboxType.Error, "Failed.");
        Assert.Equal("ERROR!", box.Title.text);
        Assert.Equal(new Color(0.972f, 0.235f, 0.207f), image.color);

        box.Display(InfoboxType.Information, "Note.");
        Assert.Equal("INFORMATION!", box.Title.text);
        Color information = new Color(0.07f, 0.623f, 0.866f);
        Assert.Equal(information, image.color);

        box.Display((InfoboxType)7, "Other.");
        Assert.Equal("INFORMATION!", box.Title.text);
        Assert.Equal(information, image.color);

        box.Content.rectTransform.sizeDelta = new Vector2(300f, 200f);
        Engine.Frame();
        // Height follows the content, so 200 of content plus 110 gives 310, and the width stays at
        // 400.
        Assert.Equal(new Vector2(400f, 310f), rect.sizeDelta);
    }

    [Fact]
    public void ConnectionNoticeSlidesAtSpeedScaledByScreenHeight()
    {
        Screen.SetResolution(960, 540, false);
        ConnectionNotice notice = Make<ConnectionNotice>("ConnectionNotice");
        notice.Speed = 600f;
        notice.Hidden = true;

        Engine.Frame();
        // At 540 pixels high, a speed of 600 moves the notice 300 units per second downward while
        // Hidden is set.
        Assert.Equal(-300f * Time.deltaTime, notice.transform.position.y, 3);
        Assert.True(Engine.RunUntil(() => notice.transform.position.y <= -200f, 5f));
        float bottom = notice.transform.position.y;
        Engine.Frame();
        // The notice stops moving once it reaches the bottom, and the same check is made at the
        // top below.
        Assert.Equal(bottom, notice.transform.position.y);

        notice.Hidden = false;
        Engine.Frame();
        Assert.Equal(bottom + 300f * Time.deltaTime, notice.transform.position.y, 3);
        Assert.True(Engine.RunUntil(() => notice.transform.position.y >= 0f, 5f));
        float top = notice.transform.position.y;
        Engine.Frame();
        Assert.Equal(top, notice.transform.position.y);
    }

    [Fact]
    public void BetSizeWidthIs110PlusTheBetWidth()
    {
        BetSize size = Make<BetSize>("BetSize");
        size.Bet = (RectTransform)new GameObject("Bet").transform;
        size.Bet.sizeDelta = new Vector2(40f, 20f);
        RectTransform rect = (RectTransform)size.transform;
        rect.sizeDelta = new Vector2(0f, 30f);

        Engine.Frame();
        // Width is 110 plus the bet's width (110 + 40 = 150, then 110 + 75 = 185), and the height
        // stays at 30.
        Assert.Equal(new Vector2(150f, 30f), rect.sizeDelta);

        size.Bet.sizeDelta = new Vector2(75f, 20f);
        Engine.Frame();
        Assert.Equal(new Vector2(185f, 30f), rect.sizeDelta);
    }

    [Fact]
    public void SetValueChangesToggleWithoutFiringListenersThatStayAttached()
    {
        Toggle toggle = Make<Toggle>("Toggle");
        int fired = 0;
        toggle.onValueChanged.AddListener(value => fired++);

        toggle.SetValue(true);
        Assert.True(toggle.isOn);
        Assert.Equal(0, fired);

        // A normal assignment still fires once, which shows SetValue left the listener attached.
        toggle.isOn = false;
        Assert.Equal(1, fired);
    }

    [Fact]
    public void TestHrefLogsLinkClicksOnlyWhileEnabled()
    {
        TextPic pic = Make<TextPic>("Rules");
        pic.text = "Read the <a href=rules>house rules</a>";
        testHref href = pic.gameObject.AddComponent<testHref>();

        // Clicking the link logs "Click on the " followed by the href value, here rules.
        ConsoleScreen.Click("Rules");
        Assert.Contains("Click on the rules", logs);

        logs.Clear();
        href.enabled = false;
        ConsoleScreen.Click("Rules");
        Assert.DoesNotContain(logs, line => line.StartsWith("Click on the"));
    }

    [Fact]
    public void TestDebugLogsTestAfterTheWait()
    {
        Test test = Make<Test>("Test");

        test.StartCoroutine(test.TestDebug(0.6f));
        // At 0.3 s into a 0.6 s wait, nothing has been logged yet.
        Engine.RunFor(0.3f);
        Assert.DoesNotContain("TEST", logs);
        Assert.True(Engine.RunUntil(() => logs.Contains("TEST"), 3f));
    }

    [Fact]
    public void AccordionAddsItsLayoutComponentsAndKeepsItsSettings()
    {
        Accordion accordion = Make<Accordion>("Accordion");

        // Adding the component by itself brings these three components and a default transition
        // duration of 0.3.
        Assert.NotNull(accordion.GetComponent<VerticalLayoutGroup>());
        Assert.NotNull(accordion.GetComponent<ContentSizeFitter>());
        Assert.NotNull(accordion.GetComponent<ToggleGroup>());
        Assert.Equal(0.3f, accordion.transitionDuration);

        accordion.transition = Accordion.Transition.Tween;
        accordion.transitionDuration = 0.5f;
        Assert.Equal(Accordion.Transition.Tween, accordion.transition);
        Assert.Equal(0.5f, accordion.transitionDuration);
    }

    [Fact]
    public void PromptControllerYesPassesOnlyParseableAmountsAndNoCloses()
    {
        MakeGameManager();
        PromptController buyin = Make<PromptController>("BuyinPrompt");
        buyin.gameObject.SetActive(false);
        buyin.text = Make<Text>("Text", buyin.transform);
        buyin.input = Make<InputField>("Input", buyin.transform);
        List<string> calls = new List<string>();

        buyin.Display("Buy in?", (amount, index) => calls.Add("yes " + amount + " " + index),
            (amount, index) => calls.Add("no " + amount + " " + index), 3);
        Engine.Frame();
        Assert.Equal("Buy in?", buyin.text.text);
        // An empty or non-numeric amount calls nothing. A parsed amount calls yes with the Display
        // index and leaves the prompt open.
        buyin.YesButton();
        buyin.input.text = "lots";
        buyin.YesButton();
        Assert.Empty(calls);
        buyin.input.text = "40";
        buyin.YesButton();
        Assert.Equal(new[] { "yes 40 3" }, calls);
        Assert.True(buyin.gameObject.activeSelf);

        buyin.NoButton();
        // No passes 0 and 0 instead of the typed amount or the index, and closes the prompt.
        Assert.Equal("no 0 0", calls[1]);
        Assert.False(buyin.gameObject.activeSelf);

        PromptController yesNo = Make<PromptController>("YesNoPrompt");
        yesNo.gameObject.SetActive(false);
        yesNo.text = Make<Text>("Text", yesNo.transform);
        // Without an input field, yes passes 0 and 0 and closes the prompt.
        yesNo.Display("Leave?", (amount, index) => calls.Add("yes " + amount + " " + index), null, 2);
        Engine.Frame();
        yesNo.YesButton();
        Assert.Equal("yes 0 0", calls[2]);
        Assert.False(yesNo.gameObject.activeSelf);
    }

    [Fact]
    public void PasswordPromptYesPassesTheInputAndNoPassesEmptyAndCloses()
    {
        MakeGameManager();
        PasswordPrompt prompt = Make<PasswordPrompt>("PasswordPrompt");
        prompt.text = Make<Text>("Text", prompt.transform);
        prompt.input = Make<InputField>("Input", prompt.transform);
        prompt.infoBox = Make<InfoboxController>("Infobox");
        prompt.infoBox.gameObject.SetActive(false);
        Engine.Frame();
        List<string> calls = new List<string>();

        prompt.Display("Table password", text => calls.Add("yes " + text), text => calls.Add("no " + text));
        Engine.Frame();
        prompt.input.text = "hunter2";
        // Yes passes the typed text and keeps the prompt open; No passes an empty string and
        // closes it.
        prompt.YesButton();
        Assert.Equal(new[] { "yes hunter2" }, calls);
        Assert.True(prompt.gameObject.activeSelf);

        prompt.NoButton();
        Assert.Equal("no ", calls[1]);
        Assert.False(prompt.gameObject.activeSelf);
    }
}
