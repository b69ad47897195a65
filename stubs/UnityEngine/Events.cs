// Part of the stand-in for the Unity engine: UnityEvent, pointer event interfaces and the SceneManagement namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        // For Instantiate: a new event whose listeners aimed inside the copied hierarchy are aimed at the copies.
        internal UnityEventBase CloneFor(IDictionary<Object, Object> copies)
        {
            UnityEventBase clone = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate listener in listeners)
            {
                Object target = listener.Target as Object;
                Object copy;
                if (target != null && copies.TryGetValue(target, out copy))
                {
                    clone.listeners.Add(Delegate.CreateDelegate(listener.GetType(), copy, listener.Method));
                }
                else
                {
                    clone.listeners.Add(listener);
                }
            }
            return clone;
        }
    }

    /// <summary>
    /// Only runtime listeners exist in this stub; Unity's UnityEvent also has persistent calls set
    /// in the Inspector and a RemoveAllListeners method.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate listener in listeners.ToArray())
            {
                ((UnityAction)listener)();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in listeners.ToArray())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty in this stub, whereas Unity's PointerEventData carries the pointer position, the
    /// button and other details.
    /// </summary>
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    // Only here so that the namespace exists.
    public static class SceneManager
    {
    }
}
