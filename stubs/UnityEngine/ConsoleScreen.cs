// Part of the stand-in for the Unity engine: the console screen, the host's display and input for the player loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Drives the engine from text commands. Run reads input lines on a background thread and
    /// executes at most one of them between paced calls to Engine.Frame. It stops on quit or when
    /// input runs out, and both ways out call Engine.Quit. Execute parses click, type, key, wait,
    /// show and quit, and turns an ArgumentException into one "error:" line on the output. Click
    /// and Type find their object with GameObject.Find and log script exceptions instead of letting
    /// them escape. Show prints each active object that has a described part or a descendant with
    /// one, and a button's label or an input field's text component is not printed again as plain
    /// text.
    /// </summary>
    public static class ConsoleScreen
    {
        private static bool quitRequested;

        internal static void Reset()
        {
            quitRequested = false;
        }

        // Paced frames; lines read on a background thread run between frames, one a frame. quit or end of input ends it.
        public static void Run(TextReader input, TextWriter output)
        {
            quitRequested = false;
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Stopwatch watch = Stopwatch.StartNew();
            double next = 0;
            while (true)
            {
                Engine.Frame();
                string line;
                if (lines.TryTake(out line))
                {
                    Execute(line, output);
                    output.Flush();
                    if (quitRequested)
                    {
                        return;
                    }
                    // A wait ran frames of its own.
                    next = watch.Elapsed.TotalSeconds;
                }
                else if (lines.IsCompleted)
                {
                    Engine.Quit();
                    return;
                }
                next = Engine.Pace(watch, next);
            }
        }

        // One command: click PATH | type PATH TEXT | key NAME | wait SECONDS | show | quit. Errors print one line.
        public static void Execute(string line, TextWriter output)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0)
            {
                return;
            }
            int space = trimmed.IndexOf(' ');
            string command = space < 0 ? trimmed : trimmed.Substring(0, space);
            string rest = space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();
            try
            {
                switch (command.ToLowerInvariant())
                {
                    case "click":
                        Click(rest);
                        break;
                    case "type":
                        int split = rest.IndexOf(' ');
                        Type(split < 0 ? rest : rest.Substring(0, split), split < 0 ? string.Empty : rest.Substring(split + 1));
                        break;
                    case "key":
                        Key(rest);
                        break;
                    case "wait":
                        float seconds;
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        {
                            throw new ArgumentException("wait needs a number of seconds");
                        }
                        Engine.RunFor(seconds);
                        break;
                    case "show":
                        output.Write(Show());
                        break;
                    case "quit":
                        quitRequested = true;
                        Engine.Quit();
                        break;
                    default:
                        throw new ArgumentException("unknown command: " + command);
                }
            }
            catch (ArgumentException e)
            {
                output.WriteLine("error: " + e.Message);
            }
        }

        // Button (onClick when interactable), Toggle (flips) or pointer-click handlers, on the object or its nearest ancestor that has one.
        public static void Click(string path)
        {
            GameObject target = FindOrThrow(path);
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                List<IPointerClickHandler> handlers = t.gameObject.ComponentsOf<IPointerClickHandler>();
                if (handlers.Count == 0)
                {
                    continue;
                }
                foreach (IPointerClickHandler handler in handlers)
                {
                    try
                    {
                        handler.OnPointerClick(new PointerEventData());
                    }
                    catch (Exception e)
                    {
                        Engine.LogScriptException(e);
                    }
                }
                return;
            }
            throw new ArgumentException(path + " has nothing to click");
        }

        // Sets the InputField's text, then ends the edit with it (onEndEdit).
        public static void Type(string path, string text)
        {
            InputField field = FindOrThrow(path).GetComponent<InputField>();
            if (field == null)
            {
                throw new ArgumentException(path + " is not an input field");
            }
            if (!field.IsClickable)
            {
                return;
            }
            try
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            }
            catch (Exception e)
            {
                Engine.LogScriptException(e);
            }
        }

        public static void Key(string name)
        {
            Input.Press(name);
        }

        // One line an object: "name: part | part", indented two spaces a level; ancestors on the way are plain names.
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            foreach (Transform root in Engine.roots.ToArray())
            {
                if (root.gameObject.activeSelf)
                {
                    ShowObject(root.gameObject, 0, text, new HashSet<Text>());
                }
            }
            return text.ToString();
        }

        private static GameObject FindOrThrow(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null)
            {
                throw new ArgumentException(path + " not found");
            }
            return go;
        }

        private static bool ShowObject(GameObject go, int depth, StringBuilder text, HashSet<Text> labels)
        {
            StringBuilder below = new StringBuilder();
            List<string> parts = Describe(go, labels);
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    ShowObject(child.gameObject, depth + 1, below, labels);
                }
            }
            if (parts.Count == 0 && below.Length == 0)
            {
                return false;
            }
            text.Append(' ', depth * 2).Append(go.name);
            if (parts.Count > 0)
            {
                text.Append(": ").Append(string.Join(" | ", parts));
            }
            text.Append('\n').Append(below);
            return true;
        }

        private static List<string> Describe(GameObject go, HashSet<Text> labels)
        {
            List<string> parts = new List<string>();
            foreach (Component component in go.components.ToArray())
            {
                if (component is Behaviour behaviour && !behaviour.enabled)
                {
                    continue;
                }
                if (component is Button button)
                {
                    Text label = go.GetComponentInChildren<Text>();
                    if (label != null)
                    {
                        labels.Add(label);
                    }
                    parts.Add("button " + Quote(label != null ? label.text : string.Empty) + Colour(button.colors.normalColor) + Disabled(button));
                }
                else if (component is Toggle toggle)
                {
                    parts.Add("toggle " + (toggle.isOn ? "on" : "off") + Disabled(toggle));
                }
                else if (component is InputField field)
                {
                    if (field.textComponent != null)
                    {
                        labels.Add(field.textComponent);
                    }
                    parts.Add("input " + Quote(field.text) + Disabled(field));
                }
                else if (component is Slider slider)
                {
                    parts.Add(string.Format(CultureInfo.InvariantCulture, "slider {0} ({1}..{2})", slider.value, slider.minValue, slider.maxValue) + Disabled(slider));
                }
                else if (component is Text label && !labels.Contains(label) && label.text.Trim().Length > 0 && Visible(label))
                {
                    parts.Add("text " + Quote(label.text) + Colour(label.color));
                }
                else if (component is Image image && image.sprite != null && Visible(image))
                {
                    parts.Add("image " + image.sprite.name + Colour(image.color));
                }
            }
            return parts;
        }

        // Faded out (CrossFadeAlpha) or fully transparent graphics show nothing.
        private static bool Visible(Graphic graphic)
        {
            CanvasRenderer renderer = graphic.canvasRenderer;
            return graphic.color.a > 0f && (renderer == null || renderer.GetAlpha() > 0f);
        }

        // " #RRGGBB", with the alpha where it is under 1; white prints nothing.
        private static string Colour(Color color)
        {
            if (color == Color.white)
            {
                return string.Empty;
            }
            string rgb = string.Format(" #{0:X2}{1:X2}{2:X2}", (int)Math.Round(color.r * 255), (int)Math.Round(color.g * 255), (int)Math.Round(color.b * 255));
            return color.a < 1f ? rgb + ((int)Math.Round(color.a * 255)).ToString("X2") : rgb;
        }

        private static string Disabled(Selectable selectable)
        {
            return selectable.interactable ? string.Empty : " (disabled)";
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
        }
    }
}
