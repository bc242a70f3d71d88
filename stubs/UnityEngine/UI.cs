/*
 * Stand-in for Unity's UI, event and event-system classes: plain components holding the values
 * the scripts set and read, click events with persistent targets, and the selected object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// Persistent calls (a target component and a public method name, set by the scene builder)
    /// run first, then the listeners added at run time. Only persistent calls are copied with
    /// their object.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        private readonly List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void AddPersistentListener(Object target, string method)
        {
            persistent.Add(new KeyValuePair<Object, string>(target, method));
        }

        public void Invoke()
        {
            foreach (KeyValuePair<Object, string> call in persistent.ToList())
            {
                Run(() => call.Key.GetType().GetMethod(call.Value, Type.EmptyTypes).Invoke(call.Key, null));
            }
            foreach (UnityAction call in listeners.ToList())
            {
                Run(() => call());
            }
        }

        private static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
            }
        }

        internal UnityEvent CopyPersistent(Dictionary<object, object> map)
        {
            UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (KeyValuePair<Object, string> call in persistent)
            {
                copy.persistent.Add(new KeyValuePair<Object, string>(map.TryGetValue(call.Key, out object target) ? (Object)target : call.Key, call.Value));
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public FontStyle fontStyle;
        public bool resizeTextForBestFit;
    }

    public class Image : Graphic
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        /// <summary>
        /// The next Selectable of the scene in hierarchy order, or null after the last.
        /// </summary>
        public Selectable FindSelectableOnDown()
        {
            // Hierarchy order stands in for navigation here, whereas Unity follows the
            // selectable's navigation settings, by default searching by position on screen.
            List<Selectable> all = Engine.Hierarchy().SelectMany(o => o.components.OfType<Selectable>()).ToList();
            int index = all.IndexOf(this);
            return index >= 0 && index + 1 < all.Count ? all[index + 1] : null;
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }

    public class InputField : Selectable
    {
        public string text = "";

        /// <summary>
        /// The body is empty in this stub, whereas Unity's InputField activates the field for
        /// editing on a left click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake()
        {
            current = this;
        }

        /// <summary>
        /// The selected object is only stored here and the event-data argument is ignored, whereas
        /// Unity also sends deselect and select events to the previous and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null)
        {
            currentSelectedGameObject = selected;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
