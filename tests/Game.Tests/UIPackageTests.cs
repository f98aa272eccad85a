using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The UI package descriptions (Resources/UI) against the game's component classes, which bind
    // their parts by index and cast them hard: the game started as the Player starts it.
    [Collection("Engine")]
    public class UIPackageTests : IDisposable
    {
        private readonly bool _logToConsole = EngineHost.LogToConsole;
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "uipackagetests-" + Guid.NewGuid().ToString("N"));

        public UIPackageTests()
        {
            EngineHost.Reset();
            UIHost.Reset();
            SettingCenter.ClearCache();
            EngineHost.LogToConsole = false;
            // The game's statics from an earlier start: the lazily made terrain and the run.
            typeof(Main).GetField("_terrainObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PropertyInfo game = typeof(Main).GetProperty("Game");
            game.SetValue(null, Activator.CreateInstance(game.PropertyType));
            Player.Program.Start(Player.Program.DefaultAssetRoot, _saveFolder);
        }

        public void Dispose()
        {
            UIHost.Reset();
            EngineHost.Reset();
            SettingCenter.ClearCache();
            EngineHost.LogToConsole = _logToConsole;
            Directory.Delete(_saveFolder, true);
        }

        [Fact]
        public void EveryComponentClass_IsMadeFromThePackage_WithEveryBoundPartSet()
        {
            Type[] classes = typeof(UIManager).Assembly.GetTypes()
                .Where(t => t.Namespace == "UIPackage_Main" && typeof(GComponent).IsAssignableFrom(t) && !t.IsAbstract)
                .ToArray();
            Assert.True(classes.Length >= 129, classes.Length + " component classes");
            foreach (Type type in classes)
            {
                object ui = type.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                Assert.IsType(type, ui);
                foreach (FieldInfo field in type.GetFields().Where(f => f.Name.StartsWith("m_")))
                    Assert.True(field.GetValue(ui) != null, type.Name + "." + field.Name + " is not bound");
            }
        }
    }
}
