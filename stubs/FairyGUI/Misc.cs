// Stand-in for FairyGUI's UIConfig, FontManager/BaseFont, UIPanel (a UI component shown by a scene
// object), and the FairyGUI.Utils shells the first commit's interfaces name (XML, HtmlElement,
// HtmlImage, NTexture, RichTextField, VertexBuffer).
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public static class UIConfig
    {
        public static string defaultFont = string.Empty;
        public static string tooltipsWin;
    }

    public class BaseFont
    {
        public string name;
    }

    public static class FontManager
    {
        private static readonly Dictionary<string, BaseFont> Fonts = new Dictionary<string, BaseFont>();

        /// <summary>A font by name or alias; an unknown one is made and registered under its name.</summary>
        public static BaseFont GetFont(string name)
        {
            if (!Fonts.TryGetValue(name, out BaseFont font))
                Fonts[name] = font = new BaseFont { name = name };
            return font;
        }

        public static void RegisterFont(BaseFont font, string alias)
        {
            Fonts[alias ?? font.name] = font;
        }
    }

    /// <summary>Shows a package component on a scene object (outside GRoot, so not on stage).</summary>
    public class UIPanel : MonoBehaviour
    {
        public string packageName;
        public string componentName;
        private GComponent _ui;

        /// <summary>Made from packageName/componentName on first use, as the panel would when enabled.</summary>
        public GComponent ui
        {
            get
            {
                if (_ui == null && !string.IsNullOrEmpty(componentName))
                    CreateUI();
                return _ui;
            }
        }

        public void CreateUI()
        {
            _ui?.Dispose();
            _ui = (GComponent)UIPackage.CreateObject(packageName, componentName);
        }
    }
}

namespace FairyGUI.Utils
{
    /// <summary>The text of an XML document (UIPackage.SetStringsSource reads it).</summary>
    public class XML
    {
        public readonly string text;

        public XML(string text)
        {
            this.text = text;
        }
    }

    public class HtmlElement
    {
    }

    public class HtmlImage
    {
    }
}

namespace FairyGUI
{
    public class NTexture
    {
    }

    public class RichTextField : Container
    {
    }

    public class VertexBuffer
    {
    }
}
