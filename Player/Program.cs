// The start, in place of the Unity player: loads the scene (the game's objects and their serialized fields),
// runs frames at 60 per second of game time and feeds the commands typed on standard input, one a line, to the
// engine and UI stand-ins. The game's log comes out through the engine stand-in (Debug.* to the console).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BuildingSystem;
using DataSystem;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility.PoolSystem;

namespace Player
{
    public static class Program
    {
        /// <summary>The game setting asset given to Main, under the asset root.</summary>
        public const string GameSettingPath = "Settings/GameSetting";
        /// <summary>Frames run after each input command (half a second), so transitions and banners finish.</summary>
        public const int FramesPerCommand = 30;

        private const string Commands = "click <ui path>, rclick <ui path>, hover [<ui path>], drag <ui path> <ui path>, " +
            "slide <ui path> <value>, key <KeyCode>, hold <KeyCode>, release <KeyCode>, tile <x> <y>, rtile <x> <y>, frames <n>, show, quit";

        /// <summary>The game's Resources, copied beside the program by the build.</summary>
        public static readonly string DefaultAssetRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static int Main(string[] args)
        {
            string assets = DefaultAssetRoot;
            string save = Path.Combine(AppContext.BaseDirectory, "SaveData");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--assets" && i + 1 < args.Length)
                    assets = args[++i];
                else if (args[i] == "--save" && i + 1 < args.Length)
                    save = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Player [--assets <Resources folder>] [--save <save folder>]\n" +
                        "then one command a line on standard input: " + Commands);
                    return 2;
                }
            }
            try
            {
                Start(assets, save);
            }
            catch (Exception e) when (e is FileNotFoundException || e is MissingFieldException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                string answer;
                try
                {
                    answer = Run(line);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                if (answer != null)
                    Console.Write(answer.EndsWith("\n") ? answer : answer + "\n");
            }
            return 0;
        }

        /// <summary>The scene loaded, then the first FramesPerCommand frames: Start runs and the main menu shows.</summary>
        public static global::Main Start(string assetRoot, string saveFolder)
        {
            global::Main main = LoadScene(assetRoot, saveFolder);
            EngineHost.RunFrames(FramesPerCommand);
            return main;
        }

        /// <summary>
        /// What Unity does on loading the scene: the asset root and save folder set, the scene's objects made
        /// under an inactive root, their serialized fields set, then the root activated, so every Awake sees
        /// its fields. The first frame (Start) is left to the caller.
        /// </summary>
        private static global::Main LoadScene(string assetRoot, string saveFolder)
        {
            EngineHost.AssetRoot = assetRoot;
            Directory.CreateDirectory(saveFolder);
            EngineHost.PersistentDataPath = saveFolder;
            var setting = Resources.Load<GameSettingObject>(GameSettingPath);
            if (setting == null)
                throw new FileNotFoundException("no game setting asset '" + GameSettingPath + "' under " + Path.GetFullPath(assetRoot));

            var scene = new GameObject("Scene");
            scene.SetActive(false);
            // UIManager first: Main's Awake sets up the UI on UIManager's packages.
            Child(scene, "UIManager").AddComponent<UIManager>();
            Child(scene, "ShortcutManager").AddComponent<ShortcutManager>();
            Child(scene, "ConstructionTipManager").AddComponent<ConstructionTipManager>();
            Child(scene, "TimedObjectsManager").AddComponent<TimedObjectsManager>();
            GameObject cameraObject = Child(scene, "Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            var gameCamera = cameraObject.AddComponent<GameCamera>();
            GameObject mainObject = Child(scene, "Main");
            mainObject.AddComponent<AudioSource>();
            var main = mainObject.AddComponent<global::Main>();
            SetField(main, "_gameCamera", gameCamera);
            SetField(main, "_gameSettingObject", setting);
            scene.SetActive(true);
            return main;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        // As Unity's serializer: the field is set whatever its access.
        private static void SetField(object target, string name, object value)
        {
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
                throw new MissingFieldException(target.GetType().Name, name);
            field.SetValue(target, value);
        }

        /// <summary>
        /// One command (not quit). Returns what to print: a refusal, the UI tree, or null when the command was
        /// done. Input commands are followed by FramesPerCommand frames.
        /// </summary>
        public static string Run(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            string refusal;
            switch (words[0])
            {
                case "click":
                case "rclick":
                    refusal = words[0] == "click" ? UIHost.Click(arg) : UIHost.RightClick(arg);
                    MouseToPointer();
                    break;
                case "hover":
                    // With no path the pointer leaves the UI.
                    if (arg.Length == 0)
                    {
                        UIHost.RollOut();
                        refusal = null;
                        break;
                    }
                    refusal = UIHost.RollOver(arg);
                    MouseToPointer();
                    break;
                case "drag":
                    string[] paths = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (paths.Length != 2)
                        return "refused: drag <ui path> <ui path>";
                    refusal = UIHost.DragDrop(paths[0], paths[1]);
                    MouseToPointer();
                    break;
                case "slide":
                    int cut = arg.LastIndexOf(' ');
                    if (cut < 0 || !double.TryParse(arg.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        return "refused: slide <ui path> <value>";
                    refusal = UIHost.Slide(arg.Substring(0, cut), value);
                    MouseToPointer();
                    break;
                case "key":
                case "hold":
                case "release":
                    if (!Enum.TryParse(arg, true, out KeyCode key) || int.TryParse(arg, out _))
                        return "refused: no key '" + arg + "'";
                    EngineHost.SetKey(key, words[0] != "release");
                    if (words[0] == "key")
                    {
                        UIHost.PressKey(key);
                        EngineHost.RunFrame();
                        EngineHost.SetKey(key, false);
                    }
                    refusal = null;
                    break;
                case "tile":
                case "rtile":
                    string[] xy = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (xy.Length != 2 || !int.TryParse(xy[0], out int x) || !int.TryParse(xy[1], out int y))
                        return "refused: " + words[0] + " <x> <y>";
                    refusal = PressTile(new Vector2Int(x, y), words[0] == "tile" ? 0 : 1);
                    break;
                case "frames":
                    if (!int.TryParse(arg, NumberStyles.None, CultureInfo.InvariantCulture, out int count))
                        return "refused: frames <n>";
                    EngineHost.RunFrames(count);
                    return null;
                case "show":
                    return UIHost.DumpTree();
                default:
                    return "refused: unknown command '" + words[0] + "' (commands: " + Commands + ")";
            }
            EngineHost.RunFrames(FramesPerCommand);
            return refusal == null ? null : "refused: " + refusal;
        }

        /// <summary>The mouse is now where the UI pointer went (the press, the hover or the drop).</summary>
        private static void MouseToPointer()
        {
            Vector2 touch = Stage.inst.touchPosition;
            EngineHost.SetMousePosition(new Vector2(touch.x, Screen.height - touch.y));
        }

        /// <summary>
        /// A left (button 0) or right (1) press on the scene over the tile: the mouse moved off the UI to the
        /// tile's screen point, two frames for the game to read the tile under it, then the press on the stage.
        /// </summary>
        private static string PressTile(Vector2Int coord, int button)
        {
            Vector3 point = global::Main.GameCamera.WorldToScreen(global::Main.Terrain.CoordToPosition(coord));
            if (point.z <= 0 || point.x < 0 || point.x > Screen.width || point.y < 0 || point.y > Screen.height)
                return "tile " + coord + " is not on screen";
            UIHost.RollOut();
            EngineHost.SetMousePosition(point);
            EngineHost.RunFrames(2);
            UIHost.TouchStage(new Vector2(point.x, Screen.height - point.y), button);
            return null;
        }
    }
}
