// Part of the stand-in for the Unity engine: Object.Instantiate, the copy of a game object with its hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            Component sourceComponent = original as Component;
            if (source == null && sourceComponent == null)
            {
                return original.ShallowCopy();
            }
            if (source == null)
            {
                source = sourceComponent.gameObject;
            }

            Dictionary<Object, Object> copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, copies);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(copies))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, copies);
                }
            }

            Engine.roots.Add(copy.transform);
            if (copy.activeSelf)
            {
                Engine.Activate(copy);
            }
            return source == original ? copy : copies[original];
        }

        // Builds the copied objects and components (through their constructors) without running any lifecycle.
        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies)
        {
            // The copy keeps the original name, whereas Unity appends "(Clone)" to the name of an
            // instantiated object.
            GameObject copy = new GameObject(original.name, false);
            copy.tag = original.tag;
            copy.activeSelfValue = original.activeSelfValue;
            ((RectTransform)copy.transform).CopyValuesFrom((RectTransform)original.transform);
            copies[original] = copy;
            copies[original.transform] = copy.transform;

            foreach (Component component in original.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component newComponent = (Component)Activator.CreateInstance(component.GetType(), true);
                newComponent.owner = copy;
                copy.components.Add(newComponent);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)newComponent).enabledValue = behaviour.enabledValue;
                }
                copies[component] = newComponent;
            }

            foreach (Transform child in original.transform.children)
            {
                if (child.owner.destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyTree(child.owner, copies);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        // Scripts: the fields Unity serializes. This stand-in's own components: all their fields.
        private static void CopyFields(Object original, Object copy, Dictionary<Object, Object> copies)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type type = original.GetType(); !IsEngineBase(type); type = type.BaseType)
            {
                bool ownType = type.Assembly == engine;
                foreach (FieldInfo field in type.GetFields(DeclaredFields))
                {
                    if (!ownType && !IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(copy, CopyValue(field.GetValue(original), copies));
                }
            }
        }

        private static bool IsEngineBase(Type type)
        {
            return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) || type == typeof(Object);
        }

        // Public or [SerializeField] fields; delegates and generic collections other than List<T> are not serialized by Unity.
        private static bool IsSerialized(FieldInfo field)
        {
            // Public fields marked [NonSerialized] pass this check and are copied, whereas Unity
            // skips them.
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            if (field.IsInitOnly)
            {
                return false;
            }
            Type type = field.FieldType;
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            return !type.IsGenericType || type.GetGenericTypeDefinition() == typeof(List<>) || typeof(UnityEventBase).IsAssignableFrom(type);
        }

        // References into the copied hierarchy point at the copies; arrays, lists and events are new.
        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value == null)
            {
                return null;
            }
            Object unityObject = value as Object;
            if (!ReferenceEquals(unityObject, null))
            {
                Object copy;
                return copies.TryGetValue(unityObject, out copy) ? copy : value;
            }
            UnityEventBase unityEvent = value as UnityEventBase;
            if (unityEvent != null)
            {
                return unityEvent.CloneFor(copies);
            }
            Array array = value as Array;
            // A multi-dimensional array falls through and is shared with the original, although
            // Unity does not serialize such arrays.
            if (array != null && array.Rank == 1)
            {
                Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    newArray.SetValue(CopyValue(array.GetValue(i), copies), i);
                }
                return newArray;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    newList.Add(CopyValue(item, copies));
                }
                return newList;
            }
            // Anything else, such as an instance of a [Serializable] class, is shared with the
            // original, whereas Unity's copy gets its own instance built from the serialized data.
            return value;
        }
    }
}
