// Part of the stand-in for the Unity engine: Unity UI Extensions' TextPic, a text with clickable <a href=NAME> links.
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text, IPointerClickHandler
    {
        public class HrefClickEvent : UnityEvent<string>
        {
        }

        public HrefClickEvent onHrefClick = new HrefClickEvent();

        // There is no pointer position here: a click hits the first link in the text.
        public void OnPointerClick(PointerEventData eventData)
        {
            Match link = Regex.Match(text, "<a href=([^>]+)>");
            if (link.Success && IsRunning)
            {
                onHrefClick.Invoke(link.Groups[1].Value);
            }
        }
    }
}
