using System;
using System.IO;
using FairyGUI;
using UISystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The UI classes on the package description, through UIManager as the game starts it: the key
    // rebinding panel of the settings view, and the choice dialog of the rule-driven commands.
    [Collection("Engine")]
    public class UITests : IDisposable
    {
        private readonly bool _logToConsole = EngineHost.LogToConsole;
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "uitests-" + Guid.NewGuid().ToString("N"));

        public UITests()
        {
            EngineHost.Reset();
            UIHost.Reset();
            EngineHost.LogToConsole = false;
            EngineHost.AssetRoot = ResourcesFolder();
            Directory.CreateDirectory(_saveFolder);
            EngineHost.PersistentDataPath = _saveFolder;
            SaveCenter.LoadMetaData();
            SaveCenter.GameData = new GameData();
            // Awake loads the packages and binds the component classes.
            Assert.NotNull(UIManager.Inst.package_Main);
        }

        public void Dispose()
        {
            UIHost.Reset();
            EngineHost.Reset();
            EngineHost.LogToConsole = _logToConsole;
            Directory.Delete(_saveFolder, true);
        }

        internal static string ResourcesFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "001_UIPackageMain", "Resources");
                if (Directory.Exists(path))
                    return path;
            }
            throw new DirectoryNotFoundException("001_UIPackageMain/Resources");
        }

        private static void Ok(string refusal) => Assert.Null(refusal);

        /// <summary>The settings view shown, its shortcut panel opened by its button; the defaults are in force.</summary>
        private static void OpenShortcutPanel()
        {
            StatisticsManager.Init_Action_KeyConfig_Dict(true);
            UIManager.Inst.UIView_GameSetting.visible = true;
            Ok(UIHost.Click("UIView_GameSetting/Btn_Shortcut"));
        }

        private static KeyConfig Live(string action) => SaveCenter.MetaData.action_KeyConfig_Dict[action];

        [Fact]
        public void ShortcutPanel_RebindThenApply_SavesTheNewKeyInMetaData()
        {
            OpenShortcutPanel();
            // Row 0 is the first default action, UI_CenterCamera on H.
            Ok(UIHost.Click("UIView_GameSetting/Panel_Shortcut/List/0"));
            UIHost.PressKey(KeyCode.J);
            Assert.Equal(KeyCode.H, Live("UI_CenterCamera")._KeyCode);

            Ok(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));

            Assert.False(UIManager.Inst.UIView_GameSetting.m_Panel_Shortcut.visible);
            SaveCenter.LoadMetaData();
            Assert.Equal(KeyCode.J, Live("UI_CenterCamera")._KeyCode);
        }

        [Fact]
        public void ShortcutPanel_KeyTakenByAnotherAction_BlocksApplyUntilReset()
        {
            OpenShortcutPanel();
            // T already draws cards, pressed the same way as centring the camera.
            Ok(UIHost.Click("UIView_GameSetting/Panel_Shortcut/List/0"));
            UIHost.PressKey(KeyCode.T);

            Assert.NotNull(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));
            Assert.True(UIManager.Inst.UIView_GameSetting.m_Panel_Shortcut.m_TextField_Repeat.visible);

            Ok(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Reset"));
            Ok(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));
            Assert.Equal(KeyCode.H, Live("UI_CenterCamera")._KeyCode);
        }

        [Fact]
        public void ChooseTurretCategory_TakesExactlyOnePick_AndBansThatCategory()
        {
            UIManager.Inst.ShowUI_Panel_ChooseTurret("选择禁抽卡牌");

            // Nothing picked: below the minimum of one.
            Assert.NotNull(UIHost.Click("Panel_ChooseTurret/Button_1"));
            Ok(UIHost.Click("Panel_ChooseTurret/List/2"));
            // A second pick past the maximum of one drops the first.
            Ok(UIHost.Click("Panel_ChooseTurret/List/4"));
            Assert.False(UIManager.Inst.UI_Panel_ChooseTurret.m_List.GetChildAt(2).asButton.selected);

            Ok(UIHost.Click("Panel_ChooseTurret/Button_1"));

            Assert.Equal("E", global::Main.Game.Data.CannotDrawnCardCategory);
            Assert.Null(UIManager.Inst.UI_Panel_ChooseTurret.parent);
        }
    }
}
