// Stand-in for FairyGUI's GComponent (display list, controllers, transitions, per-frame OnUpdate),
// Controller (pages, onChanged) and Transition (timed play on the UI clock, hooks, callbacks).
using System;
using System.Collections.Generic;
using FairyGUI.Utils;

namespace FairyGUI
{
    public class GComponent : GObject
    {
        internal readonly List<GObject> _children = new List<GObject>();
        internal readonly List<Controller> _controllers = new List<Controller>();
        internal readonly List<Transition> _transitions = new List<Transition>();
        private Container _container;

        public bool fairyBatching;
        public bool opaque = true;

        public Container container => _container ??= new Container();

        public ScrollPane scrollPane { get; protected set; }

        public int numChildren => _children.Count;

        /// <summary>Adds on top; a child already here moves to the top.</summary>
        public GObject AddChild(GObject child) => AddChildAt(child, _children.Count);

        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child.parent == this)
            {
                SetChildIndex(child, index);
                return child;
            }
            child.RemoveFromParent();
            // Here an index past the end puts the child on top, and only a negative index throws
            // (from List.Insert); FairyGUI throws for any index outside 0 to numChildren.
            _children.Insert(Math.Min(index, _children.Count), child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child) => RemoveChild(child, false);

        public GObject RemoveChild(GObject child, bool dispose)
        {
            int index = _children.IndexOf(child);
            if (index >= 0)
                RemoveChildAt(index, dispose);
            return child;
        }

        public GObject RemoveChildAt(int index, bool dispose = false)
        {
            GObject child = GetChildAt(index);
            bool wasOnStage = onStage;
            _children.RemoveAt(index);
            child.parent = null;
            if (wasOnStage)
                NotifyRemovedFromStage(child);
            if (dispose)
                child.Dispose();
            return child;
        }

        public void RemoveChildren()
        {
            while (_children.Count > 0)
                RemoveChildAt(_children.Count - 1);
        }

        public void SetChildIndex(GObject child, int index)
        {
            int old = _children.IndexOf(child);
            if (old < 0)
                throw new ArgumentException("Not a child of this container");
            _children.RemoveAt(old);
            _children.Insert(Math.Max(0, Math.Min(index, _children.Count)), child);
        }

        public GObject GetChildAt(int index)
        {
            if (index < 0 || index >= _children.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Invalid child index " + index + " in " + name);
            return _children[index];
        }

        public GObject GetChild(string childName) => _children.Find(c => c.name == childName);

        public int GetChildIndex(GObject child) => _children.IndexOf(child);

        public GObject[] GetChildren() => _children.ToArray();

        public bool IsAncestorOf(GObject obj)
        {
            for (GComponent p = obj?.parent; p != null; p = p.parent)
            {
                if (p == this)
                    return true;
            }
            return false;
        }

        public Controller GetControllerAt(int index) => _controllers[index];

        public Controller GetController(string controllerName) => _controllers.Find(c => c.name == controllerName);

        public Transition GetTransitionAt(int index) => _transitions[index];

        /// <summary>Called once after the children, controllers and transitions exist (xml is null).</summary>
        public virtual void ConstructFromXML(XML xml)
        {
        }

        /// <summary>Called each frame while the component is on stage and visible.</summary>
        protected virtual void OnUpdate()
        {
        }

        internal void UpdateTree()
        {
            if (!internalVisible)
                return;
            OnUpdate();
            foreach (GObject child in _children.ToArray())
            {
                if (child is GComponent com && com.parent == this)
                    com.UpdateTree();
            }
        }

        private static void NotifyRemovedFromStage(GObject obj)
        {
            obj.DispatchEvent("onRemovedFromStage", null);
            if (obj is GComponent com)
            {
                foreach (GObject child in com._children.ToArray())
                    NotifyRemovedFromStage(child);
            }
        }

        public override void Dispose()
        {
            if (isDisposed)
                return;
            foreach (Transition transition in _transitions)
                transition.Stop(false, false);
            foreach (GObject child in _children.ToArray())
                child.Dispose();
            base.Dispose();
        }
    }

    public class Controller : EventDispatcher
    {
        public string name;
        internal readonly List<string> _pageNames = new List<string>();
        internal readonly List<GButton> _buttons = new List<GButton>();
        /// <summary>What children show on which page (display gears), run on each page change.</summary>
        internal readonly List<Action> _gears = new List<Action>();
        private int _selectedIndex = -1;

        public GComponent parent { get; internal set; }

        public int pageCount => _pageNames.Count;

