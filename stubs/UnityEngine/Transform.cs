// Part of the stand-in for the Unity engine: the hierarchy (Transform) and UI layout rectangles (RectTransform).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Vector3 localScale { get; set; } = Vector3.one;

        // World position is the parent's world position plus the local one; rotation and scale are ignored.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        internal List<Transform> Siblings
        {
            get { return parentTransform != null ? parentTransform.children : Engine.roots; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        // null makes the object a root; worldPositionStays keeps its world position.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform || owner.destroyed)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    return;
                }
            }
            bool wasActive = owner.activeInHierarchy;
            Vector3 world = position;
            Siblings.Remove(this);
            parentTransform = parent;
            Siblings.Add(this);
            // Only the position is carried over here; Unity's worldPositionStays also keeps the
            // world rotation and scale.
            if (worldPositionStays)
            {
                position = world;
            }
            bool nowActive = owner.activeInHierarchy;
            if (!wasActive && nowActive)
            {
                Engine.Activate(owner);
            }
            else if (wasActive && !nowActive)
            {
                Engine.Deactivate(owner);
            }
        }

        // Enumerates a snapshot, so callers may destroy or move children meanwhile.
        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }

        // A child name or path below this transform; inactive children are found too.
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.owner.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(Siblings.Count);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// Stored apart from localPosition in this stub, so setting one leaves the other and
        /// position unchanged; in Unity anchoredPosition and localPosition move together.
        /// </summary>
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Scale(sizeDelta, pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Scale(change, pivot);
            }
        }

        // Size is sizeDelta plus the anchors' share of the parent's size; a root's parent is the screen.
        public Rect rect
        {
            get
            {
                RectTransform parentRect = parentTransform as RectTransform;
                float parentWidth = parentRect != null ? parentRect.rect.width : Screen.width;
                float parentHeight = parentRect != null ? parentRect.rect.height : Screen.height;
                float width = sizeDelta.x + (anchorMax.x - anchorMin.x) * parentWidth;
                float height = sizeDelta.y + (anchorMax.y - anchorMin.y) * parentHeight;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            bool fromEnd = edge == Edge.Right || edge == Edge.Top;
            float anchor = fromEnd ? 1f : 0f;
            int axis = horizontal ? 0 : 1;
            float pivotOnAxis = horizontal ? pivot.x : pivot.y;
            float position = fromEnd ? -inset - size * (1f - pivotOnAxis) : inset + size * pivotOnAxis;

            anchorMin = With(anchorMin, axis, anchor);
            anchorMax = With(anchorMax, axis, anchor);
            sizeDelta = With(sizeDelta, axis, size);
            anchoredPosition = With(anchoredPosition, axis, position);
        }

        internal void CopyValuesFrom(RectTransform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            anchorMin = other.anchorMin;
            anchorMax = other.anchorMax;
            pivot = other.pivot;
            sizeDelta = other.sizeDelta;
            anchoredPosition = other.anchoredPosition;
        }

        private static Vector2 Scale(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        private static Vector2 With(Vector2 v, int axis, float value)
        {
            return axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);
        }
    }
}
