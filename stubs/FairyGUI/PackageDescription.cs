// Stand-in for FairyGUI's binary package format: the loader of a plain JSON package description,
// and the construction of objects from it (what FairyGUI's ConstructFromResource does).
//
// FORMAT. One file per package, "UI/<Package>.json" under the engine's asset root (001_UIPackageMain/Resources)
// (UIPackage.AddPackage("UI/<Package>")):
//
// {
//   "name": "UIPackage_Main",                 package name: ui://<name>/<item> URLs, GetByName
//   "id": "oky0ubd1",                         package id: ui://<id><itemid> URLs
//   "images":     ["Image_Chip", "Icon_Sword a1b2"],    image items, "name" or "name id"
//   "sounds":     ["按钮A"],                              sound items (GetItemAssetByURL → NAudioClip)
//   "movieclips": ["Fire"],                               movie clip items
//   "components": {                           component items by name (= the class name without "UI_")
//     "Item_Supply": {
//       "id": "xc8q6h",                       item id (a class's URL is "ui://" + package id + id);
//                                             without one the id is the name
//       "base": "Button",                     Component (default) | Button | Label | ProgressBar |
//                                             Slider | ComboBox | ScrollBar
//       "mode": "Check",                      Button: Common (default) | Check | Radio
//       "popup": "ComboBox_Language_popup",   ComboBox: the dropdown component; its List child named
//                                             "list" shows the items (default: a plain list)
//       "items": ["English"], "values": ["en"],   ComboBox: initial items and values
//       "controllers": ["c_side: front back", "button: up down", "CardType: 0 1 2 3"],
//                                             in index order: "name: page page ..." (page names without
//                                             spaces; page 0 is selected at creation)
//       "children": ["Image bg", "Text Label_Name text='Sword'", ...],     in index order, see below
//       "transitions": ["t1 0.3 TouchDisable@0 TouchEnable@0.3", "t0 0.5"]
//                                             in index order: "name seconds label@seconds ...": plays for
//                                             that long; SetHook(label) runs at that time (a label
//                                             without @ is at 0); PlayReverse counts from the end.
//                                             A label "child.visible=true|false" shows or hides the
//                                             owner's child, "controller=page" selects the owner's
//                                             controller page, at that time
//     }
//   }
// }
//
// A child is a string "<type> <name> key=value key='value with spaces' ..." ('' inside quotes is one
// quote), or an object {"type": "...", "name": "...", "key": value, ...} with the same keys.
//   type: a component of this package by name, "ui://<package>/<component>" for another package's,
//         or a built-in: Text, RichText, InputText, Image, Graph, Group, Loader, MovieClip, List,
//         Component, Button, Label, ComboBox, ProgressBar, Slider, ScrollBar (a built-in Button, Label
//         or ComboBox gets a Text child "title", so title, text and GetTextField() work on it)
//   name: the child's name (GetChild, host paths); generated fields are "m_" + name
//   keys: text, icon, visible=false, enabled=false, touchable=false, grayed=true, x, y, width, height,
//         value, max (ProgressBar, Slider), selected=true (Button), mode=Common|Check|Radio (Button),
//         controller=<controller of the owning component> page=<page name or index> (Button: its
//         relatedController; a Radio button selects that page, a click on a Common one too),
//         group=<name of a Group child of the owning component> (hidden with the group),
//         gear=<controller of the owning component>:<page>,<page>... (shown only on those pages),
//         item=<component name or URL> (List: defaultItem, what numItems creates),
//         items=<n> (List: n pre-placed items of the defaultItem; in the object form also an array of
//         children, e.g. "items": ["Item_LevelType a", "Button b"]),
//         selection=Single|Multiple|Multiple_SingleClick|None (List, default Single)
//
// STRINGS. A strings source (UIPackage.SetStringsSource) holds <string name="key">text</string> entries; a
// component created after it takes each text that has an entry from it, else keeps the package's text:
//   <component>-<child>   the text key of that child of the component (a text's text, a button's or label's title)
//   <component>-<list>-<item>   the text key of a pre-placed item of that list child
//   <component>-<i>       item i of that ComboBox component's items
//
// Creation of a component: its class (the extension registered for its URL, else its base), the
// controllers, the children in order (components recursively, each one complete with its own
// ConstructFromXML run, then the child's keys applied), then groups, related controllers and
// pre-placed list items, the transitions, and last ConstructFromXML(null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace FairyGUI
{
    internal static class PackageDescription
    {
        internal class ChildSpec
        {
            public string type;
            public string name;
            public readonly Dictionary<string, string> keys = new Dictionary<string, string>();
            public List<ChildSpec> items;
        }

        internal class ComponentSpec
        {
            public string baseType = "Component";
            public JObject json;
            public List<ChildSpec> children;
        }

        private static readonly Regex Token = new Regex(@"[^\s']+='(?:[^']|'')*'|\S+");

        internal static UIPackage Load(string text, string source)
        {
            JObject json = JObject.Parse(text);
            var package = new UIPackage { name = (string)json["name"], id = (string)json["id"] ?? (string)json["name"] };
            AddItems(package, json["images"], PackageItemType.Image, ObjectType.Image);
            AddItems(package, json["sounds"], PackageItemType.Sound, ObjectType.Image);
            AddItems(package, json["movieclips"], PackageItemType.MovieClip, ObjectType.MovieClip);
            foreach (JProperty prop in ((JObject)json["components"] ?? new JObject()).Properties())
            {
                var desc = (JObject)prop.Value;
                var spec = new ComponentSpec { json = desc, baseType = (string)desc["base"] ?? "Component" };
                try
                {
                    spec.children = ParseChildren(desc["children"]);
                }
                catch (Exception e)
                {
                    throw new FormatException(source + ": component " + prop.Name + ": " + e.Message, e);
                }
                Add(package, prop.Name, (string)desc["id"], PackageItemType.Component,
                    (ObjectType)Enum.Parse(typeof(ObjectType), spec.baseType)).
                    _component = spec;
            }
            return package;
        }

        private static void AddItems(UIPackage package, JToken list, PackageItemType type, ObjectType objectType)
        {
            foreach (JToken entry in list ?? new JArray())
            {
                string[] parts = ((string)entry).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Add(package, parts[0], parts.Length > 1 ? parts[1] : null, type, objectType);
            }
        }

        private static PackageItem Add(UIPackage package, string name, string id, PackageItemType type, ObjectType objectType)
        {
            var item = new PackageItem { owner = package, name = name, id = id ?? name, type = type, objectType = objectType };
            package._itemsByName[item.name] = item;
            package._itemsById[item.id] = item;
            return item;
        }

        private static List<ChildSpec> ParseChildren(JToken list)
        {
            var specs = new List<ChildSpec>();
            foreach (JToken entry in list ?? new JArray())
                specs.Add(entry is JObject obj ? ParseObject(obj) : ParseLine((string)entry));
            return specs;
        }

        private static ChildSpec ParseLine(string line)
        {
            var spec = new ChildSpec();
            foreach (Match m in Token.Matches(line))
            {
                int eq = m.Value.IndexOf('=');
                if (spec.type == null)
                    spec.type = m.Value;
                else if (spec.name == null && eq < 0)
                    spec.name = m.Value;
                else if (eq <= 0)
                    throw new FormatException("bad token '" + m.Value + "' in '" + line + "'");
                else
                {
                    string value = m.Value.Substring(eq + 1);
                    if (value.StartsWith("'"))
                        value = value.Substring(1, value.Length - 2).Replace("''", "'");
                    spec.keys[m.Value.Substring(0, eq)] = value;
                }
            }
            spec.name ??= string.Empty;
            return spec;
        }

        private static ChildSpec ParseObject(JObject obj)
        {
            var spec = new ChildSpec { type = (string)obj["type"], name = (string)obj["name"] ?? string.Empty };
            foreach (JProperty prop in obj.Properties())
            {
                if (prop.Name == "items" && prop.Value is JArray)
                    spec.items = ParseChildren(prop.Value);
                else if (prop.Name != "type" && prop.Name != "name")
                    spec.keys[prop.Name] = prop.Value.Type == JTokenType.Boolean ? ((bool)prop.Value ? "true" : "false") : (string)prop.Value;
            }
            return spec;
        }

        /// <summary>Creates the object of a package item (components complete with ConstructFromXML).</summary>
        internal static GObject Create(PackageItem item)
        {
            if (item.type == PackageItemType.Image)
                return new GImage { name = item.name, packageItem = item, icon = item.url };
            if (item.type == PackageItemType.MovieClip)
                return new GMovieClip { name = item.name, packageItem = item, icon = item.url };
            if (item.type != PackageItemType.Component)
                return null;
            Type extension = UIObjectFactory.GetExtension(item);
            var com = (GComponent)(extension != null ? Activator.CreateInstance(extension) : CreateBare(item._component.baseType));
            com.name = item.name;
            com.packageItem = item;
            Construct(com, item);
            com.ConstructFromXML(null);
            return com;
        }

        private static void Construct(GComponent com, PackageItem item)
        {
            ComponentSpec spec = item._component;
            JObject json = spec.json;
            foreach (JToken line in json["controllers"] ?? new JArray())
            {
                string[] parts = ((string)line).Split(':');
                var controller = new Controller { name = parts[0].Trim(), parent = com };
                if (parts.Length > 1)
                    controller._pageNames.AddRange(parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                controller.SetSelectedIndex(controller.pageCount > 0 ? 0 : -1);
                com._controllers.Add(controller);
            }
            foreach (ChildSpec childSpec in spec.children)
                com.AddChild(CreateChild(childSpec, item.owner, item.name));
            for (int i = 0; i < spec.children.Count; i++)
                ApplyLinks(com.GetChildAt(i), spec.children[i], com, item.owner);
            foreach (JToken line in json["transitions"] ?? new JArray())
            {
                string[] parts = ((string)line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var transition = new Transition { name = parts[0], owner = com };
                transition._duration = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f;
                for (int i = 2; i < parts.Length; i++)
                {
                    string[] hook = parts[i].Split('@');
                    transition._labels.Add(new KeyValuePair<string, float>(hook[0],
                        hook.Length > 1 ? float.Parse(hook[1], CultureInfo.InvariantCulture) : 0f));
                }
                com._transitions.Add(transition);
            }
            if (com is GButton button && json["mode"] != null)
                button.mode = (ButtonMode)Enum.Parse(typeof(ButtonMode), (string)json["mode"]);
            if (com is GComboBox combo)
            {
                if (json["popup"] != null)
                    combo._dropdownURL = ResolveURL((string)json["popup"], item.owner);
                combo.values = json["values"]?.ToObject<string[]>() ?? new string[0];
                combo.items = json["items"]?.ToObject<string[]>().Select((text, i) => UIPackage.Translate(item.name + "-" + i, text)).ToArray() ?? new string[0];
            }
        }

        private static GObject CreateChild(ChildSpec spec, UIPackage package, string owner)
        {
            PackageItem item = spec.type.StartsWith(UIPackage.URL_PREFIX)
                ? UIPackage.GetItemByURL(spec.type)
                : package.GetItemByName(spec.type);
            GObject child = item != null ? Create(item) : CreateBuiltIn(spec.type);
            if (child == null)
                throw new FormatException("FairyGUI: unknown child type " + spec.type + " (" + spec.name + ") in " + package.name);
            child.name = spec.name;
            foreach (KeyValuePair<string, string> pair in spec.keys)
            {
                string v = pair.Value;
                switch (pair.Key)
                {
                    case "text": child.text = UIPackage.Translate(owner + "-" + spec.name, v); break;
                    case "icon": child.icon = v; break;
                    case "visible": child.visible = bool.Parse(v); break;
                    case "enabled": child.enabled = bool.Parse(v); break;
                    case "touchable": child.touchable = bool.Parse(v); break;
                    case "grayed": child.grayed = bool.Parse(v); break;
                    case "x": child.x = Number(v); break;
                    case "y": child.y = Number(v); break;
                    case "width": child.width = Number(v); break;
                    case "height": child.height = Number(v); break;
                    case "value":
                        if (child is GSlider slider) slider.value = Number(v); else ((GProgressBar)child).value = Number(v);
                        break;
                    case "max":
                        if (child is GSlider slider2) slider2.max = Number(v); else ((GProgressBar)child).max = Number(v);
                        break;
                    case "mode": ((GButton)child).mode = (ButtonMode)Enum.Parse(typeof(ButtonMode), v); break;
                    case "item": ((GList)child).defaultItem = ResolveURL(v, package); break;
                    case "selection": ((GList)child).selectionMode = (ListSelectionMode)Enum.Parse(typeof(ListSelectionMode), v); break;
                    case "selected": case "controller": case "page": case "group": case "gear": case "items": break;
                    default: throw new FormatException("FairyGUI: unknown key " + pair.Key + " on " + spec.name);
                }
            }
            return child;
        }

        /// <summary>The keys that name other objects of the owner: groups, controllers, gears, list items.</summary>
        private static void ApplyLinks(GObject child, ChildSpec spec, GComponent owner, UIPackage package)
        {
            if (spec.keys.TryGetValue("group", out string groupName))
                child.group = owner.GetChild(groupName) as GGroup ?? throw new FormatException("FairyGUI: no group " + groupName + " in " + owner.name);
            if (spec.keys.TryGetValue("controller", out string controllerName))
            {
                var button = (GButton)child;
                button.relatedController = owner.GetController(controllerName) ?? throw new FormatException("FairyGUI: no controller " + controllerName + " in " + owner.name);
                spec.keys.TryGetValue("page", out string page);
                int index = button.relatedController._pageNames.IndexOf(page);
                button._relatedPage = index >= 0 ? index : page != null ? int.Parse(page) : -1;
                button.OnControllerChanged(button.relatedController);
            }
            if (spec.keys.TryGetValue("gear", out string gear))
            {
                string[] parts = gear.Split(':');
                Controller controller = owner.GetController(parts[0]) ?? throw new FormatException("FairyGUI: no controller " + parts[0] + " in " + owner.name);
                string[] pages = parts[1].Split(',');
                Action show = () => child.visible = Array.IndexOf(pages, controller.selectedPage) >= 0;
                controller._gears.Add(show);
                show();
            }
            if (spec.keys.TryGetValue("selected", out string selected))
                ((GButton)child).selected = bool.Parse(selected);
            if (child is GList list)
            {
                if (spec.items != null)
                    spec.items.ForEach(s => list.AddChild(CreateChild(s, package, owner.packageItem.name + "-" + spec.name)));
                else if (spec.keys.TryGetValue("items", out string count))
                    list.numItems = int.Parse(count);
            }
        }

        private static float Number(string v) => float.Parse(v, CultureInfo.InvariantCulture);

        private static string ResolveURL(string nameOrUrl, UIPackage package)
        {
            if (nameOrUrl.StartsWith(UIPackage.URL_PREFIX))
                return nameOrUrl;
            return package.GetItemByName(nameOrUrl)?.url ?? throw new FormatException("FairyGUI: no component " + nameOrUrl + " in " + package.name);
        }

        /// <summary>A built-in child; a Button, Label or ComboBox gets its "title" text.</summary>
        internal static GObject CreateBuiltIn(string type)
        {
            GObject obj = CreateBare(type);
            if (obj is GButton || obj is GLabel || obj is GComboBox)
                ((GComponent)obj).AddChild(new GTextField { name = "title" });
            return obj;
        }

        /// <summary>An object of a base type, without children.</summary>
        internal static GObject CreateBare(string type)
        {
            switch (type)
            {
                case "Text": case "InputText": return new GTextField();
                case "RichText": return new GRichTextField();
                case "Image": return new GImage();
                case "Graph": return new GGraph();
                case "Group": return new GGroup();
                case "Loader": return new GLoader();
                case "MovieClip": return new GMovieClip();
                case "List": return new GList();
                case "Component": return new GComponent();
                case "Button": return new GButton();
                case "Label": return new GLabel();
                case "ComboBox": return new GComboBox();
                case "ProgressBar": return new GProgressBar();
                case "Slider": return new GSlider();
                case "ScrollBar": return new GScrollBar();
                default: return null;
            }
        }
    }
}
