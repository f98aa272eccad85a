// Stand-in for FairyGUI's GObject: the base of every UI object (state, geometry, events, tweens).
// Nothing is drawn; the host (UIHost) clicks objects by path and prints the visible tree.
using UnityEngine;

namespace FairyGUI
{
    public class GObject : EventDispatcher
    {
        public string name = string.Empty;
        public object data;
        public string tooltips;
        public bool draggable;

        public GComponent parent { get; internal set; }
        public GGroup group { get; internal set; }
        public PackageItem packageItem { get; internal set; }
        public bool isDisposed { get; private set; }

        public bool visible { get; set; } = true;

        /// <summary>Visible itself and through its group (a hidden group hides its members).</summary>
        internal bool internalVisible => visible && (group == null || group.internalVisible);

        /// <summary>As in FairyGUI: enabled is "not grayed and touchable".</summary>
        public bool enabled
        {
            get => !grayed && touchable;
            set
            {
                grayed = !value;
                touchable = value;
            }
        }

        public bool touchable { get; set; } = true;
        public bool grayed { get; set; }
        public float alpha { get; set; } = 1f;
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; } = 100f;
        public float height { get; set; } = 100f;
        public float scaleX { get; set; } = 1f;
        public float scaleY { get; set; } = 1f;

        public Vector2 scale
        {
            get => new Vector2(scaleX, scaleY);
            set
            {
                scaleX = value.x;
                scaleY = value.y;
            }
        }

        public Vector3 position
        {
            get => new Vector3(x, y, 0);
            set => SetXY(value.x, value.y);
        }

        public float actualWidth => width * scaleX;

        public float actualHeight => height * scaleY;

        public virtual string text { get; set; }
        public virtual string icon { get; set; }

        public bool onStage
        {
            get
            {
                GObject obj = this;
                while (obj.parent != null)
                    obj = obj.parent;
                return obj is GRoot;
            }
        }

        public EventListener onClick => GetListener("onClick");
        public EventListener onRightClick => GetListener("onRightClick");
        public EventListener onRollOver => GetListener("onRollOver");
        public EventListener onRollOut => GetListener("onRollOut");
        public EventListener onDragStart => GetListener("onDragStart");
        public EventListener onDrop => GetListener("onDrop");
        public EventListener onRemovedFromStage => GetListener("onRemovedFromStage");

        public GComponent asCom => this as GComponent;
        public GButton asButton => this as GButton;
        public GTextField asTextField => this as GTextField;
        public GMovieClip asMovieClip => this as GMovieClip;

        public void SetXY(float xv, float yv)
        {
            x = xv;
            y = yv;
        }

        public void SetSize(float wv, float hv)
        {
            width = wv;
            height = hv;
        }

        public void MakeFullScreen()
        {
            SetSize(GRoot.inst.width, GRoot.inst.height);
        }

        /// <summary>The root keeps its design size, so a relation to it never has to move anything.</summary>
        public void AddRelation(GObject target, RelationType relationType)
        {
        }

        /// <summary>Centres the object in its parent, or in the root when it has none.</summary>
        public void Center()
        {
            GComponent p = parent ?? GRoot.inst;
            SetXY((int)((p.width - width) / 2), (int)((p.height - height) / 2));
        }

        /// <summary>Position of the top-left corner in root coordinates (scale is not applied).</summary>
        internal Vector2 RootPosition()
        {
            float px = 0, py = 0;
            for (GObject obj = this; obj != null && !(obj is GRoot); obj = obj.parent)
            {
                px += obj.x;
                py += obj.y;
            }
            return new Vector2(px, py);
        }

        /// <summary>Screen (y down) to local coordinates; the root maps the screen one to one.</summary>
        public Vector2 GlobalToLocal(Vector2 pt)
        {
            Vector2 origin = RootPosition();
            return new Vector2(pt.x - origin.x, pt.y - origin.y);
        }

        public Vector2 LocalToGlobal(Vector2 pt)
        {
            Vector2 origin = RootPosition();
            return new Vector2(pt.x + origin.x, pt.y + origin.y);
        }

        public Vector2 LocalToRoot(Vector2 pt, GRoot r) => LocalToGlobal(pt);

        public GTweener TweenFade(float endValue, float duration)
        {
            return GTween.To(alpha, endValue, duration).SetTarget(this, v => alpha = v);
        }

        public GTweener TweenMoveX(float endValue, float duration)
        {
            return GTween.To(x, endValue, duration).SetTarget(this, v => x = v);
        }

        public void RemoveFromParent()
        {
            parent?.RemoveChild(this);
        }

        public virtual void Dispose()
        {
            if (isDisposed)
                return;
            RemoveFromParent();
            isDisposed = true;
        }
    }
}
