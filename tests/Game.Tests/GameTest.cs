using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DataSystem;
using FairyGUI;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The set-up the tests of the running game share: the engine, the UI and the settings back to a fresh start,
    // console logging off, the shipped Resources (the Player's copy) as asset root, a temp save folder, Main's
    // statics from an earlier start dropped, and what is logged collected. They touch global state: every class
    // on this base is in the "Engine" collection.
    public abstract class GameTest : IDisposable
    {
        private readonly bool _logToConsole = EngineHost.LogToConsole;
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        /// <summary>Everything logged above a plain Log: warnings, asserts, errors and exceptions.</summary>
        protected readonly List<(LogType type, string text)> Logs = new List<(LogType, string)>();

        protected GameTest()
        {
            EngineHost.Reset();
            UIHost.Reset();
            SettingCenter.ClearCache();
            EngineHost.LogToConsole = false;
            EngineHost.AssetRoot = Player.Program.DefaultAssetRoot;
            Directory.CreateDirectory(SaveFolder);
            EngineHost.PersistentDataPath = SaveFolder;
            // The lazily made terrain and the run of an earlier start.
            typeof(Main).GetField("_terrainObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PropertyInfo game = typeof(Main).GetProperty("Game");
            game.SetValue(null, Activator.CreateInstance(game.PropertyType));
            SaveCenter.GameData = new GameData();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UIHost.Reset();
            EngineHost.Reset();
            SettingCenter.ClearCache();
            EngineHost.LogToConsole = _logToConsole;
            if (Directory.Exists(SaveFolder))
                Directory.Delete(SaveFolder, true);
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Log)
                Logs.Add((type, condition + "\n" + stackTrace));
        }

        /// <summary>The errors and exceptions logged so far.</summary>
        protected IEnumerable<string> Errors => Logs.Where(l => l.type == LogType.Error || l.type == LogType.Exception).Select(l => l.text);

        /// <summary>
        /// The game started by the Player program, on the main menu. gameSetting may change the game setting asset
        /// before Main's Awake reads it.
        /// </summary>
        protected void StartPlayer(Action<GameSettingObject> gameSetting = null)
        {
            gameSetting?.Invoke(Resources.Load<GameSettingObject>(Player.Program.GameSettingPath));
            Player.Program.Start(Player.Program.DefaultAssetRoot, SaveFolder);
        }

        /// <summary>A Player command that must not be refused.</summary>
        protected static void Ok(string command) => Assert.Null(Player.Program.Run(command));

        /// <summary>The main state machine's current (innermost) state.</summary>
        protected static string State => Main.FSMAgent.State.Name;

        /// <summary>The text shown (variables filled in) on the first visible object of that name, as "show" prints it; null if none.</summary>
        protected static string ShownText(string name)
        {
            Match shown = Regex.Match(Player.Program.Run("show"), "^ *\\S+ " + Regex.Escape(name) + " \"(.*?)\"", RegexOptions.Multiline);
            return shown.Success ? shown.Groups[1].Value : null;
        }

        /// <summary>How many cards of that kind the hand holds.</summary>
        protected static int CountInHand(Func<Item, bool> which) => Main.Game.Inventory.Items.Where(which).Sum(item => item.Count);

        /// <summary>A click on the first hand card of that kind.</summary>
        protected static void ClickHandCard(Func<Item, bool> which) =>
            Ok("click UIView_Game_Construction/UIPanel_Items/List/" + Main.Game.Inventory.Items.ToList().FindIndex(item => which(item)));

        /// <summary>The hand as "name x count" entries, in order.</summary>
        protected static string Hand => string.Join(",", Main.Game.Inventory.Items.Select(item => item.SettingName + "x" + item.Count));

        /// <summary>How many cards of that setting the hand holds.</summary>
        protected static int InHand(string name) => CountInHand(item => item.SettingName == name);

        /// <summary>A click on the hand card of that setting.</summary>
        protected static void ClickHand(string name) => ClickHandCard(item => item.SettingName == name);

        /// <summary>Start on the menu, "no" to the tutorial: the first level's construction.</summary>
        protected static void StartNewRun()
        {
            Ok("click UIView_MainMenu/Btn_Start/Btn_ConcreteItem");
            Ok("click UIPanel_ConfirmPopup2Option/Button_No");
        }

        /// <summary>The battle of a level without spawners on the map ends at once, and EndLevel goes on.</summary>
        protected static void FightLevel()
        {
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartBattle);
            Assert.Equal(nameof(FSM_Main.State_Game_Battle), State);
            Ok("frames 3");
        }
    }
}
