// Stand-in for FairyGUI's Timers, GTween/GTweener/TweenValue/EaseType, TypingEffect,
// DragDropManager and GObjectPool. Timers and tweens run on the UI clock (UIClock, ticked each frame).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class Timers
    {
        private class Entry
        {
            public float interval;
            public int repeat;
            public TimerCallback callback;
            public object param;
            public float elapsed;
        }

        internal class Engine : MonoBehaviour
        {
        }

        private static Timers _inst;
        private readonly List<Entry> _entries = new List<Entry>();
        private Engine _engine;

        public static Timers inst
        {
            get
            {
                UIClock.Ensure();
                return _inst ??= new Timers();
            }
        }

        internal static Timers instOrNull => _inst;

        internal static void Reset() => _inst = null;

        public void Add(float interval, int repeat, TimerCallback callback) => Add(interval, repeat, callback, null);

        /// <summary>Runs callback(param) every interval seconds, repeat times (0: until removed); adding it again restarts it.</summary>
        public void Add(float interval, int repeat, TimerCallback callback, object callbackParam)
        {
            Remove(callback);
            _entries.Add(new Entry { interval = interval, repeat = repeat, callback = callback, param = callbackParam });
        }

        public void Remove(TimerCallback callback)
        {
            _entries.RemoveAll(e => e.callback == callback);
        }

        /// <summary>Runs the coroutine on the engine's frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (_engine == null)
                _engine = new GameObject("[FairyGUI.Timers]").AddComponent<Engine>();
            return _engine.StartCoroutine(routine);
        }

        internal void Update(float dt)
        {
            foreach (Entry entry in _entries.ToArray())
            {
                if (!_entries.Contains(entry))
                    continue;
                entry.elapsed += dt;
                if (entry.elapsed < entry.interval)
                    continue;
                entry.elapsed = entry.interval > 0 ? entry.elapsed - entry.interval : 0;
                if (entry.repeat > 0 && --entry.repeat == 0)
                    _entries.Remove(entry);
                entry.callback(entry.param);
            }
        }
    }

    public delegate void GTweenCallback();

    public delegate void GTweenCallback1(GTweener tweener);

    /// <summary>Member order as in FairyGUI: the value is serialized in game data.</summary>
    public enum EaseType
    {
        Linear,
        SineIn,
        SineOut,
        SineInOut,
        QuadIn,
        QuadOut,
        QuadInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        QuartIn,
        QuartOut,
        QuartInOut,
        QuintIn,
        QuintOut,
        QuintInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        CircIn,
        CircOut,
        CircInOut,
        ElasticIn,
        ElasticOut,
        ElasticInOut,
        BackIn,
        BackOut,
        BackInOut,
        BounceIn,
        BounceOut,
        BounceInOut,
        Custom
    }

    public class TweenValue
    {
        public float x;
    }

    public static class GTween
    {
        /// <summary>The tween starts on a later tick, so callbacks chained after To() are in place.</summary>
        public static GTweener To(float startValue, float endValue, float duration)
        {
            var tweener = new GTweener(startValue, endValue, duration);
            UIClock.tweeners.Add(tweener);
            return tweener;
        }
    }

    public class GTweener
    {
        private readonly float _start;
        private readonly float _end;
        private readonly float _duration;
        private float _elapsed;
        private EaseType _ease = EaseType.Linear;
        private GTweenCallback1 _onUpdate;
        private GTweenCallback _onComplete;
        private GObject _target;
        private Action<float> _apply;

        internal GTweener(float start, float end, float duration)
        {
            _start = start;
            _end = end;
            _duration = duration;
            value.x = start;
        }

        public TweenValue value { get; } = new TweenValue();

        public GTweener SetEase(EaseType ease)
        {
            _ease = ease;
            return this;
        }

        public GTweener OnUpdate(GTweenCallback1 callback)
        {
            _onUpdate = callback;
            return this;
        }

        public GTweener OnComplete(GTweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }

        /// <summary>Drives a property of target; the tween dies with it.</summary>
        internal GTweener SetTarget(GObject target, Action<float> apply)
        {
            _target = target;
            _apply = apply;
            return this;
        }

        /// <summary>Stops the tween; with complete it jumps to the end and calls OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!UIClock.tweeners.Remove(this))
                return;
            if (complete)
                Step(_duration - _elapsed);
        }

        internal void Advance(float dt)
        {
            if (_target != null && _target.isDisposed)
                UIClock.tweeners.Remove(this);
            else
                Step(dt);
        }

        private void Step(float dt)
        {
            _elapsed += dt;
            float t = _duration <= 0 ? 1 : Math.Min(1, _elapsed / _duration);
            value.x = _start + (_end - _start) * Ease(_ease, t);
            _apply?.Invoke(value.x);
            _onUpdate?.Invoke(this);
            if (t < 1)
                return;
            UIClock.tweeners.Remove(this);
            _onComplete?.Invoke();
        }

        private static float Ease(EaseType ease, float t)
        {
            // Custom eases linearly in this stub. FairyGUI instead evaluates the custom curve
            // given to the tweener.
            if (ease == EaseType.Linear || ease == EaseType.Custom)
                return t;
            int family = ((int)ease - 1) / 3;
            switch (((int)ease - 1) % 3)
            {
                case 0: return EaseIn(family, t);
                case 1: return 1 - EaseIn(family, 1 - t);
                default: return t < 0.5f ? EaseIn(family, 2 * t) / 2 : 1 - EaseIn(family, 2 - 2 * t) / 2;
            }
        }

        /// <summary>The "in" curve of a family: Sine, Quad..Quint, Expo, Circ, Elastic, Back, Bounce.</summary>
        private static float EaseIn(int family, float t)
        {
            switch (family)
            {
                case 0: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case 5: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1 - (float)Math.Sqrt(1 - t * t);
                case 7: return t <= 0 || t >= 1 ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
                case 8: return t * t * (2.70158f * t - 1.70158f);
                case 9: return 1 - BounceOut(1 - t);
                default: return (float)Math.Pow(t, family + 1);
            }
        }

        private static float BounceOut(float t)
        {
            if (t < 1 / 2.75f)
                return 7.5625f * t * t;
            if (t < 2 / 2.75f)
                return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f)
                return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }

    /// <summary>Reveals the text of a text field one character per interval.</summary>
    public class TypingEffect
    {
        private readonly GTextField _textField;

        public TypingEffect(GTextField textField)
        {
            _textField = textField;
        }

        public void Start()
        {
            _textField._typed = 0;
        }

        public IEnumerator Print(float interval)
        {
            while (_textField._typed >= 0 && _textField._typed < _textField.shownLength)
            {
                _textField._typed++;
                yield return new WaitForSeconds(interval);
            }
            _textField._typed = -1;
        }
    }

    /// <summary>A drag started here ends when the host drops it on an object: onDrop gets sourceData.</summary>
    public class DragDropManager
    {
        private static DragDropManager _inst;
        private object _sourceData;

        public static DragDropManager inst => _inst ??= new DragDropManager();

        internal static void Reset() => _inst = null;

        public bool dragging { get; private set; }

        /// <summary>
        /// The source, icon and touch id are ignored in this stub: no drag agent appears. FairyGUI
        /// instead puts a loader showing the icon on the root and moves it with the pointer until
        /// the drop.
        /// </summary>
        public void StartDrag(GObject source, string icon, object sourceData, int touchPointID = -1)
        {
            _sourceData = sourceData;
            dragging = true;
        }

        public void Cancel()
        {
            dragging = false;
            _sourceData = null;
        }

        /// <summary>Fires onDrop on the first object from target up that listens to it.</summary>
        internal GObject Drop(GObject target)
        {
            object data = _sourceData;
            Cancel();
            for (GObject obj = target; obj != null; obj = obj.parent)
            {
                EventListener listener = obj.FindListener("onDrop");
                if (listener != null && listener.HasHandlers(false))
                {
                    obj.DispatchEvent("onDrop", data);
                    return obj;
                }
            }
            return null;
        }
    }

    /// <summary>Keeps returned objects by URL and hands them out again before creating new ones.</summary>
    public class GObjectPool
    {
        private readonly Dictionary<string, Queue<GObject>> _pool = new Dictionary<string, Queue<GObject>>();

        /// <summary>Nothing is displayed, so pooled objects need no manager transform to sit under.</summary>
        public GObjectPool(Transform manager)
        {
        }

        public GObject GetObject(string url)
        {
            string key = UIPackage.GetItemByURL(url)?.url ?? url;
            if (_pool.TryGetValue(key, out Queue<GObject> queue) && queue.Count > 0)
                return queue.Dequeue();
            return UIPackage.CreateObjectFromURL(url);
        }

        public void ReturnObject(GObject obj)
        {
            if (obj?.packageItem == null)
                return;
            if (!_pool.TryGetValue(obj.packageItem.url, out Queue<GObject> queue))
                _pool[obj.packageItem.url] = queue = new Queue<GObject>();
            if (!queue.Contains(obj))
                queue.Enqueue(obj);
        }
    }
}
