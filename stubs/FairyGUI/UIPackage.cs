// Stand-in for FairyGUI's UIPackage (packages loaded from a plain description, see
// PackageDescription.cs), PackageItem, UIObjectFactory (URL→class extensions) and NAudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    public class UIPackage
    {
        public const string URL_PREFIX = "ui://";
        private static readonly List<UIPackage> Packages = new List<UIPackage>();
        internal readonly Dictionary<string, PackageItem> _itemsByName = new Dictionary<string, PackageItem>();
        internal readonly Dictionary<string, PackageItem> _itemsById = new Dictionary<string, PackageItem>();

        public string name { get; internal set; }
        public string id { get; internal set; }

        private static Dictionary<string, string> _strings;

        /// <summary>
        /// Loads the description "&lt;path&gt;.json" through the engine's Resources (under its asset root),
        /// e.g. "UI/UIPackage_Main"; a package already added is returned as is.
        /// </summary>
        public static UIPackage AddPackage(string descFilePath)
        {
            string file = Path.Combine(EngineHost.AssetRoot ?? ".", descFilePath + ".json");
            if (!File.Exists(file))
                throw new FileNotFoundException("FairyGUI: package description not found", file);
            UIPackage package = PackageDescription.Load(File.ReadAllText(file), file);
            UIPackage loaded = GetByName(package.name);
            if (loaded != null)
                return loaded;
            Packages.Add(package);
            return package;
        }

        public static UIPackage GetByName(string packageName) => Packages.Find(p => p.name == packageName);

        /// <summary>
        /// Only drops the packages from the list; FairyGUI also disposes each package and unloads
        /// its assets.
        /// </summary>
        public static void RemoveAllPackages() => Packages.Clear();

        public PackageItem GetItemByName(string itemName)
        {
            _itemsByName.TryGetValue(itemName, out PackageItem item);
            return item;
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            PackageItem item = GetByName(pkgName)?.GetItemByName(resName);
            if (item == null)
                Debug.LogError("FairyGUI: resource not found - " + resName + " in " + pkgName);
            return item == null ? null : PackageDescription.Create(item);
        }

        public static GObject CreateObjectFromURL(string url)
        {
            PackageItem item = GetItemByURL(url);
            if (item == null)
                Debug.LogError("FairyGUI: resource not found - " + url);
            return item == null ? null : PackageDescription.Create(item);
        }

        /// <summary>Resolves "ui://&lt;pkgid&gt;&lt;itemid&gt;" and "ui://&lt;pkgname&gt;/&lt;itemname&gt;".</summary>
        public static PackageItem GetItemByURL(string url)
        {
            if (url == null || !url.StartsWith(URL_PREFIX))
                return null;
            string rest = url.Substring(URL_PREFIX.Length);
            int slash = rest.IndexOf('/');
            if (slash >= 0)
                return GetByName(rest.Substring(0, slash))?.GetItemByName(rest.Substring(slash + 1));
            foreach (UIPackage package in Packages)
            {
                if (rest.StartsWith(package.id) && package._itemsById.TryGetValue(rest.Substring(package.id.Length), out PackageItem item))
                    return item;
            }
            return null;
        }

        /// <summary>A sound gives an NAudioClip (one per item), an image an NTexture; else null.</summary>
        public static object GetItemAssetByURL(string url)
        {
            PackageItem item = GetItemByURL(url);
            // Only sounds and images give an asset here, and neither holds data: the clip has just
            // the item's name and the texture is empty. FairyGUI also loads the assets of other
            // item types, such as movie clips and fonts.
            switch (item?.type)
            {
                case PackageItemType.Sound:
                    return item._asset ??= new NAudioClip(new AudioClip { name = item.name });
                case PackageItemType.Image:
                    return item._asset ??= new NTexture();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The texts of components created from now on: &lt;string name="key"&gt;text&lt;/string&gt; entries
        /// (keys as stated in PackageDescription.cs).
        /// </summary>
        public static void SetStringsSource(XML source)
        {
            _strings = XDocument.Parse(source.text).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }

        /// <summary>The strings source's text for that key, else the package's text.</summary>
        internal static string Translate(string key, string text) =>
            _strings != null && _strings.TryGetValue(key, out string translated) ? translated : text;
    }

    public class PackageItem
    {
        public UIPackage owner;
        public PackageItemType type;
        public ObjectType objectType;
        public string id;
        public string name;
        internal PackageDescription.ComponentSpec _component;
        internal object _asset;

        public string url => UIPackage.URL_PREFIX + owner.id + id;
    }

    public static class UIObjectFactory
    {
        private static readonly Dictionary<string, Type> Extensions = new Dictionary<string, Type>();

        /// <summary>Objects of the item at that URL (either form) are created as that class.</summary>
        public static void SetPackageItemExtension(string url, Type type)
        {
            Extensions[url] = type;
        }

        internal static Type GetExtension(PackageItem item)
        {
            if (Extensions.TryGetValue(item.url, out Type type))
                return type;
            Extensions.TryGetValue(UIPackage.URL_PREFIX + item.owner.name + "/" + item.name, out type);
            return type;
        }

        internal static void Clear() => Extensions.Clear();
    }

    public class NAudioClip
    {
        public AudioClip nativeClip;

        public NAudioClip(AudioClip clip)
        {
            nativeClip = clip;
        }
    }
}
