// Stand-in for Unity UI: UnityEngine.EventSystems (UIBehaviour, the pointer event data, the handler
// interfaces, EventTrigger) and, for the host, EventSystem.Send/Click/Drag, which deliver pointer and
// drag events to an object as Unity's input module would (there is no raycasting: the host names the
// object under the pointer).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        BeginDrag = 13,
        EndDrag = 14
    }

    /// <summary>Raises the entries of the event's type, in the order of the list.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> entries = new List<Entry>();

        public List<Entry> triggers
        {
            get { return entries; }
            set { entries = value; }
        }

        void Raise(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in entries.ToArray())
            {
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }

        public virtual void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }

        public virtual void OnPointerClick(PointerEventData eventData) { Raise(EventTriggerType.PointerClick, eventData); }

        public virtual void OnBeginDrag(PointerEventData eventData) { Raise(EventTriggerType.BeginDrag, eventData); }

        public virtual void OnDrag(PointerEventData eventData) { Raise(EventTriggerType.Drag, eventData); }

        public virtual void OnEndDrag(PointerEventData eventData) { Raise(EventTriggerType.EndDrag, eventData); }
    }

    /// <summary>
    /// The event system. The scripts never call it; the host uses its static members to touch the
    /// screen: the object it names stands for the one the pointer is over.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly Dictionary<EventTriggerType, Type> handlerTypes = new Dictionary<EventTriggerType, Type>
        {
            { EventTriggerType.PointerDown, typeof(IPointerDownHandler) },
            { EventTriggerType.PointerUp, typeof(IPointerUpHandler) },
            { EventTriggerType.PointerClick, typeof(IPointerClickHandler) },
            { EventTriggerType.BeginDrag, typeof(IBeginDragHandler) },
            { EventTriggerType.Drag, typeof(IDragHandler) },
            { EventTriggerType.EndDrag, typeof(IEndDragHandler) }
        };

        /// <summary>The first object from go up its parents with an enabled handler of that type, or null.</summary>
        static GameObject HandlerOf(GameObject go, EventTriggerType type)
        {
            var handler = handlerTypes[type];
            for (var t = go != null && go.activeInHierarchy ? go.transform : null; t != null; t = t.parent)
            {
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if (handler.IsInstanceOfType(c) && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>Calls the handlers of that type on every enabled component of go (no search up the parents).</summary>
        static bool Execute(GameObject go, EventTriggerType type, PointerEventData data)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var handler = handlerTypes[type];
            bool handled = false;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!handler.IsInstanceOfType(c) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                handled = true;
                try
                {
                    switch (type)
                    {
                        case EventTriggerType.PointerDown: ((IPointerDownHandler)c).OnPointerDown(data); break;
                        case EventTriggerType.PointerUp: ((IPointerUpHandler)c).OnPointerUp(data); break;
                        case EventTriggerType.PointerClick: ((IPointerClickHandler)c).OnPointerClick(data); break;
                        case EventTriggerType.BeginDrag: ((IBeginDragHandler)c).OnBeginDrag(data); break;
                        case EventTriggerType.Drag: ((IDragHandler)c).OnDrag(data); break;
                        case EventTriggerType.EndDrag: ((IEndDragHandler)c).OnEndDrag(data); break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handled;
        }

        /// <summary>
        /// Host: one event over target: the first object from target up its parents that handles it
        /// gets it, on each of its enabled handlers (how Unity's input module sends each event).
        /// Returns that object, or null if none handles it.
        /// </summary>
        public static GameObject Send(GameObject target, EventTriggerType type, PointerEventData data)
        {
            var go = HandlerOf(target, type);
            if (go != null) Execute(go, type, data);
            return go;
        }

        /// <summary>Host: a tap at position over target: PointerDown, PointerUp, then PointerClick.</summary>
        public static void Click(GameObject target, Vector2 position = default(Vector2))
        {
            var data = new PointerEventData { position = position, pressPosition = position };
            var pressed = Send(target, EventTriggerType.PointerDown, data) ?? HandlerOf(target, EventTriggerType.PointerClick);
            Execute(pressed, EventTriggerType.PointerUp, data);
            if (pressed != null && pressed == HandlerOf(target, EventTriggerType.PointerClick)) Execute(pressed, EventTriggerType.PointerClick, data);
        }

        /// <summary>
        /// Host: a drag that starts over target at from and ends at to, in steps even moves, with one
        /// frame (Host.RunFrame(frameTime)) after the press and after each move: PointerDown, then
        /// BeginDrag and the first Drag on the first move (and PointerUp then, if the pressed object is
        /// not the dragged one), Drag on each move; on release PointerUp, then EndDrag. No click.
        /// </summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps = 5, float frameTime = 1f / 60f)
        {
            var data = new PointerEventData { position = from, pressPosition = from };
            var pressed = Send(target, EventTriggerType.PointerDown, data) ?? HandlerOf(target, EventTriggerType.PointerClick);
            var dragged = HandlerOf(target, EventTriggerType.Drag);
            Host.RunFrame(frameTime);
            for (int i = 1; i <= steps; i++)
            {
                var position = Vector2.Lerp(from, to, (float)i / steps);
                data.delta = position - data.position;
                data.position = position;
                if (i == 1)
                {
                    Execute(dragged, EventTriggerType.BeginDrag, data);
                    if (pressed != dragged)
                    {
                        Execute(pressed, EventTriggerType.PointerUp, data);
                        pressed = null;
                    }
                }
                Execute(dragged, EventTriggerType.Drag, data);
                Host.RunFrame(frameTime);
            }
            Execute(pressed, EventTriggerType.PointerUp, data);
            Execute(dragged, EventTriggerType.EndDrag, data);
        }
    }
}
