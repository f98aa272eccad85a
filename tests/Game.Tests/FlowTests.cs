/*
 * Covers the save files and the main state machine. It writes options and a profile and reads them
 * back, checks the defaults when no file exists, and drives runs through construction, battle,
 * giving up, continuing and losing. State is read from the machine's current state object and from
 * the construction view's panels. FightLevel and the Player's click and tile commands move the
 * flow the way the running game does. The static properties at the top are shorthands read fresh
 * at each use, since each test's start replaces the game objects behind them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataSystem;
using FairyGUI;
using UISystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The save files, and the main state machine driven by its real signals in the game as the Player
    // program starts it, on the shipped data. They use the engine, the UI and the game's statics, so they
    // share the "Engine" collection.
    [Collection("Engine")]
    public class FlowTests : GameTest
    {
        /// <summary>
        /// The object behind the current state; tests check its type to name the nested
        /// construction state.
        /// </summary>
        private static object Script => Main.FSMAgent.State.Script;
        private static GameData Run => Main.Game.Data;
        private static Game_Construction Construction => Main.Game.Construction;
        /// <summary>
        /// The construction view as the UI manager holds it; its panels' visibility shows which
        /// sub-state is open.
        /// </summary>
        private static UIPackage_Main.UI_UIView_Game_Construction View => UIManager.Inst.UIView_Game_Construction;

        [Fact]
        public void OptionsAndProfile_SavedThenLoaded_ComeBackAsSaved()
        {
            // Both loads read from the test's own empty temp folder, set as the persistent data
            // path by the base class.
            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();
            SaveCenter.MetaData.volume_bgm = 0.25f;
            SaveCenter.MetaData.LanguageKey = "English";
            // Binds UI_Rotate to Ctrl+R with press mode 1, checked field by field after the
            // reload.
            SaveCenter.MetaData.action_KeyConfig_Dict["UI_Rotate"] = new KeyConfig { _KeyCode = KeyCode.R, _Ctrl = true, _PressMode = 1 };
            SaveCenter.Data.PlayerData.progressPointCurrent = 7;
            SaveCenter.Data.PlayerData.Achievements_unlocked.Add("FirstWin");
            // Both files are written and then loaded again, so the asserts see the values as read
            // back.
            SaveCenter.SaveMetaData();
            SaveCenter.SaveData();

            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();

            Assert.Equal(0.25f, SaveCenter.MetaData.volume_bgm);
            Assert.Equal("English", SaveCenter.MetaData.LanguageKey);
            var key = SaveCenter.MetaData.action_KeyConfig_Dict["UI_Rotate"];
            // The tuple compares the key code, Ctrl flag and press mode in one assertion.
            Assert.Equal((KeyCode.R, true, 1), (key._KeyCode, key._Ctrl, key._PressMode));
            Assert.Equal(7, SaveCenter.Data.PlayerData.progressPointCurrent);
            Assert.Contains("FirstWin", SaveCenter.Data.PlayerData.Achievements_unlocked);
        }

        [Fact]
        public void NoSaveFiles_GiveDefaults_AndNoRunToContinue()
        {
            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();

            // With no file in the fresh folder, the language defaults to "Chinese" and no key is
            // rebound.
            Assert.Equal("Chinese", SaveCenter.MetaData.LanguageKey);
            Assert.Empty(SaveCenter.MetaData.action_KeyConfig_Dict);
            Assert.NotNull(SaveCenter.Data.PlayerData);
            Assert.False(SaveCenter.SaveGameExist());
            // LoadGame reports false when there is no saved run to resume.
            Assert.False(SaveCenter.LoadGame());
        }

        [Fact]
        public void Run_SavedAtEachConstructionStart_ContinueResumesTheLastOne()
        {
            StartPlayer();
            StartNewRun();
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            Assert.Equal(1, Run.LevelNumber);
            // Entering the first construction has already written the run save.
            Assert.True(SaveCenter.SaveGameExist());

            // No spawner is placed, so the battle ends at once and the flow moves on to the next
            // level.
            FightLevel();
            // The second level's construction, its system plugin reward offered first.
            Assert.Equal(2, Run.LevelNumber);
            Assert.IsType<FSM_Main.State_Game_Construction.State_PluginReward>(Script);
            Assert.True(View.m_UIPanel_SystemPluginReward.visible);
            // The reward state leaves the time scale at normal speed.
            Assert.Equal(1f, Time.timeScale);
            // Snapshot of the run, including the hand as a "namexcount" string. The later
            // comparison is element by element over the tuple.
            var saved = (Run.LevelSetting.SettingName, Run.LevelNumber, Run.Life, Run.Currency, Hand);
            // Accepting the reward leads to idle. The save was written at construction start,
            // before this, so the reward is still pending in it.
            Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Success);
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);

            // Giving up goes back to the main menu and hides the construction view.
            Main.Game.GameGiveUp();
            Assert.IsType<FSM_Main.State_MainMenu>(Script);
            Assert.False(View.visible);
            Ok("click UIView_MainMenu/Btn_ContinueGame/Btn_ConcreteItem");

            Assert.True(Main.Game.IsLoaded);
            // Level name, number, life, currency and hand all match the snapshot taken at the
            // save.
            Assert.Equal(saved, (Run.LevelSetting.SettingName, Run.LevelNumber, Run.Life, Run.Currency, Hand));
            // The reward that was pending at the save is offered again.
            Assert.IsType<FSM_Main.State_Game_Construction.State_PluginReward>(Script);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Construction_CardsSelectionDrawAndRemove_RunInTheirStatesAndReturnToIdle()
        {
            // Cards are told apart by setting name or by building type. The core predicate's ?.
            // gives null, so false, for cards with no building setting.
            Func<Item, bool> ground1x1 = item => item.SettingName == "Ground_1x1";
            Func<Item, bool> core = item => item.BuildingSetting?.BuildingType == BuildingSetting.BuildingTypes.Core;
            StartPlayer();
            StartNewRun();
            var grounds = CountInHand(ground1x1);

            // A placed card stays in hand while copies remain; a right click puts it down.
            ClickHandCard(ground1x1);
            Assert.IsType<FSM_Main.State_Game_Construction.State_Build>(Script);
            // "tile 2 0" places one ground at (2,0); the card stays selected since copies remain.
            Ok("tile 2 0");
            Assert.Equal(grounds - 1, CountInHand(ground1x1));
            Assert.IsType<FSM_Main.State_Game_Construction.State_Build>(Script);
            Assert.NotNull(Construction.OnBuildObject);
            // A right click on the tile leaves the build state and drops the object being placed.
            Ok("rtile 2 0");
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            Assert.Null(Construction.OnBuildObject);

            // The last core placed ends the placing; clicking it shows its panel until a right click.
            ClickHandCard(core);
            // The core is placed at (0,0). The state is idle straight away, since that was the
            // last core.
            Ok("tile 0 0");
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            // A second click on the same tile selects the core.
            Ok("tile 0 0");
            Assert.IsType<FSM_Main.State_Game_Construction.State_SelectBuilding>(Script);
            Assert.True(View.m_UIPanel_Building.visible);
            Ok("rtile 0 0");
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            Assert.False(View.m_UIPanel_Building.visible);
            // Deselecting clears the selected building's component.
            Assert.Null(Construction.SelectedBuilding.Component);

            Ok("click UIView_Game_Construction/Btn_DrawCard");
            Assert.IsType<FSM_Main.State_Game_Construction.State_DrawCard>(Script);
            Assert.True(View.m_UIPanel_DrawCard.visible);
            Ok("click UIView_Game_Construction/UIPanel_DrawCard/Button_Close");
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            Assert.False(View.m_UIPanel_DrawCard.visible);

            // Remove mode takes back what this phase placed, with its card.
            Ok("click UIView_Game_Construction/Btn_Remove");
            Assert.True(UIManager.Inst.inRemoveState);
            // In remove mode the ground placed at (2,0) this phase goes back to hand, restoring
            // the starting count.
            Ok("tile 2 0");
            Assert.Equal(grounds, CountInHand(ground1x1));
            // A second click on the button leaves remove mode and returns to idle.
            Ok("click UIView_Game_Construction/Btn_Remove");
            Assert.IsType<FSM_Main.State_Game_Construction.State_Idle>(Script);
            Assert.False(UIManager.Inst.inRemoveState);
            Assert.Empty(Errors);
        }

        [Fact]
        public void LostLevel_EndsTheRunOnTheResults_WithoutASaveToContinue_ThenMainMenu()
        {
            StartPlayer();
            StartNewRun();
            // The monsters got through.
            Run.Life = 0;

            FightLevel();

            Assert.IsType<FSM_Main.State_GameEnd>(Script);
            // The results appear on the UIPanel_GameWin panel for this loss as well.
            Assert.True(UIManager.Inst.UIView_Game.m_UIPanel_GameWin.visible);
            // The ended run's save is gone, so nothing is left to continue.
            Assert.False(SaveCenter.SaveGameExist());

            Ok("click UIView_Game/UIPanel_GameWin/Btn_MainMenu");
            Assert.IsType<FSM_Main.State_MainMenu>(Script);
            Assert.False(UIManager.Inst.UIView_Game.visible);
            Assert.False(View.visible);
            // The main menu's Continue button is disabled to match.
            Assert.False(UIManager.Inst.UIView_MainMenu.m_Btn_ContinueGame.m_Btn_ConcreteItem.enabled);
            Assert.Empty(Errors);
        }
    }
}
