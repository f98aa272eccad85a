/*
 * Each test starts the Player itself, then drives it with the Player's text commands ("click",
 * "key", "tile") and with direct calls on the game's singletons. It then checks the state
 * machine's current state, the results panel and the player profile held by SaveCenter. Several
 * tests call SaveCenter.LoadData or LoadMetaData before asserting, so the checks read values that
 * came back from the save and not only the in-memory copy. Rewards pending after a level end are
 * declined before the next step, so each step starts from the construction's idle state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FairyGUI;
using UISystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // How a run ends and what it leaves behind, through the Player: the options menu (leave, restart), the level
    // ends up to the test level, the results with their unlocks, achievements, statistics, and quitting.
    [Collection("Engine")]
    public class RunEndTests : GameTest
    {
        /// <summary>
        /// Re-read on every access, so after SaveCenter.LoadData it reflects whatever PlayerData
        /// SaveCenter then holds rather than an earlier object.
        /// </summary>
        private static Statistics.Statistics_Player Profile => SaveCenter.Data.PlayerData;
        /// <summary>
        /// The results panel inside UIView_Game, shown when the run reaches State_GameEnd.
        /// </summary>
        private static UIPackage_Main.UI_UIPanel_GameWin Results => UIManager.Inst.UIView_Game.m_UIPanel_GameWin;

        /// <summary>The pending system plugin offers declined, back to the construction's idle state.</summary>
        private static void DeclineRewards()
        {
            // Each Success signal declines one offer; while further offers are pending the state
            // stays State_PluginReward and the loop sends again. Outside that state the loop does
            // nothing.
            while (State == nameof(FSM_Main.State_Game_Construction.State_PluginReward))
                Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Success);
        }

        /// <summary>
        /// Keeps the last '/'-separated segment of each item's icon, for example "a/b/4" gives "4".
        /// An item without an icon yields null, because the ?. skips Split and Last.
        /// </summary>
        private static IEnumerable<string> Icons(GList list) => list.GetChildren().Select(item => item.icon?.Split('/').Last());

        [Fact]
        public void OptionsMenu_EscClosesPanelsElseOpensIt_RestartShowsResultsOnlyWithUnlockProgress_MainMenuLeaves()
        {
            StartPlayer();
            StartNewRun();
            // Opening the craft table first checks that Escape closes an open panel and does not
            // also open the settings view.
            Ok("click UIView_Game_Construction/Btn_CraftTable");
            Ok("key Escape");
            Assert.False(UIManager.Inst.UIView_Game_Construction.is_CraftTable_Visible);
            Assert.False(UIManager.Inst.UIView_GameSetting.visible);

            // Without new progress points Restart starts a fresh run.
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 0 0");
            Assert.True(Main.Terrain.HasCore);
            // With no panel open, Escape opens the settings view, where Restart is offered.
            Ok("key Escape");
            Assert.True(UIManager.Inst.UIView_GameSetting.m_Btn_Restart.visible);
            Ok("click UIView_GameSetting/Btn_Restart");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            // A fresh run: the placed core is gone.
            Assert.False(Main.Terrain.HasCore);

            // A level end gives a point: Restart shows the results first.
            FightLevel();
            // The level end leaves pending plugin offers; declining them returns to idle, where
            // Escape opens the settings view.
            DeclineRewards();
            Ok("key Escape");
            Ok("click UIView_GameSetting/Btn_Restart");
            Assert.Equal(nameof(FSM_Main.State_GameEnd), State);
            Assert.True(Results.visible);
            Ok("click UIView_Game/UIPanel_GameWin/Btn_Restart");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);

            // The option button opens the same settings view as Escape here; in the test level it
            // asks a question instead.
            Ok("click UIView_Game/Btn_Option");
            Ok("click UIView_GameSetting/Btn_MainMenu");
            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
            // Leaving to the main menu keeps the run, so Continue is now enabled.
            Assert.True(UIManager.Inst.UIView_MainMenu.m_Btn_ContinueGame.m_Btn_ConcreteItem.enabled);
            // The exit date is set; default is the unset value of its type.
            Assert.NotEqual(default, Profile.date_exitGame);
            Assert.Empty(Errors);
        }

        [Fact]
        public void LastLevelPassed_TheTestLevelFollows_ItsOptionAsksToLeave_ItsEndShowsTheResults()
        {
            StartPlayer();
            StartNewRun();
            var levels = new List<string>();
            // Capped at 10 levels, so if the test level never comes the loop ends and the level
            // list assertion fails.
            while (!StatisticsManager.IsInTestLevel && levels.Count < 10)
            {
                levels.Add(Main.Game.Data.LevelSetting.SettingName);
                FightLevel();
                DeclineRewards();
            }

            // The elite (inserted at the start) comes two levels on, the boss in its slot.
            Assert.Equal(new[] { "L01", "L02", "0_fly", "L03", "A07_slime" }, levels);
            Assert.Equal("Test", Main.Game.Data.LevelSetting.SettingName);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            // Passing the last real level records the pass for arguments (0, 0).
            Assert.True(StatisticsManager.Get_PerDifficulty_passLevel30(0, 0));

            Ok("click UIView_Game/Btn_Option");
            // In the test level the option button shows a three-option confirmation instead of the
            // settings view.
            Assert.StartsWith("是否退出测试关卡", ShownText("UIPanel_ConfirmPopup3Option"));
            Assert.False(UIManager.Inst.UIView_GameSetting.visible);
            // "否": the test level goes on.
            Ok("click UIPanel_ConfirmPopup3Option/Button_1");
            Assert.True(StatisticsManager.IsInTestLevel);

            // The test level's own end finishes the run: results shown, test level flag cleared,
            // save game deleted.
            FightLevel();
            Assert.Equal(nameof(FSM_Main.State_GameEnd), State);
            Assert.True(Results.visible);
            Assert.False(StatisticsManager.IsInTestLevel);
            Assert.False(SaveCenter.SaveGameExist());
            Assert.Empty(Errors);
        }

        [Fact]
        public void Results_UnlockTheThresholdsReached_NextDifficultyStartsTheNextRun_NothingFiresTwice()
        {
            StartPlayer();
            StartNewRun();
            // Difficulty 0 passed, with 4 progress points gained over the last unlock.
            StatisticsManager.Set_PerDifficulty_passLevel30(0, 0, true);
            Profile.progressPointCurrent = 4;

            // GameWin is called directly, without fighting, so only the pass flag and points set
            // above feed the results.
            Main.Game.GameWin();

            Assert.Equal(nameof(FSM_Main.State_GameEnd), State);
            Assert.Contains("启用战前准备", ShownText("TextField_UnlockFunction"));
            Assert.Contains("4", Icons(Results.m_GList_Item_EquipmentUnlock));
            Assert.Contains("P_Equipment", Results.m_GList_Item_SystemPluginUnlock.GetChildren().Select(item => item.data));
            Assert.Contains("Chip_Gold", Results.m_GList_Item_BattlePreparationUnlock.GetChildren().Select(item => item.data));
            Assert.True(StatisticsManager.Get_PerEquipment_unlock("4"));
            // Last catches up to Current after the unlocks are granted, so the same 4 points
            // unlock nothing at the next game end.
            Assert.Equal((4, 4), (Profile.progressPointLast, Profile.progressPointCurrent));
            Assert.Equal("已解锁难度1", ShownText("TextField_UnlockDifficulty"));
            // Difficulty 0 being passed is what unlocks difficulty 1.
            Assert.True(StatisticsManager.Get_PerDifficulty_unlock(0, 1));

            Ok("click UIView_Game/UIPanel_GameWin/Btn_EnterNextDifficulty");
            Assert.Equal(1, Main.Game.Data.DifficultyIndex);
            // Battle preparation is on from 4 points.
            Assert.True(UIManager.Inst.UIView_Game.m_UIPanel_PickCraftSetting.visible);
            Ok("click UIView_Game/UIPanel_PickCraftSetting/Button_Confirm");

            // Difficulty 1 not passed, no new points: nothing to unlock.
            Main.Game.GameWin();
            // Controller index 0 is the state with no unlock progress to show.
            Assert.Equal(0, Results.m_Controller_UnlockProgress.selectedIndex);
            Assert.False(Results.m_Btn_EnterNextDifficulty.visible);
            Assert.Null(ShownText("TextField_UnlockFunction"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void Achievement_UnlockedOnceAtTheFirstLevelEnd_AndSyncedToSteam()
        {
            StartPlayer();
            StartNewRun();
            Assert.Empty(Profile.Achievements_unlocked);

            // Two level ends in a row: the achievement must not be added a second time.
            FightLevel();
            DeclineRewards();
            FightLevel();

            Assert.Equal(new[] { "Ach_FirstLevel" }, Profile.Achievements_unlocked);
            // Steam gets the same single entry.
            Assert.Equal(Profile.Achievements_unlocked, SteamCenter.SyncedAchievements);
            // Reloaded to check the achievement was saved.
            SaveCenter.LoadData();
            Assert.Contains("Ach_FirstLevel", Profile.Achievements_unlocked);
        }

        [Fact]
        public void Statistics_KillsMetMonstersPassedLevelsAndProgress_RecordedAndSaved()
        {
            StartPlayer();
            StartNewRun();
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 0 0");
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 1 0");
            // L01's three monsters are shot down as they come.
            Ok("click UIView_Game_Construction/Btn_StartBattle");
            // Runs until the level number leaves 1, capped at 3600 frames. ToList copies the
            // living monsters so that killing one does not change the collection while it is being
            // enumerated.
            for (int frame = 0; frame < 3600 && Main.Game.Data.LevelNumber == 1; frame++)
            {
                foreach (var monster in Main.Game.Battle.Monsters_Living.ToList())
                    monster.Component.RecieveDamage(new CombatSystem.Damage { damage = 1000 }, false);
                EngineHost.RunFrame();
            }

            // Reloaded, so every count below is the one that was saved.
            SaveCenter.LoadData();
            Assert.Equal(3, Profile.MonsterKillTotalCount);
            Assert.Equal(3, Profile.CurrentStatisticsGame.MonsterKillTotalCountInOneGame);
            Assert.Equal(3, Profile.Statistics_perMonster.Values.Sum(m => m.count_kill));
            Assert.True(StatisticsManager.Get_PerMonster_hasMet("Normal"));
            Assert.Equal(1, Profile.Statistics_perLevel["L01"].count_Passed);
            Assert.True(Profile.CurrentStatisticsGame.isLastBattleSucceed);
            // The one passed level gives one progress point.
            Assert.Equal(1, Profile.progressPointCurrent);
            Assert.Equal(2, Profile.CurrentStatisticsGame.statistics_Level.Count);
        }

        [Fact]
        public void ContinueSaveData_GrantsItsPointsAndUnlocksOnlyOnce()
        {
            StartPlayer();

            // Only the first call takes effect: the points stay at 2 rather than 4.
            StatisticsManager.ContinueSaveData(2);
            StatisticsManager.ContinueSaveData(4);

            Assert.Equal((2, 2), (Profile.progressPointLast, Profile.progressPointCurrent));
            // Equipment "4" is unlocked, yet battle preparation, which the results test shows
            // unlocking at 4 points, stays off, so the call with 4 was not applied.
            Assert.True(StatisticsManager.Get_PerEquipment_unlock("4"));
            Assert.False(Main.Game.Data.EnableBattlePreparation);
            SaveCenter.LoadData();
            // The flag set by the first call survives a reload.
            Assert.True(Profile.HasSaveDataBeenContinued);
        }

        [Fact]
        public void Quit_SavesOptionsAndProfile_AndEndsTheProgram()
        {
            StartPlayer();
            // Both values are changed in memory only; the quit button must write them.
            SaveCenter.MetaData.volume_sfx = 0.75f;
            Profile.MonsterKillTotalCount = 12;

            Ok("click UIView_MainMenu/Btn_Quit/Btn_ConcreteItem");

            // EngineHost records the quit request instead of ending the test process.
            Assert.True(EngineHost.QuitRequested);
            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();
            Assert.Equal(0.75f, SaveCenter.MetaData.volume_sfx);
            Assert.Equal(12, Profile.MonsterKillTotalCount);
            Assert.NotEqual(default, Profile.date_CloseApplication);
            Assert.True(File.Exists(Path.Combine(SaveFolder, "Data.json")));
        }
    }
}
