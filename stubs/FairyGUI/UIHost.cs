// Host side of the FairyGUI stand-in (not FairyGUI API): the UI clock ticked each engine frame, and
// what the renderer and the mouse would do: find objects by path, click, hover, drag and drop, keys,
// touches on the empty stage, and the visible tree as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// The UI clock: each engine frame (EngineHost.FrameUpdate) it runs the due timers, the tweens,
    /// the playing transitions, then OnUpdate of the visible components on stage, on unscaled time.
    /// </summary>
    internal static class UIClock
    {
        internal static readonly List<Transition> transitions = new List<Transition>();
        internal static readonly List<GTweener> tweeners = new List<GTweener>();
        private static Vector3 _mouse;

        static UIClock()
        {
            EngineHost.FrameUpdate += () => Tick(Time.unscaledDeltaTime);
        }

        internal static void Ensure()
        {
        }

        internal static void Tick(float dt)
        {
            // The touch position follows the engine's mouse (y flipped) when the host moves it.
            if (Input.mousePosition != _mouse)
            {
                _mouse = Input.mousePosition;
                Stage.inst.touchPosition = new Vector2(_mouse.x, Screen.height - _mouse.y);
            }
            Timers.instOrNull?.Update(dt);
            foreach (GTweener tweener in tweeners.ToArray())
            {
                if (tweeners.Contains(tweener))
                    tweener.Advance(dt);
            }
            foreach (Transition transition in transitions.ToArray())
            {
                if (transition.playing)
                    transition.Advance(dt);
            }
            GRoot.instOrNull?.UpdateTree();
            UIHost.KeepHoverOnShown();
        }
    }

    /// <summary>
    /// What the host does in place of the renderer and the mouse. A path is the names of objects
    /// from GRoot down, separated by '/', e.g. "UIView_MainMenu/Btn_Start/Btn_ConcreteItem" (a
    /// component made by CreateObject is named after its package item). Among children of the same
    /// name the topmost visible one is taken; a segment that names no child and is a number is a
    /// child index (list items: "UIPanel_Backpack/List/2"). Input methods return null when done,
    /// else why they were refused. Only objects visible (also through their groups and ancestors),
    /// touchable and enabled, on stage, take input.
    /// </summary>
    public static class UIHost
    {
        private static List<GObject> _hovered = new List<GObject>();

        /// <summary>A fresh UI: no root, stage, packages, extensions, timers, tweens, transitions or drag.</summary>
        public static void Reset()
        {
            GRoot.Reset();
            Stage.Reset();
            Timers.Reset();
            DragDropManager.Reset();
            UIPackage.RemoveAllPackages();
            UIObjectFactory.Clear();
            UIClock.tweeners.Clear();
            UIClock.transitions.Clear();
            _hovered = new List<GObject>();
        }

        public static GObject Find(string path) => Find(path, out _);

        public static GObject Find(string path, out string error)
        {
            error = null;
            GObject obj = GRoot.inst;
            string walked = "";
            foreach (string segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!(obj is GComponent com))
                {
                    error = "'" + walked + "' has no children";
                    return null;
                }
                GObject found = null;
                foreach (GObject child in com._children)
                {
                    if (child.name == segment && (found == null || child.internalVisible || !found.internalVisible))
                        found = child;
                }
                if (found == null && int.TryParse(segment, out int index) && index >= 0 && index < com.numChildren)
                    found = com._children[index];
                walked += (walked.Length > 0 ? "/" : "") + segment;
                if (found == null)
                {
                    error = "no object '" + walked + "'";
                    return null;
                }
                obj = found;
            }
            return obj;
        }

        public static string Click(string path) => Press(path, 0);

        public static string RightClick(string path) => Press(path, 1);

        /// <summary>Moves the pointer onto the object: onRollOut/onRollOver where the hover changes.</summary>
        public static string RollOver(string path)
        {
            GObject target = Target(path, out string error);
            if (target != null)
                HoverTo(target);
            return error;
        }

        /// <summary>Moves the pointer off the UI.</summary>
        public static void RollOut() => HoverTo(null);

        /// <summary>
        /// Presses on the empty stage at a screen position (FairyGUI space: pixels, y down): popups
        /// close, Stage.onTouchBegin (initiator = the Stage), then Stage.onClick (button 0) or
        /// onRightClick (button 1); Stage.isTouchOnUI is false.
        /// </summary>
        public static void TouchStage(Vector2 screenPosition, int button = 0)
        {
            HoverTo(null);
            Stage.inst.touchPosition = screenPosition;
            Touch(null, button);
        }

        /// <summary>A key pressed on the stage: Stage.onKeyDown with inputEvent.keyCode.</summary>
        public static void PressKey(KeyCode key)
        {
            Stage stage = Stage.inst;
            EventDispatcher.Propagate(new EventDispatcher[] { stage }, "onKeyDown", stage, new InputEvent { keyCode = key });
        }

        /// <summary>Drags the slider to a value: value set, onChanged raised.</summary>
        public static string Slide(string path, double value)
        {
            GObject target = Target(path, out string error);
            if (target == null)
                return error;
            if (!(target is GSlider slider))
                return "'" + path + "' is not a slider";
            HoverTo(slider);
            slider.value = Math.Max(0, Math.Min(value, slider.max));
            slider.DispatchEvent("onChanged", null);
            return null;
        }

        /// <summary>
        /// Presses the source and, if it is draggable, raises onDragStart (data = touch id 0). A drag
        /// the handlers start with DragDropManager.StartDrag is then dropped on the target: the first
        /// object from the target up that listens to onDrop gets it (data = the drag's sourceData).
        /// </summary>
        public static string DragDrop(string sourcePath, string targetPath)
        {
            GObject source = Target(sourcePath, out string error);
            if (source == null)
                return error;
            if (!source.draggable)
                return "'" + sourcePath + "' is not draggable";
            HoverTo(source);
            var input = new InputEvent();
            EventDispatcher.Propagate(Chain(source), "onTouchBegin", source, input);
            EventContext context = source.DispatchEvent("onDragStart", 0, source, input);
            if (!DragDropManager.inst.dragging)
                return context.isDefaultPrevented ? "the drag was cancelled" : "the object itself was dragged; nothing to drop";
            GObject target = Target(targetPath, out error);
            if (target == null)
            {
                DragDropManager.inst.Cancel();
                return error;
            }
            HoverTo(target);
            return DragDropManager.inst.Drop(target) == null ? "nothing at or above '" + targetPath + "' takes a drop" : null;
        }

        /// <summary>The visible tree under GRoot, one line per object, two spaces per level.</summary>
        public static string DumpTree()
        {
            var sb = new StringBuilder();
            foreach (GObject child in GRoot.inst._children)
                Dump(sb, child, 0, -1);
            return sb.ToString();
        }

        private static void Dump(StringBuilder sb, GObject obj, int depth, int listIndex)
        {
            if (!obj.internalVisible)
                return;
            sb.Append(' ', depth * 2).Append(obj.GetType().Name).Append(' ').Append(obj.name.Length > 0 ? obj.name : "-");
            if (listIndex >= 0)
                sb.Append(" #").Append(listIndex);
            var com = obj as GComponent;
            // A button, label or combo box shows its title text on its own line.
            GTextField title = obj is GButton || obj is GLabel || obj is GComboBox ? com.GetChild("title") as GTextField : null;
            string text = obj is GTextField field ? field.shownText : title != null ? title.shownText : com?.GetChild("title") == null ? obj.text : null;
            if (!string.IsNullOrEmpty(text))
                sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            if (!string.IsNullOrEmpty(obj.icon) && com?.GetChild("icon") == null)
                sb.Append(" icon=").Append(obj.icon);
            if (obj is GButton button && button.selected)
                sb.Append(" [selected]");
            if (!obj.touchable)
                sb.Append(obj.grayed ? " [disabled]" : " [untouchable]");
            if (obj is GProgressBar bar)
                sb.Append(" value=").Append(bar.value.ToString(CultureInfo.InvariantCulture)).Append('/').Append(bar.max.ToString(CultureInfo.InvariantCulture));
            if (obj is GSlider slider)
                sb.Append(" value=").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append('/').Append(slider.max.ToString(CultureInfo.InvariantCulture));
            if (com != null && com._controllers.Count > 0)
            {
                sb.Append(" {");
                for (int i = 0; i < com._controllers.Count; i++)
                {
                    Controller c = com._controllers[i];
                    sb.Append(i > 0 ? " " : "").Append(c.name).Append('=').Append(c.selectedIndex);
                    if (c.selectedIndex >= 0 && c.selectedPage != c.selectedIndex.ToString())
                        sb.Append(':').Append(c.selectedPage);
                }
                sb.Append('}');
            }
            sb.Append('\n');
            if (com == null)
                return;
            for (int i = 0; i < com._children.Count; i++)
            {
                if (com._children[i] != title)
                    Dump(sb, com._children[i], depth + 1, obj is GList ? i : -1);
            }
        }

        private static GObject Target(string path, out string error)
        {
            GObject target = Find(path, out error);
            error ??= Refusal(target);
            return error == null ? target : null;
        }

        /// <summary>Why the object cannot take input, or null.</summary>
        private static string Refusal(GObject obj)
        {
            if (obj is GRoot)
                return "GRoot itself takes no input";
            if (!obj.onStage)
                return "'" + obj.name + "' is not on stage";
            for (GObject o = obj; !(o is GRoot); o = o.parent)
            {
                if (!o.visible)
                    return "'" + o.name + "' is hidden";
                if (!o.internalVisible)
                    return "'" + o.name + "' is hidden by its group '" + o.group.name + "'";
                if (!o.touchable)
                    return "'" + o.name + "' is " + (o.grayed ? "disabled" : "not touchable");
            }
            return null;
        }

        private static string Press(string path, int button)
        {
            GObject target = Target(path, out string error);
            if (target == null)
                return error;
            HoverTo(target);
            Touch(target, button);
            return null;
        }

        /// <summary>
        /// A press on target (null: the empty stage): popups outside it close, onTouchBegin (Stage
        /// capture first), then onClick/onRightClick bubbling to the Stage. On the way up a button
        /// reacts (FireClick) before its handlers, a list item is selected by its list (on a left or a
        /// right press) before its handlers, and the list raises onClickItem/onRightClickItem from its
        /// handler on the item.
        /// </summary>
        private static void Touch(GObject target, int button)
        {
            GRoot.inst.ClosePopupsOutside(target);
            var input = new InputEvent { button = button };
            object initiator = (object)target ?? Stage.inst;
            List<EventDispatcher> chain = Chain(target);
            EventDispatcher.Propagate(chain, "onTouchBegin", initiator, input);
            EventDispatcher.Propagate(chain, button == 1 ? "onRightClick" : "onClick", initiator, input, node =>
            {
                if (!(node is GObject obj))
                    return;
                if (obj.parent is GList owner)
                    owner.SelectByClick(obj, button != 0);
                else if (button == 0 && obj is GButton pressed)
                    pressed.FireClick(true);
                if (button == 0 && obj is GComboBox combo)
                    combo.ShowDropdown();
            });
        }

        /// <summary>The object, its ancestors up to GRoot, then the Stage.</summary>
        private static List<EventDispatcher> Chain(GObject target)
        {
            var chain = new List<EventDispatcher>();
            for (GObject obj = target; obj != null; obj = obj.parent)
                chain.Add(obj);
            chain.Add(Stage.inst);
            return chain;
        }

        /// <summary>
        /// The pointer has not moved, but what it was over may be gone (hidden or removed): it is now over
        /// the nearest ancestor still shown, and the objects left get onRollOut.
        /// </summary>
        internal static void KeepHoverOnShown()
        {
            if (_hovered.Count == 0)
                return;
            GObject target = _hovered[0];
            while (target != null && !(target is GRoot) && !Shown(target))
                target = target.parent;
            if (target != _hovered[0])
                HoverTo(target is GRoot ? null : target, false);
        }

        /// <summary>On stage, with it and every ancestor visible (also through their groups).</summary>
        private static bool Shown(GObject obj)
        {
            for (; obj != null && !(obj is GRoot); obj = obj.parent)
            {
                if (!obj.internalVisible)
                    return false;
            }
            return obj != null;
        }

        private static void HoverTo(GObject target, bool movePointer = true)
        {
            var now = new List<GObject>();
            for (GObject obj = target; obj != null && !(obj is GRoot); obj = obj.parent)
                now.Add(obj);
            foreach (GObject obj in _hovered)
            {
                if (!now.Contains(obj))
                    obj.DispatchEvent("onRollOut", null);
            }
            List<GObject> before = _hovered;
            _hovered = now;
            for (int i = now.Count - 1; i >= 0; i--)
            {
                if (!before.Contains(now[i]))
                    now[i].DispatchEvent("onRollOver", null);
            }
            GRoot.inst.touchTarget = target;
            Stage.isTouchOnUI = target != null;
            if (target != null && movePointer)
            {
                Vector2 corner = target.RootPosition();
                Stage.inst.touchPosition = new Vector2(corner.x + target.actualWidth / 2, corner.y + target.actualHeight / 2);
            }
        }
    }
}
