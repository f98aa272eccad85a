using System;
using FairyGUI;
using UISystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The UI classes on the package description, through UIManager as the game starts it: the key
    // rebinding panel of the settings view, and the choice dialog of the rule-driven commands.
    [Collection("Engine")]
    public class UITests : GameTest
    {
        public UITests()
        {
            SaveCenter.LoadMetaData();
            // Awake loads the packages and binds the component classes.
            Assert.NotNull(UIManager.Inst.package_Main);
        }

        private static void NotRefused(string refusal) => Assert.Null(refusal);

        /// <summary>The settings view shown, its shortcut panel opened by its button; the defaults are in force.</summary>
        private static void OpenShortcutPanel()
        {
            StatisticsManager.Init_Action_KeyConfig_Dict(true);
            UIManager.Inst.UIView_GameSetting.visible = true;
            NotRefused(UIHost.Click("UIView_GameSetting/Btn_Shortcut"));
        }

        private static KeyConfig Live(string action) => SaveCenter.MetaData.action_KeyConfig_Dict[action];

        [Fact]
        public void ShortcutPanel_RebindThenApply_SavesTheNewKeyInMetaData()
        {
            OpenShortcutPanel();
            // Row 0 is the first default action, UI_CenterCamera on H.
            NotRefused(UIHost.Click("UIView_GameSetting/Panel_Shortcut/List/0"));
            UIHost.PressKey(KeyCode.J);
            Assert.Equal(KeyCode.H, Live("UI_CenterCamera")._KeyCode);

            NotRefused(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));

            Assert.False(UIManager.Inst.UIView_GameSetting.m_Panel_Shortcut.visible);
            SaveCenter.LoadMetaData();
            Assert.Equal(KeyCode.J, Live("UI_CenterCamera")._KeyCode);
        }

        [Fact]
        public void ShortcutPanel_KeyTakenByAnotherAction_BlocksApplyUntilReset()
        {
            OpenShortcutPanel();
            // T already draws cards, pressed the same way as centring the camera.
            NotRefused(UIHost.Click("UIView_GameSetting/Panel_Shortcut/List/0"));
            UIHost.PressKey(KeyCode.T);

            Assert.NotNull(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));
            Assert.True(UIManager.Inst.UIView_GameSetting.m_Panel_Shortcut.m_TextField_Repeat.visible);

            NotRefused(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Reset"));
            NotRefused(UIHost.Click("UIView_GameSetting/Panel_Shortcut/Button_Apply"));
            Assert.Equal(KeyCode.H, Live("UI_CenterCamera")._KeyCode);
        }

        [Fact]
        public void ChooseTurretCategory_TakesExactlyOnePick_AndBansThatCategory()
        {
            UIManager.Inst.ShowUI_Panel_ChooseTurret("选择禁抽卡牌");

            // Nothing picked: below the minimum of one.
            Assert.NotNull(UIHost.Click("Panel_ChooseTurret/Button_1"));
            NotRefused(UIHost.Click("Panel_ChooseTurret/List/2"));
            // A second pick past the maximum of one drops the first.
            NotRefused(UIHost.Click("Panel_ChooseTurret/List/4"));
            Assert.False(UIManager.Inst.UI_Panel_ChooseTurret.m_List.GetChildAt(2).asButton.selected);

            NotRefused(UIHost.Click("Panel_ChooseTurret/Button_1"));

            Assert.Equal("E", global::Main.Game.Data.CannotDrawnCardCategory);
            Assert.Null(UIManager.Inst.UI_Panel_ChooseTurret.parent);
        }
    }
}
