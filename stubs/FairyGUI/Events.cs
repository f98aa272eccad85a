// Stand-in for FairyGUI's event system: EventCallback0/1, EventListener, EventContext, InputEvent
// and the dispatcher base shared by GObject, Controller and the Stage (capture, then bubbling).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public delegate void EventCallback1(EventContext context);

    public class InputEvent
    {
        public KeyCode keyCode;
        public int button;
    }

    public class EventContext
    {
        public string type;
        public object sender;
        public object initiator;
        public object data;
        public InputEvent inputEvent = new InputEvent();
        internal bool _stopsPropagation;
        internal bool _defaultPrevented;

        public bool isDefaultPrevented => _defaultPrevented;

        public void StopPropagation()
        {
            _stopsPropagation = true;
        }

        public void PreventDefault()
        {
            _defaultPrevented = true;
        }
    }

    /// <summary>
    /// Handlers of one event of one owner, both callback kinds in one ordered list. Adding a
    /// handler again moves it to the end; a dispatch runs the handlers present when it began.
    /// </summary>
    public class EventListener
    {
        private struct Entry
        {
            public Delegate callback;
            public bool capture;
        }

        private readonly EventDispatcher _owner;
        private readonly string _type;
        private readonly List<Entry> _entries = new List<Entry>();

        internal EventListener(EventDispatcher owner, string type)
        {
            _owner = owner;
            _type = type;
        }

        public void Add(EventCallback0 callback) => Put(callback, false);

        public void Add(EventCallback1 callback) => Put(callback, false);

        public void AddCapture(EventCallback1 callback) => Put(callback, true);

        public void Remove(EventCallback1 callback) => Take(callback, false);

        public void RemoveCapture(EventCallback1 callback) => Take(callback, true);

        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>Runs the handlers with sender = owner and no data.</summary>
        public void Call()
        {
            Invoke(new EventContext { type = _type, sender = _owner, initiator = _owner }, false);
        }

        internal bool HasHandlers(bool capture) => _entries.Exists(e => e.capture == capture);

        internal void Invoke(EventContext context, bool capture)
        {
            if (_entries.Count == 0)
                return;
            context.sender = _owner;
            foreach (Entry entry in _entries.ToArray())
            {
                if (entry.capture != capture)
                    continue;
                if (entry.callback is EventCallback1 cb1)
                    cb1(context);
                else
                    ((EventCallback0)entry.callback)();
            }
        }

        private void Put(Delegate callback, bool capture)
        {
            if (callback == null)
                return;
            Take(callback, capture);
            _entries.Add(new Entry { callback = callback, capture = capture });
        }

        private void Take(Delegate callback, bool capture)
        {
            _entries.RemoveAll(e => e.capture == capture && Equals(e.callback, callback));
        }
    }

    /// <summary>Owner of named listeners; the dispatch helpers run capture and bubble phases.</summary>
    public class EventDispatcher
    {
        private Dictionary<string, EventListener> _listeners;

        internal EventListener GetListener(string type)
        {
            _listeners ??= new Dictionary<string, EventListener>();
            if (!_listeners.TryGetValue(type, out EventListener listener))
                _listeners[type] = listener = new EventListener(this, type);
            return listener;
        }

        internal EventListener FindListener(string type)
        {
            EventListener listener = null;
            _listeners?.TryGetValue(type, out listener);
            return listener;
        }

        /// <summary>Fires the event on this object only.</summary>
        internal EventContext DispatchEvent(string type, object data, object initiator = null, InputEvent inputEvent = null)
        {
            var context = new EventContext { type = type, initiator = initiator ?? this, data = data, inputEvent = inputEvent ?? new InputEvent() };
            FindListener(type)?.Invoke(context, false);
            return context;
        }

        /// <summary>
        /// Capture handlers from the top of the chain down, then bubble handlers from the initiator
        /// up; StopPropagation ends both. <paramref name="onReached"/> runs before each object's
        /// bubble handlers (button and list reactions).
        /// </summary>
        internal static EventContext Propagate(IList<EventDispatcher> chain, string type, object initiator,
            InputEvent inputEvent, Action<EventDispatcher> onReached = null)
        {
            var context = new EventContext { type = type, initiator = initiator, inputEvent = inputEvent ?? new InputEvent() };
            for (int i = chain.Count - 1; i >= 0 && !context._stopsPropagation; i--)
                chain[i].FindListener(type)?.Invoke(context, true);
            for (int i = 0; i < chain.Count && !context._stopsPropagation; i++)
            {
                onReached?.Invoke(chain[i]);
                chain[i].FindListener(type)?.Invoke(context, false);
            }
            return context;
        }
    }
}
