// Stand-in for FairyGUI's GRoot (the root of the UI at a fixed design size, popups, tooltips),
// Stage (touch state, stage events, UI sounds), DisplayObject and Container.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class GRoot : GComponent
    {
        public const float DesignWidth = 1920;
        public const float DesignHeight = 1080;
        private static GRoot _inst;
        private readonly List<GObject> _popups = new List<GObject>();
        private GObject _tooltipWin;

        public float soundVolume = 1f;

        private GRoot()
        {
            name = "GRoot";
            SetSize(DesignWidth, DesignHeight);
        }

        public static GRoot inst
        {
            get
            {
                UIClock.Ensure();
                return _inst ??= new GRoot();
            }
        }

        internal static GRoot instOrNull => _inst;

        internal static void Reset() => _inst = null;

        /// <summary>The object last touched or hovered, null over empty stage.</summary>
        public GObject touchTarget { get; internal set; }

        public void ShowPopup(GObject popup) => ShowPopup(popup, null, null);

        /// <summary>
        /// Adds the popup on top, below the target (above it when downward is false or
        /// PopupDirection.Up), or at the touch position without a target.
        /// </summary>
        public void ShowPopup(GObject popup, GObject target, object downward)
        {
            AddChild(popup);
            Vector2 pos = Stage.inst.touchPosition;
            if (target != null)
            {
                pos = target.RootPosition();
                bool up = downward is bool b && !b || downward is PopupDirection d && d == PopupDirection.Up;
                pos.y += up ? -popup.height : target.height;
            }
            popup.SetXY(Mathf.Clamp(pos.x, 0, Mathf.Max(0, width - popup.width)), Mathf.Clamp(pos.y, 0, Mathf.Max(0, height - popup.height)));
            if (!_popups.Contains(popup))
                _popups.Add(popup);
        }

        public void HidePopup()
        {
            foreach (GObject popup in _popups.ToArray())
                HidePopup(popup);
        }

        public void HidePopup(GObject popup)
        {
            _popups.Remove(popup);
            if (popup.parent == this)
                RemoveChild(popup);
        }

        /// <summary>A touch outside a popup closes it (target null: the empty stage).</summary>
        internal void ClosePopupsOutside(GObject target)
        {
            foreach (GObject popup in _popups.ToArray())
            {
                if (popup != target && !(popup is GComponent com && com.IsAncestorOf(target)))
                    HidePopup(popup);
            }
        }

        /// <summary>Shows the window on top, at the touch position (moved inside the root).</summary>
        public void ShowTooltipsWin(GObject tooltipWin)
        {
            HideTooltips();
            _tooltipWin = tooltipWin;
            Vector2 pos = Stage.inst.touchPosition;
            float tx = pos.x + 10, ty = pos.y + 20;
            if (tx + tooltipWin.width > width)
                tx -= tooltipWin.width;
            if (ty + tooltipWin.height > height)
                ty = Mathf.Max(0, ty - tooltipWin.height - 1);
            tooltipWin.SetXY(Mathf.RoundToInt(tx), Mathf.RoundToInt(ty));
            AddChild(tooltipWin);
        }

        public void HideTooltips()
        {
            if (_tooltipWin == null)
                return;
            if (_tooltipWin.parent != null)
                _tooltipWin.RemoveFromParent();
            _tooltipWin = null;
        }
    }

    public class DisplayObject : EventDispatcher
    {
        private GameObject _gameObject;

        /// <summary>An engine object standing for the display object, made on first use.</summary>
        public Transform cachedTransform
        {
            get
            {
                if (_gameObject == null)
                    _gameObject = new GameObject(GetType().Name);
                return _gameObject.transform;
            }
        }
    }

    public class Container : DisplayObject
    {
    }

    public class Stage : Container
    {
        private static Stage _inst;
        private AudioSource _audio;

        public static Stage inst => _inst ??= new Stage();

        internal static void Reset()
        {
            _inst = null;
            isTouchOnUI = false;
        }

        /// <summary>True while the pointer is on a UI object (set by the host's touches and hovers).</summary>
        public static bool isTouchOnUI { get; internal set; }

        /// <summary>Last pointer position, in FairyGUI screen space (y down).</summary>
        public Vector2 touchPosition { get; internal set; }

        public EventListener onClick => GetListener("onClick");
        public EventListener onRightClick => GetListener("onRightClick");
        public EventListener onKeyDown => GetListener("onKeyDown");
        public EventListener onTouchBegin => GetListener("onTouchBegin");

        /// <summary>Plays through an engine AudioSource at volumeScale × GRoot.soundVolume.</summary>
        public void PlayOneShotSound(AudioClip clip, float volumeScale)
        {
            if (clip == null)
                return;
            if (_audio == null)
                _audio = new GameObject("[FairyGUI.Stage]").AddComponent<AudioSource>();
            _audio.PlayOneShot(clip, volumeScale * GRoot.inst.soundVolume);
        }
    }
}
