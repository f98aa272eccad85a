/*
 * Drives the main menu through the Player's click, slide, key and frame commands. The menu is
 * checked through its view, the shown texts and the saved profile and options. SaveProfile writes
 * a profile before launch, and Unlock marks a mode's difficulty unlocked in the statistics
 * mid-test. Between them they set up what the menu reads. The tests cover the launch state, the
 * mode and difficulty arrows and their rules, and the settings view's resolution countdown,
 * volumes and language. They also cover the codex, credits, tutorial, continue, the Final
 * Challenge and the battle preparation picker.
 */
using System;
using System.Linq;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The main menu's jobs as the player does them through the Player: the start, the mode and difficulty
    // pickers, settings, the codex and credits, a new game (tutorial, Final Challenge) and battle preparation.
    [Collection("Engine")]
    public class MenuTests : GameTest
    {
        private static UIPackage_Main.UI_UIView_MainMenu Menu => UIManager.Inst.UIView_MainMenu;
        /// <summary>
        /// The difficulty label's text read from "show", with variables filled in.
        /// </summary>
        private static string Difficulty => ShownText("Label_Difficulty");
        private static string ModeTitle => Menu.m_Panel_GameMode.title;
        /// <summary>
        /// The profile held by SaveCenter, the one the menu and the statistics calls read and
        /// change.
        /// </summary>
        private static Statistics.Statistics_Player Profile => SaveCenter.Data.PlayerData;

        /// <summary>A profile saved before the game starts (as an earlier session left it).</summary>
        private static void SaveProfile(Action<Statistics.Statistics_Player> change)
        {
            SaveCenter.LoadData();
            change(SaveCenter.Data.PlayerData);
            SaveCenter.SaveData();
        }

        /// <summary>
        /// Marks difficulty `difficulty` of game mode `mode` as unlocked in the player's
        /// statistics.
        /// </summary>
        private static void Unlock(int mode, int difficulty) => StatisticsManager.Set_PerDifficulty_unlock(mode, difficulty, true);

        [Fact]
        public void Launch_RestoresTheLastDifficultyAndMode_FallsBackToAListedResolution_ShortcutsOff_ErrorsPopUp()
        {
            // Both difficulty and mode last played are stored as 1; the labels below show them
            // restored.
            SaveProfile(p => (p.difficulty_lastPlayed, p.gameMode_lastPlayed) = (1, 1));
            SaveCenter.LoadMetaData();
            // A resolution the settings list does not offer, saved as if from an earlier session.
            SaveCenter.MetaData.resolution = "3840x2160";
            SaveCenter.SaveMetaData();
            StartPlayer();

            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
            Assert.Equal("难度 1", Difficulty);
            Assert.Equal("休闲模式", ModeTitle);
            // Shortcuts and edge scrolling start off on the menu.
            Assert.False(ShortcutManager.Inst.enableShortcut);
            Assert.False(Main.GameCamera.enableBoundaryMovement);
            // A resolution not offered falls back to the last one listed, silently.
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal("1920x1080", SaveCenter.MetaData.resolution);
            // The fallback happens with no confirm popup on screen.
            Assert.Null(ShownText("UIPanel_ConfirmPopup2Option"));

            // An error log opens the log panel with its text; the close button hides it.
            Debug.LogError("disk full");
            Assert.Contains("disk full", UIHost.Find("UIPanel_LogMessage/ContentPane_LogMessage").text);
            Ok("click UIPanel_LogMessage/Button_Close");
            Assert.False(UIHost.Find("UIPanel_LogMessage").visible);
        }

        [Fact]
        public void GameMode_LockedUntilDifficulty1IsUnlocked_ThenSwitches_DifficultyBackTo0_SavedRunDeleted()
        {
            StartPlayer();
            StartNewRun();
            // Giving up keeps the run's save, so the mode switch below has a save to delete.
            Main.Game.GameGiveUp();
            Assert.True(SaveCenter.SaveGameExist());

            // While mode 0's difficulty 1 is locked, the arrow does not move to the next mode and
            // the saved run is kept.
            Ok("click UIView_MainMenu/Panel_GameMode/Btn_RightArrow");
            Assert.Equal("标准模式", ModeTitle);
            Assert.True(SaveCenter.SaveGameExist());

            Unlock(0, 1);
            // Difficulty 1 is picked first, so the mode switch's reset to 0 shows.
            Ok("click UIView_MainMenu/Btn_Start/Label_Difficulty/Btn_RightArrow");
            Assert.Equal("难度 1", Difficulty);
            Ok("click UIView_MainMenu/Panel_GameMode/Btn_RightArrow");
            Assert.Equal("休闲模式", ModeTitle);
            // Mode index 1 with difficulty index 0.
            Assert.Equal((1, 0), (Main.Game.GameModeIndex, Main.Game.Data.DifficultyIndex));
            Assert.Equal("难度 0", Difficulty);
            // Switching mode deletes the saved run and disables Continue.
            Assert.False(SaveCenter.SaveGameExist());
            Assert.False(Menu.m_Btn_ContinueGame.m_Btn_ConcreteItem.enabled);
            // Past the last mode the ultimate difficulty's unlock is asked: locked.
            Ok("click UIView_MainMenu/Panel_GameMode/Btn_RightArrow");
            // The mode stays at 1.
            Assert.Equal(1, Main.Game.GameModeIndex);
            // The new game starts in the picked mode: its starting currency (40, with the first level's 10).
            Ok("click UIView_MainMenu/Btn_Start/Btn_ConcreteItem");
            Assert.Equal("Mode_Casual", Main.Game.Data.GameModeSetting.SettingName);
            Assert.Equal(50, Main.Game.Data.Currency);
        }

        [Fact]
        public void Difficulty_ArrowsStepOnlyToUnlockedLevels_NeverToTheUltimate()
        {
            StartPlayer();
            const string right = "click UIView_MainMenu/Btn_Start/Label_Difficulty/Btn_RightArrow";
            const string left = "click UIView_MainMenu/Btn_Start/Label_Difficulty/Btn_LeftArrow";

            // With nothing unlocked, both arrows leave the difficulty at 0.
            Ok(right);
            Assert.Equal("难度 0", Difficulty);
            Ok(left);
            Assert.Equal("难度 0", Difficulty);

            // Difficulties 1 and 2 are unlocked, but the arrows stop at 1: 2 is the ultimate,
            // reached only by the Final Challenge.
            Unlock(0, 1);
            Unlock(0, 2);
            Ok(right);
            Assert.Equal("难度 1", Difficulty);
            Ok(right);
            Assert.Equal("难度 1", Difficulty);
            // The arrow click does not reach the Start button under it.
            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
            // It is recorded when a game starts.
            Ok("click UIView_MainMenu/Btn_Start/Btn_ConcreteItem");
            // Starting the game records the shown difficulty in the profile.
            Assert.Equal(1, Profile.difficulty_lastPlayed);
        }

        [Fact]
        public void Settings_AResolutionChangeRevertsAfterItsCountdown_UnlessKept()
        {
            StartPlayer();
            Ok("click UIView_MainMenu/Btn_Setting/Btn_ConcreteItem");
            // From the main menu the settings view hides its Restart button.
            Assert.False(UIManager.Inst.UIView_GameSetting.m_Btn_Restart.visible);

            Ok("click UIView_GameSetting/ComboBox_Resolution");
            // The first list entry, 1280x720, is applied at once.
            Ok("click ComboBox_Resolution_popup/list/0");
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            // 510 frames in, the confirm popup shows its countdown text; 390 more, 900 frames in
            // all, undo the change.
            Ok("frames 510");
            Assert.Equal("6秒后还原", ShownText("UIPanel_ConfirmPopup2Option"));
            Ok("frames 390");
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal("1920x1080", UIManager.Inst.UIView_GameSetting.m_ComboBox_Resolution.value);
            // The popup is taken off the display list once the change is reverted.
            Assert.Null(UIManager.Inst.UIPanelConfirmPopup2Option.parent);

            Ok("click UIView_GameSetting/ComboBox_Resolution");
            Ok("click ComboBox_Resolution_popup/list/1");
            // Entry 1 kept with Yes; its size is checked below.
            Ok("click UIPanel_ConfirmPopup2Option/Button_Yes");
            // Windowed confines the cursor to the window.
            Ok("click UIView_GameSetting/ComboBox_DisplayMode");
            // Entry 0 of the display mode list is windowed, also kept with Yes.
            Ok("click ComboBox_DisplayMode_popup/list/0");
            Ok("click UIPanel_ConfirmPopup2Option/Button_Yes");
            // 900 frames, the length of the countdown above, pass with nothing reverted.
            Ok("frames 900");
            Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
            // Read back from the file: both choices were saved.
            SaveCenter.LoadMetaData();
            Assert.Equal(("1366x768", false), (SaveCenter.MetaData.resolution, SaveCenter.MetaData.fullScreen));
        }

        [Fact]
        public void Settings_VolumesAndEdgeScrollSaved_LanguageRestartsTheStateMachine_CloseTurnsShortcutsOn()
        {
            StartPlayer();
            StartNewRun();
            // Escape during construction opens the settings view.
            Ok("key Escape");
            Ok("slide UIView_GameSetting/Slider_Volume_BGM 0.5");
            Ok("slide UIView_GameSetting/Slider_Volume_SFX 0.5");
            // One click leaves edge scrolling off, as the saved options show below.
            Ok("click UIView_GameSetting/Button_BoundaryMovement");
            Assert.Equal(0.5f, Main.AudioSource.volume);
            // The SFX slider at 0.5 gives the UI sound volume 0.25.
            Assert.Equal(0.25f, GRoot.inst.soundVolume);

            // Mid-run: the machine starts again on the main menu, in English, the package's texts too.
            Assert.Equal("主菜单", UIHost.Find("UIView_GameSetting/Btn_MainMenu").text);
            Ok("click UIView_GameSetting/ComboBox_Language");
            // List entry 1 is English, as the asserts below show.
            Ok("click ComboBox_Language_popup/list/1");
            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
            Assert.Equal("Standard mode", ModeTitle);
            Assert.Equal("Start", UIHost.Find("UIView_MainMenu/Btn_Start/Btn_ConcreteItem").text);
            // The menu logo switches to the English one.
            Assert.Equal("ui://UIPackage_Main/Logo_English", Menu.icon);

            SaveCenter.LoadMetaData();
            var options = SaveCenter.MetaData;
            Assert.Equal((0.5f, 0.5f, false, "English"), (options.volume_bgm, options.volume_sfx, options.boundaryMovement, options.LanguageKey));

            Ok("click UIView_MainMenu/Btn_Setting/Btn_ConcreteItem");
            Ok("click UIView_GameSetting/Button_Close");
            Assert.False(UIManager.Inst.UIView_GameSetting.visible);
            // Closing the settings view turns shortcuts on.
            Assert.True(ShortcutManager.Inst.enableShortcut);
        }

        [Fact]
        public void Codex_LockedEntriesGreyUntilUnlockedOrMet_CreditsOpenAndClose()
        {
            StartPlayer();
            // Finds the button in the named codex list whose icon URL ends with "/" plus icon.
            // Single fails on none or several.
            GButton Entry(string list, string icon) => UIHost.Find("UIView_MainMenu/Panel_Illustration/ScrollPane_Illustration/" + list)
                .asCom.GetChildren().OfType<GButton>().Single(b => b.icon.EndsWith("/" + icon));

            Ok("click UIView_MainMenu/Btn_Illustration/Btn_ConcreteItem");
            // Equipment 4 is locked by default while equipment 1 is not; the monster Normal is
            // grey until met.
            Assert.False(Entry("GList_Item_Equipment", "4").enabled);
            Assert.True(Entry("GList_Item_Equipment", "1").enabled);
            Assert.False(Entry("GList_Item_Monster", "Normal").enabled);
            Ok("click UIView_MainMenu/Panel_Illustration/ScrollPane_Illustration/Button_Close");
            Assert.False(Menu.m_Panel_Illustration.visible);

            // After the unlock and the meeting, the reopened codex shows both entries enabled.
            StatisticsManager.Set_PerEquipment_unlock("4", true);
            StatisticsManager.Set_Monster_hasMet("Normal", true);
            Ok("click UIView_MainMenu/Btn_Illustration/Btn_ConcreteItem");
            Assert.True(Entry("GList_Item_Equipment", "4").enabled);
            Assert.True(Entry("GList_Item_Monster", "Normal").enabled);
            Ok("click UIView_MainMenu/Panel_Illustration/ScrollPane_Illustration/Button_Close");

            Ok("click UIView_MainMenu/Button_Credits/Btn_ConcreteItem");
            Assert.True(Menu.m_Panel_Credits.visible);
            // A click on the credits panel itself closes it.
            Ok("click UIView_MainMenu/Panel_Credits");
            Assert.False(Menu.m_Panel_Credits.visible);
        }

        [Fact]
        public void NewGame_TutorialYes_TeachesTheFirstLevel()
        {
            StartPlayer();
            Ok("click UIView_MainMenu/Btn_Start/Btn_ConcreteItem");
            // Yes to the tutorial prompt starts the run with teaching on.
            Ok("click UIPanel_ConfirmPopup2Option/Button_Yes");

            Assert.True(UIManager.Inst.enableTeach);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            Assert.Equal(1, Main.Game.Data.LevelNumber);
            // The tutorial's UI setting speaks first.
            Assert.StartsWith("放置核心", ShownText("Label_DialogueEntry"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void Continue_ResumesTheRunSavedAtTheConstructionStart_TheHandShownAsSaved()
        {
            StartPlayer();
            StartNewRun();
            // The hand's size at construction start, compared with the list shown after
            // continuing.
            int cards = Main.Game.Inventory.Items.Count;
            // Entry 3 is the core's card; it is placed at (0,0) after the run save was written.
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 0 0");
            Ok("key Escape");
            // Leaves the run through the settings view's main menu button.
            Ok("click UIView_GameSetting/Btn_MainMenu");

            Ok("click UIView_MainMenu/Btn_ContinueGame/Btn_ConcreteItem");

            // The resumed run comes from the save written at construction start, before the core
            // was placed.
            Assert.False(Main.Terrain.HasCore);
            Assert.Equal(cards, UIManager.Inst.UIView_Game_Construction.UIItems.m_List.numItems);
            // The core's card is back in its place.
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 0 0");
            Assert.True(Main.Terrain.HasCore);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FinalChallenge_OnlyOnceTheUltimateIsUnlocked_StartsAtTheUltimateDifficulty()
        {
            StartPlayer();
            // The Player refuses a click on a disabled button and returns this message.
            Assert.Equal("refused: 'Btn_ConcreteItem' is disabled", Player.Program.Run("click UIView_MainMenu/Btn_FinalChallenge/Btn_ConcreteItem"));

            // As after winning difficulty 1: the menu entered again.
            Unlock(0, 2);
            // The MainMenu signal enters the menu again, and the button's enabled state is read
            // again with difficulty 2 unlocked.
            Main.FSMAgent.SendSignal(FSM_Main.Signals.MainMenu);
            Ok("click UIView_MainMenu/Btn_FinalChallenge/Btn_ConcreteItem");

            // No tutorial prompt: the run starts at once.
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            // The run starts at the ultimate difficulty, with no pick from the arrows.
            Assert.Equal(Main.Game.GameSetting.DifficultyLevel_UltimateChallenge, Main.Game.Data.DifficultyIndex);
            // The ultimate's index 2 is recorded as last played.
            Assert.Equal(2, Profile.difficulty_lastPlayed);
            // Back on the menu the arrows' range holds again.
            Main.Game.GameGiveUp();
            // The label is back at 1, the highest the arrows reach.
            Assert.Equal("难度 1", Difficulty);
        }

        [Fact]
        public void BattlePreparation_PickedEntriesAloneFillTheCraftTable_AFullListRefuses_ResetClears()
        {
            // One entry may be picked.
            StartPlayer(setting => setting.effectors.Add(new EffectorSettingObject
            {
                fieldName = "Game_Count_CanSelectedBattlePreparationEntry",
                value = new EventActionSettingObject.Param { isExpression = true, str = "1" },
            }));
            // Four progress points, both last and current.
            Profile.progressPointLast = Profile.progressPointCurrent = 4;
            StatisticsManager.Set_BattlePreparation_unlock("Recipe_A3", true);
            const string panel = "UIView_Game/UIPanel_PickCraftSetting/";
            var picker = UIManager.Inst.UIView_Game.m_UIPanel_PickCraftSetting;
            // Names of the picked entries, sorted, so the comparisons do not depend on pick order.
            string[] Dropped() => Profile.BattlePreparationEntry_Picked.Select(e => e.Setting.SettingName).OrderBy(n => n).ToArray();

            StartNewRun();
            Assert.True(picker.visible);
            // With the picker open, the run stays in the terrain state and the construction view
            // is hidden.
            Assert.Equal(nameof(FSM_Main.State_Game_Terrain), State);
            Assert.False(UIManager.Inst.UIView_Game_Construction.visible);

            Ok("rclick " + panel + "Panel_Recipe/list/0");
            // The second right click is accepted by the Player but picks nothing, since the one
            // allowed slot is full.
            Ok("rclick " + panel + "Panel_Recipe/list/0");
            Assert.Equal(1, picker.m_Drop.m_list.numChildren);
            Assert.Single(Dropped());
            // A right click in the drop list puts the entry back.
            Ok("rclick " + panel + "Drop/list/0");
            Assert.Empty(Dropped());
            Ok("rclick " + panel + "Panel_Recipe/list/0");
            // Reset clears a new pick from both the profile and the drop list.
            Ok("click " + panel + "Button_Reset");
            Assert.Empty(Dropped());
            Assert.Equal(0, picker.m_Drop.m_list.numChildren);

            // The recipe list is indexed by A3's place among the unpicked entries.
            int a3 = Profile.BattlePreparationEntry_UnPicked.ToList().FindIndex(e => e.Setting.SettingName == "Recipe_A3");
            Ok("rclick " + panel + "Panel_Recipe/list/" + a3);
            // Confirm closes the picker and goes on to construction idle.
            Ok("click " + panel + "Button_Confirm");

            Assert.Equal(new[] { "Recipe_A3" }, Dropped());
            Assert.False(picker.visible);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            // The original C1 recipe is not in the table: only what was picked.
            Ok("click UIView_Game_Construction/Btn_CraftTable");
            var table = UIManager.Inst.UIView_Game_Construction.m_UIPanel_CraftTable.m_list;
            Assert.Equal(1, table.numChildren);
            // The table's single product is A3.
            Assert.Equal("A3", UIHost.Find("UIView_Game_Construction/UIPanel_CraftTable/list/0/product/label_name").text);
            // Kept in the profile for the next run.
            SaveCenter.LoadData();
            Assert.Equal(new[] { "Recipe_A3" }, Dropped());
            Assert.Empty(Errors);
        }
    }
}