        public string selectedPage => _selectedIndex >= 0 ? _pageNames[_selectedIndex] : null;

        public EventListener onChanged => GetListener("onChanged");

        /// <summary>Setting another page raises onChanged; a page past the last throws.</summary>
        public int selectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex)
                    return;
                SetSelectedIndex(value);
                DispatchEvent("onChanged", null);
            }
        }

        /// <summary>Changes the page without raising onChanged.</summary>
        public void SetSelectedIndex(int value)
        {
            if (value < -1 || value >= _pageNames.Count)
                throw new IndexOutOfRangeException("" + value);
            if (value == _selectedIndex)
                return;
            _selectedIndex = value;
            foreach (GButton button in _buttons.ToArray())
                button.OnControllerChanged(this);
            foreach (Action gear in _gears)
                gear();
        }

        /// <summary>Selects the page of that name, page 0 for an unknown one; no onChanged.</summary>
        public void SetSelectedPage(string pageName)
        {
            int index = _pageNames.IndexOf(pageName);
            SetSelectedIndex(index < 0 ? 0 : index);
        }
    }

    /// <summary>
    /// A timed animation of its owner. Only its clock is kept: it plays for its duration on the UI
    /// clock, runs the hooks of its labels when their time is reached, then the completion callback.
    /// Of what it animates only the visibility of children and controller pages are kept, as labels
    /// "child.visible=true|false" and "controller=page".
    /// </summary>
    public class Transition
    {
        public string name;
        public float timeScale = 1f;
        internal float _duration;
        internal readonly List<KeyValuePair<string, float>> _labels = new List<KeyValuePair<string, float>>();
        private readonly Dictionary<string, TransitionHook> _hooks = new Dictionary<string, TransitionHook>();
        private readonly List<KeyValuePair<string, float>> _pending = new List<KeyValuePair<string, float>>();
        private PlayCompleteCallback _onComplete;
        private float _elapsed;
        private bool _reversed;

        public GComponent owner { get; internal set; }

        public bool playing { get; private set; }

        public void Play() => Start(null, false);

        public void Play(PlayCompleteCallback onComplete) => Start(onComplete, false);

        public void PlayReverse(PlayCompleteCallback onComplete) => Start(onComplete, true);

        public void SetHook(string label, TransitionHook callback)
        {
            _hooks[label] = callback;
        }

        public void Stop() => Stop(true, false);

        /// <summary>
        /// setToComplete jumps to the end (the remaining hooks run); the completion callback runs
        /// only with processCallback.
        /// </summary>
        public void Stop(bool setToComplete, bool processCallback)
        {
            if (!playing)
                return;
            playing = false;
            UIClock.transitions.Remove(this);
            if (setToComplete)
                RunHooks(float.MaxValue);
            _pending.Clear();
            PlayCompleteCallback callback = _onComplete;
            _onComplete = null;
            if (processCallback)
                callback?.Invoke();
        }

        private void Start(PlayCompleteCallback onComplete, bool reversed)
        {
            // A transition played again restarts; the callback of the interrupted play is dropped.
            Stop(false, false);
            _onComplete = onComplete;
            _reversed = reversed;
            _elapsed = 0;
            _pending.Clear();
            _pending.AddRange(_labels);
            _pending.Sort((a, b) => HookTime(a).CompareTo(HookTime(b)));
            playing = true;
            UIClock.transitions.Add(this);
        }

        private void Apply(string[] action)
        {
            if (action[0].EndsWith(".visible"))
                owner.GetChild(action[0].Substring(0, action[0].Length - ".visible".Length)).visible = action[1] == "true";
            else
            {
                Controller controller = owner.GetController(action[0]);
                controller.selectedIndex = controller._pageNames.IndexOf(action[1]);
            }
        }

        private float HookTime(KeyValuePair<string, float> label) => _reversed ? _duration - label.Value : label.Value;

        internal void Advance(float dt)
        {
            _elapsed += dt * timeScale;
            RunHooks(_elapsed);
            if (playing && _elapsed >= _duration)
                Stop(true, true);
        }

        private void RunHooks(float upTo)
        {
            while (playing || upTo == float.MaxValue)
            {
                if (_pending.Count == 0)
                    return;
                KeyValuePair<string, float> label = _pending[0];
                if (HookTime(label) > upTo)
                    return;
                _pending.RemoveAt(0);
                if (_hooks.TryGetValue(label.Key, out TransitionHook hook))
                    hook?.Invoke();
                else if (label.Key.Contains("="))
                    Apply(label.Key.Split('='));
            }
        }
    }
}
