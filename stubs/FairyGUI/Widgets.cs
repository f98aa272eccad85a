// Stand-in for FairyGUI's widgets: GButton, GLabel, GTextField (template vars), GRichTextField,
// GImage, GGraph, GGroup, GMovieClip, GLoader, GProgressBar, GSlider, GScrollBar and GComboBox.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FairyGUI
{
    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }

    /// <summary>The named parts of a component: the "title" and "icon" children.</summary>
    internal static class Parts
    {
        internal static string Get(GComponent owner, string part, string stored)
        {
            GObject child = owner.GetChild(part);
            return child == null ? stored : part == "icon" ? child.icon : child.text;
        }

        internal static void Set(GComponent owner, string part, string value)
        {
            GObject child = owner.GetChild(part);
            if (child == null)
                return;
            if (part == "icon")
                child.icon = value;
            else
                child.text = value;
        }
    }

    /// <summary>What GButton and GLabel share: a title and an icon, shown by the "title" and "icon" children.</summary>
    public abstract class GTitledComponent : GComponent
    {
        private string _title;
        private string _icon;

        public string title
        {
            get => Parts.Get(this, "title", _title);
            set
            {
                _title = value;
                Parts.Set(this, "title", value);
            }
        }

        public override string text
        {
            get => title;
            set => title = value;
        }

        public override string icon
        {
            get => Parts.Get(this, "icon", _icon);
            set
            {
                _icon = value;
                Parts.Set(this, "icon", value);
            }
        }

        public GTextField GetTextField()
        {
            switch (GetChild("title"))
            {
                case GTextField textField: return textField;
                case GTitledComponent titled: return titled.GetTextField();
                default: return null;
            }
        }
    }

    public class GButton : GTitledComponent
    {
        public ButtonMode mode;
        private bool _selected;
        private Controller _relatedController;
        internal int _relatedPage = -1;

        public EventListener onChanged => GetListener("onChanged");

        /// <summary>Setting it raises no onChanged; a selected button selects its related page.</summary>
        public bool selected
        {
            get => _selected;
            set
            {
                // In FairyGUI a button in Common mode ignores this setter; here any mode stores
                // the value and moves the "button" controller.
                if (_selected == value)
                    return;
                _selected = value;
                Controller state = GetController("button");
                // The "button" controller is set by index here: page 1 when selected and page 0
                // otherwise, held to its last page. FairyGUI instead picks the page by its name,
                // such as up or down.
                state?.SetSelectedIndex(System.Math.Min(value ? 1 : 0, state.pageCount - 1));
                if (value && mode != ButtonMode.Common && _relatedController != null && _relatedPage >= 0)
                    _relatedController.selectedIndex = _relatedPage;
            }
        }

        public Controller relatedController
        {
            get => _relatedController;
            set
            {
                _relatedController?._buttons.Remove(this);
                _relatedController = value;
                _relatedController?._buttons.Add(this);
            }
        }

        /// <summary>The button's own reaction to a click; the onClick handlers are not called.</summary>
        public void FireClick(bool downEffect)
        {
            // downEffect is ignored here; in FairyGUI it briefly shows the pressed state of a
            // Common button.
            switch (mode)
            {
                case ButtonMode.Check:
                    selected = !selected;
                    DispatchEvent("onChanged", null);
                    break;
                case ButtonMode.Radio:
                    if (!selected)
                    {
                        selected = true;
                        DispatchEvent("onChanged", null);
                    }
                    break;
                default:
                    if (_relatedController != null && _relatedPage >= 0)
                        _relatedController.selectedIndex = _relatedPage;
                    break;
            }
        }

        internal void OnControllerChanged(Controller controller)
        {
            if (mode != ButtonMode.Common)
                selected = controller.selectedIndex == _relatedPage;
        }
    }

    public class GLabel : GTitledComponent
    {
    }

    /// <summary>
    /// Text with template variables: "{name=default}" shows the value of name, or the default,
    /// once FlushVars has run (or text/templateVars is set while variables exist).
    /// </summary>
    public class GTextField : GObject
    {
        private static readonly Regex Template = new Regex(@"\{(\w+)(?:=([^}]*))?\}");
        private string _text = string.Empty;
        private string _shown = string.Empty;
        private Dictionary<string, string> _vars;
        internal int _typed = -1;

        public override string text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                FlushVars();
            }
        }

        public Dictionary<string, string> templateVars
        {
            get => _vars;
            set
            {
                _vars = value;
                FlushVars();
            }
        }

        /// <summary>What would be on screen: the template filled in, cut by a typing effect.</summary>
        internal int shownLength => _shown.Length;

        internal string shownText => _typed >= 0 && _typed < _shown.Length ? _shown.Substring(0, _typed) : _shown;

        public GTextField SetVar(string name, string value)
        {
            _vars ??= new Dictionary<string, string>();
            _vars[name] = value;
            return this;
        }

        public void FlushVars()
        {
            _shown = _vars == null ? _text : Template.Replace(_text, m =>
                _vars.TryGetValue(m.Groups[1].Value, out string v) ? v : m.Groups[2].Success ? m.Groups[2].Value : m.Value);
        }
    }

    public class GRichTextField : GTextField
    {
    }

    public class GImage : GObject
    {
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class GGraph : GObject
    {
    }

    /// <summary>Hiding a group hides its members (children of the same parent that name it).</summary>
    public class GGroup : GObject
    {
    }

    public class GMovieClip : GObject
    {
        public float timeScale = 1f;
    }

    public class GLoader : GObject
    {
    }

    public class GProgressBar : GComponent
    {
        /// <summary>
        /// These are plain fields here, so setting value redraws no bar and updates no title, as
        /// FairyGUI's property does.
        /// </summary>
        public double value;
        public double max = 100;
    }

    public class GSlider : GComponent
    {
        /// <summary>
        /// These are plain fields here, so setting value moves no grip, unlike FairyGUI's property;
        /// neither one raises onChanged.
        /// </summary>
        public double value;
        public double max = 100;

        public EventListener onChanged => GetListener("onChanged");
    }

    public class GScrollBar : GComponent
    {
    }

    /// <summary>
    /// A combo box. Setting selectedIndex or value raises no onChanged; a click opens the dropdown
    /// (the package's popup component, or a plain one) whose "list" item click selects and raises it.
    /// </summary>
    public class GComboBox : GComponent
    {
        private string[] _items = new string[0];
        private int _selectedIndex = -1;
        private GComponent _dropdown;
        internal string _dropdownURL;

        public string[] values = new string[0];

        public EventListener onChanged => GetListener("onChanged");

        public string[] items
        {
            get => _items;
            set
            {
                _items = value ?? new string[0];
                selectedIndex = _items.Length == 0 ? -1 : Mathf.Clamp(_selectedIndex, 0, _items.Length - 1);
            }
        }

        public int selectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value >= 0 && value < _items.Length ? value : -1;
                Parts.Set(this, "title", _selectedIndex >= 0 ? _items[_selectedIndex] : string.Empty);
            }
        }

        public string value
        {
            get => _selectedIndex >= 0 && _selectedIndex < values.Length ? values[_selectedIndex] : null;
            set => selectedIndex = System.Array.IndexOf(values, value);
        }

        internal void ShowDropdown()
        {
            if (_dropdown == null || _dropdown.isDisposed)
            {
                _dropdown = _dropdownURL != null ? UIPackage.CreateObjectFromURL(_dropdownURL) as GComponent : null;
                _dropdown ??= new GComponent { name = name + "_popup" };
                if (!(_dropdown.GetChild("list") is GList))
                    _dropdown.AddChild(new GList { name = "list" });
                ((GList)_dropdown.GetChild("list")).onClickItem.Add(context =>
                {
                    GRoot.inst.HidePopup(_dropdown);
                    selectedIndex = ((GList)_dropdown.GetChild("list")).GetChildIndex((GObject)context.data);
                    DispatchEvent("onChanged", null);
                });
            }
            var list = (GList)_dropdown.GetChild("list");
            list.numItems = _items.Length;
            for (int i = 0; i < _items.Length; i++)
                list.GetChildAt(i).text = _items[i];
            list.selectedIndex = _selectedIndex;
            GRoot.inst.ShowPopup(_dropdown, this, true);
        }
    }
}
