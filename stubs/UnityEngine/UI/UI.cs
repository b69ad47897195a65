// Part of the stand-in for the Unity engine: the UI components (Canvas, graphics, selectables, layout).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }

        public float GetAlpha()
        {
            return alpha;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        // Moves the canvas renderer's alpha to the target over duration seconds of game time.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // ignoreTimeScale is ignored here; in Unity, true makes the fade run on unscaled time.
            Engine.StartFade(canvasRenderer, alpha, duration);
        }
    }

    public class Text : Graphic
    {
        private string value = string.Empty;

        public string text
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.normalColor = new Color(1f, 1f, 1f, 1f);
                block.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
                block.disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                block.colorMultiplier = 1f;
                block.fadeDuration = 0.1f;
                return block;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        internal bool IsClickable
        {
            get { return IsRunning && interactable; }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is not read, so any pointer button clicks; Unity's Button reacts only to
            // the left button.
            if (IsClickable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group;

        private bool on;

        // Setting a different value fires onValueChanged with it.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        // A click flips the toggle.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsClickable)
            {
                // group takes no part here: other toggles are not switched off and an on toggle
                // can be clicked off, while Unity's ToggleGroup turns the others off and, unless
                // allowSwitchOff is set, keeps the last one on.
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        private string value = string.Empty;

        public Text textComponent { get; set; }

        // Mirrors into textComponent and fires onValueChanged when the text changes; onEndEdit is not fired here.
        public string text
        {
            get { return value; }
            set
            {
                string newValue = value ?? string.Empty;
                bool changed = newValue != this.value;
                this.value = newValue;
                if (textComponent != null)
                {
                    textComponent.text = newValue;
                }
                if (changed)
                {
                    onValueChanged.Invoke(newValue);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public SliderEvent onValueChanged = new SliderEvent();

        private float min;
        private float max = 1f;
        private float current;

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current);
            }
        }

        // Clamped to minValue..maxValue; fires onValueChanged when it changes.
        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        private void Set(float newValue)
        {
            newValue = Mathf.Clamp(newValue, min, max);
            if (newValue == current)
            {
                return;
            }
            current = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    /// <summary>
    /// Empty here, so children are not stacked as Unity's VerticalLayoutGroup stacks them.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    /// <summary>
    /// Empty here, so nothing is resized to its content as Unity's ContentSizeFitter does.
    /// </summary>
    public class ContentSizeFitter : MonoBehaviour
    {
    }
}
