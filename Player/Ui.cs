/*
 * Wraps Unity UI creation in short factory calls. Node makes a named, sized object, places it
 * under an optional parent and sets its active state. Every other call builds on Node, then adds
 * one component, and adds a child "Text" label where needed. A parentless object is placed in
 * screen units, which is why callers centre roots with Screen.width and Screen.height. Sprite
 * turns a Resources texture into a whole-texture sprite for Placeholder and for the card back.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Makes one UI object a call. Positions are local to the parent, sizes are the sizeDelta.
    /// </summary>
    internal static class Ui
    {
        // The active state is set before any component is added, so an inactive object gets no Awake.
        public static GameObject Node(string name, Transform parent, float x, float y, float width, float height, bool active = true)
        {
            GameObject go = new GameObject(name);
            RectTransform rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(width, height);

            if (parent != null)
            {
                // Passing false keeps the local values, so the size stays as given under the new
                // parent.
                rect.SetParent(parent, false);
            }

            // The position is set after parenting, so x and y are relative to the parent, or to
            // the screen when there is none.
            rect.localPosition = new Vector3(x, y, 0f);
            go.SetActive(active);
            return go;
        }

        // A full-screen root with a Canvas, centred on the screen as an overlay canvas is.
        public static GameObject Canvas(string name, bool active = true)
        {
            // The root is centred at half the screen size and matches the screen size.
            GameObject go = Node(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height, active);
            go.AddComponent<Canvas>();
            return go;
        }

        public static Text Label(Transform parent, string name, string text, float x, float y, float width = 300, float height = 40, bool active = true)
        {
            // The width and height default to 300x40.
            Text label = Node(name, parent, x, y, width, height, active).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Image Picture(Transform parent, string name, float x, float y, float width, float height, bool active = true)
        {
            return Node(name, parent, x, y, width, height, active).AddComponent<Image>();
        }

        // No art ships: an image the scripts show and hide gets a blank placeholder named after it.
        public static Image Placeholder(Transform parent, string name, float x, float y, float width, float height, bool active = true)
        {
            Image image = Picture(parent, name, x, y, width, height, active);
            // The sprite is loaded from Resources by the object's own name.
            image.sprite = Sprite(name);
            return image;
        }

        public static Button Button(Transform parent, string name, string label, float x, float y, float width = 200, float height = 50, UnityAction onClick = null, bool active = true)
        {
            Button button = Node(name, parent, x, y, width, height, active).AddComponent<Button>();
            // The caption is a child named "Text", the same size as the button. With no onClick,
            // the button has no listener.
            Label(button.transform, "Text", label, 0, 0, width, height);

            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            return button;
        }

        public static InputField Input(Transform parent, string name, float x, float y, float width = 400, float height = 50)
        {
            // Input has no active flag, so fields always start active. The inner label becomes the
            // field's textComponent.
            InputField field = Node(name, parent, x, y, width, height).AddComponent<InputField>();
            field.textComponent = Label(field.transform, "Text", string.Empty, 0, 0, width, height);
            return field;
        }

        public static Toggle Toggle(Transform parent, string name, string label, float x, float y, bool active = true)
        {
            // A toggle is always 40x40. A non-null label is added 160 to its right, 260 wide.
            Toggle toggle = Node(name, parent, x, y, 40, 40, active).AddComponent<Toggle>();

            if (label != null)
            {
                Label(toggle.transform, "Label", label, 160, 0, 260, 40);
            }

            return toggle;
        }

        public static Sprite Sprite(string path)
        {
            Texture2D texture = (Texture2D)Resources.Load(path);
            // The sprite covers the whole texture, with its pivot at the centre.
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
