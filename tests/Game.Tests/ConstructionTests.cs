using System.Linq;
using BuildingSystem;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility.DataSystem;
using Utility.Math;
using Xunit;
using static FSM_Main.State_Game_Construction;

namespace Game.Tests
{
    // The construction phase and the battle as the player plays them through the Player: the level's opening,
    // placing hand cards, buying ground, the building panel (rotate, upgrade, remove), info panels and camera,
    // the start of the battle, the battle itself and its speed.
    [Collection("Engine")]
    public class ConstructionTests : GameTest
    {
        private static Game_Construction Construction => Main.Game.Construction;
        private static GameData Run => Main.Game.Data;
        private static UIPackage_Main.UI_UIView_Game_Construction View => UIManager.Inst.UIView_Game_Construction;
        private static UIPackage_Main.UI_UIPanel_Building Panel => View.m_UIPanel_Building;
        private static Building BuildingAt(int x, int y) => Main.Terrain.Data.GetBuilding(new Vector2Int(x, y)).Component;
        private static string TopTile(int x, int y) => Main.Terrain.Data.GetTopTile(new Vector2Int(x, y)).Component?.TerrainLayer.ToString();

        /// <summary>The card picked from the hand, pressed on each tile, then put down with a right press.</summary>
        private static void Place(string card, params (int x, int y)[] tiles)
        {
            ClickHand(card);
            foreach (var (x, y) in tiles)
                Ok($"tile {x} {y}");
            Ok($"rtile {tiles[0].x} {tiles[0].y}");
        }

        /// <summary>The core at the centre, the spawner beside it: the battle can start.</summary>
        private static void PlaceCoreAndSpawner()
        {
            Place("Core", (0, 0));
            Place("Spawner", (1, 1));
        }

        [Fact]
        public void LevelOpens_ArrivalBannerAndDebutHoldTheInput_ThenTheHudShowsTheLevel()
        {
            StartPlayer();
            Ok("click UIView_MainMenu/Btn_Start/Btn_ConcreteItem");
            Assert.Null(UIHost.Click("UIPanel_ConfirmPopup2Option/Button_No"));

            // While the banner plays the hand keys do nothing.
            Assert.Equal("Normal", View.m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedPage);
            Assert.False(Construction.InConstruction);
            Ok("key Alpha1");
            Assert.Equal(nameof(State_Idle), State);
            Assert.True(Construction.InConstruction);
            Ok("key Alpha1");
            Assert.Equal(nameof(State_Build), State);
            Assert.Equal(("第1关", "30", "1"), (ShownText("TextField_Level"), ShownText("Label_Currency"), ShownText("Button_SupplyLevel")));
            Assert.False(View.m_Btn_StartBattle.enabled);

            FightLevel();
            Assert.Equal("Fly", View.m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedPage);
            Main.FSMAgent.SendSignal(Signals.Success);
            // The elite: its banner, then its debut page, hold the input.
            FightLevel();
            Assert.Equal("Elite", View.m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedPage);
            Ok("frames 40");
            Assert.Equal("0_fly", View.m_UIPanel_BossDebut.m_c1.selectedPage);
            Assert.False(Construction.InConstruction);
            Ok("frames 30");
            Assert.True(Construction.InConstruction);
            Assert.Equal("Level_Elite", UIManager.Inst.UIView_Game.m_Label_NextLevel.m_Controller_LevelOrTime.selectedPage);
            Assert.Empty(Errors);
        }

        [Fact]
        public void HandCards_PickedByKeyOrClick_PlaceGroundPlatformCoreAndTurret_RTurnsThePreview()
        {
            StartPlayer();
            StartNewRun();

            // Key 1 is the first card, Ground_1x1; it stays picked while copies are left.
            Ok("key Alpha1");
            Ok("tile 2 0");
            Assert.Equal("Ground", TopTile(2, 0));
            Assert.Equal(1, InHand("Ground_1x1"));
            // Key 2, the platform, goes onto that ground; a second press on its card puts it down.
            Ok("key Alpha2");
            Ok("tile 2 0");
            Assert.Equal("Platform", TopTile(2, 0));
            Ok("key Alpha2");
            Assert.Equal(nameof(State_Idle), State);

            Place("Core", (0, 0));
            Assert.True(Main.Terrain.HasCore);
            // The turret turned by R before it is set down keeps its turn.
            ClickHand("A1");
            Ok("key R");
            Ok("tile 2 0");
            Assert.Equal(("A1", Rotation4.Right), (BuildingAt(2, 0).Setting.SettingName, BuildingAt(2, 0).Orientation));
            Assert.Equal(1, InHand("A1"));

            // The arrows page through the hand.
            Ok("click UIView_Game_Construction/Button_RightArrow");
            Assert.Equal(1, View.m_UIPanel_Items.m_List.scrollPane.currentPageX);
            Ok("click UIView_Game_Construction/Button_LeftArrow");
            Assert.Equal(0, View.m_UIPanel_Items.m_List.scrollPane.currentPageX);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Placing_RefusedOffTheMap_InTheFog_OnATakenTile_OnTheWrongLayer_OrWithNothingNew_FogOpensAtPhaseEnd()
        {
            StartPlayer();
            // Random map objects unlocked: the map beyond the centre's sight is fogged. The rocks lie at random; gone.
            SaveCenter.Data.PlayerData.progressPointLast = 2;
            StartNewRun();
            foreach (var rock in Main.Terrain.Data.TileGroupRefs.Where(tg => tg.Component.Setting.SettingName == "Rock").ToList())
                Main.Terrain.Data.RemoveTileGroup(rock);
            string hand = Hand;

            // Key 0 is the tenth card: there is none.
            Ok("key Alpha0");
            Assert.Equal(nameof(State_Idle), State);
            ClickHand("Ground_1x1");
            Ok("tile 11 0");
            Ok("tile 6 0");
            Ok("tile 1 1");
            Assert.Equal(new[] { null, null, "Ground" }, new[] { TopTile(11, 0), TopTile(6, 0), TopTile(1, 1) });
            Ok("rtile 1 1");
            // The core needs ground, not a platform; the turret needs a free platform.
            Place("Platform_1x1", (1, 1));
            Place("Core", (1, 1));
            Assert.False(Main.Terrain.HasCore);
            Place("A1", (1, 1));
            Place("B1", (1, 1));
            Assert.Equal("A1", BuildingAt(1, 1).Setting.SettingName);
            Assert.Equal(hand.Replace("Platform_1x1x4", "Platform_1x1x3").Replace("A1x2", "A1x1"), Hand);

            // At the phase's end the fog opens around what was laid at the edge of sight.
            Place("Ground_1x1", (5, 0));
            FightLevel();
            Assert.Equal((true, false), (Main.Terrain.Data.IsVisible(new Vector2Int(9, 0)), Main.Terrain.Data.IsVisible(new Vector2Int(10, 0))));
            Assert.Empty(Errors);
        }

        [Fact]
        public void BuyGround_ChargesForThreeGroundCards_RefusedWithoutTheCurrency()
        {
            StartPlayer();
            StartNewRun();
            Assert.Equal("10", ShownText("Btn_BuyGround"));

            Ok("click UIView_Game_Construction/Btn_BuyGround");
            Assert.Equal((20, 5), (Run.Currency, InHand("Ground_1x1")));
            Assert.Equal("15", ShownText("Btn_BuyGround"));
            Run.Currency = 14;
            Ok("click UIView_Game_Construction/Btn_BuyGround");
            Assert.Equal((14, 5), (Run.Currency, InHand("Ground_1x1")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void PlacedBuilding_ClickedShowsItsPanel_CtrlShowsTurretThumbnails()
        {
            StartPlayer();
            StartNewRun();
            Place("Platform_1x1", (2, 0));
            Place("A1", (2, 0));

            Ok("tile 2 0");
            Assert.Equal(nameof(State_SelectBuilding), State);
            Assert.True(Panel.visible);
            Assert.Equal(("机枪塔", "快速攻击单个目标。", "5"), (Panel.m_Label_Name.text, Panel.m_Label_Desc.text, ShownText("Label_Attack")));
            Assert.Equal(new[] { "Btn_Upgrade", "Btn_Craft", "Btn_Remove" },
                Enumerable.Range(0, Panel.m_GList_Functions.numChildren).Select(i => Panel.m_GList_Functions.GetChildAt(i).name));
            // An empty tile ends the selection.
            Ok("tile 3 3");
            Assert.Equal(nameof(State_Idle), State);
            Assert.False(Panel.visible);

            Assert.DoesNotContain("Label_BuildingHeadBar \"A1\"", Player.Program.Run("show"));
            Ok("key LeftControl");
            Assert.Contains("Label_BuildingHeadBar \"A1\"", Player.Program.Run("show"));
            Ok("key LeftControl");
            Assert.DoesNotContain("Label_BuildingHeadBar \"A1\"", Player.Program.Run("show"));

            // The core's panel has no attack, interval or crit rows.
            Place("Core", (0, 0));
            Ok("tile 0 0");
            Assert.Equal("核心", Panel.m_Label_Name.text);
            Assert.Equal((null, null, null), (ShownText("Label_Attack"), ShownText("Label_AttackInterval"), ShownText("n13")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void SelectedBuilding_RTurnsIt_UpgradeOrSwitchReplacesItForItsCost()
        {
            StartPlayer();
            StartNewRun();
            Place("Platform_1x1", (2, 0), (2, 1));
            Place("A1", (2, 0));
            Ok("tile 2 0");

            // One press, one quarter turn.
            Ok("key R");
            Assert.Equal(Rotation4.Right, BuildingAt(2, 0).Orientation);
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_Upgrade");
            Assert.Equal(("A2", Rotation4.Right, 20), (BuildingAt(2, 0).Setting.SettingName, BuildingAt(2, 0).Orientation, Run.Currency));
            Assert.Equal(nameof(State_Idle), State);
            Assert.False(Panel.visible);

            // The pedestal's upgrade is a 3x3 platform in place of its own.
            Place("Platform_Pedestal", (-1, -1));
            Ok("tile -1 -1");
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_Upgrade");
            Assert.Equal((10, "Platform", "Platform"), (Run.Currency, TopTile(-2, -2), TopTile(0, 0)));
            Assert.Null(BuildingAt(-1, -1));

            // The crafted C1 switches to C2 and back; the panel stays on the switched one.
            Main.Game.Inventory.Add(SettingCenter.GetSetting<DataSystem.BuildingSetting>("C1"));
            Place("C1", (2, 1));
            Ok("tile 2 1");
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_SwitchBuilding");
            Assert.Equal(("C2", 5, "C2"), (BuildingAt(2, 1).Setting.SettingName, Run.Currency, Panel.m_Label_Id.text));
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_SwitchBuilding");
            Assert.Equal(("C1", 0, "C1"), (BuildingAt(2, 1).Setting.SettingName, Run.Currency, Panel.m_Label_Id.text));
            Assert.Equal(nameof(State_SelectBuilding), State);
            // Rebound to Ctrl+R, R turns it while Ctrl is held.
            SaveCenter.MetaData.action_KeyConfig_Dict["UI_Rotate"] = new KeyConfig { _KeyCode = KeyCode.R, _Ctrl = true };
            Ok("hold LeftControl");
            Ok("key R");
            Ok("release LeftControl");
            Assert.Equal(Rotation4.Right, BuildingAt(2, 1).Orientation);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Upgrade_OnlyWithATarget_TheRuleOrItsCost()
        {
            StartPlayer();
            StartNewRun();
            Place("Core", (0, 0));
            Place("Platform_1x1", (2, 0), (2, 1));
            Place("A1", (2, 0));
            Place("B1", (2, 1));
            Run.Currency = 9;

            // The core has nothing to become; B1's upgrade waits for the rule.
            Ok("tile 0 0");
            Assert.DoesNotContain(Panel.m_GList_Functions.GetChildren(), button => button.name == "Btn_Upgrade");
            Ok("tile 2 1");
            Assert.DoesNotContain(Panel.m_GList_Functions.GetChildren(), button => button.name == "Btn_Upgrade");
            // A1 may always upgrade, for 10.
            Ok("tile 2 0");
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_Upgrade");
            Assert.Equal(("A1", 9), (BuildingAt(2, 0).Setting.SettingName, Run.Currency));
            Assert.Equal(nameof(State_SelectBuilding), State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Remove_GivesBackWhatThisPhasePlaced_OlderBuildingsAskToDelete_BTakesTheSpawners()
        {
            StartPlayer();
            StartNewRun();
            PlaceCoreAndSpawner();
            Place("Platform_1x1", (2, 0));
            Place("A1", (2, 0));
            Place("Platform_Pedestal", (-1, -1));

            // F: the turret, then the platform under it, come back to the hand; the pedestal cannot go, its
            // platform goes with it.
            Ok("key F");
            Assert.True(UIManager.Inst.inRemoveState);
            Ok("tile 2 0");
            Assert.Equal((null, "Platform", 2), (BuildingAt(2, 0), TopTile(2, 0), InHand("A1")));
            Ok("tile 2 0");
            Ok("tile -1 -1");
            Assert.Equal((null, null, "Ground"), (TopTile(2, 0), BuildingAt(-1, -1), TopTile(-1, -1)));
            Assert.Equal((4, 1), (InHand("Platform_1x1"), InHand("Platform_Pedestal")));
            // The centre ground was not laid this phase.
            Ok("tile -1 -1");
            Assert.Equal("Ground", TopTile(-1, -1));
            Ok("key F");
            Assert.Equal(nameof(State_Idle), State);
            Ok("key B");
            Assert.Equal((1, 0), (InHand("Spawner"), Main.Terrain.SpawnerCount));

            // A turret of an earlier level is deleted, after a yes, without a card back.
            Place("Platform_1x1", (2, 0));
            Place("A1", (2, 0));
            FightLevel();
            Main.FSMAgent.SendSignal(Signals.Success);
            Ok("frames 30");
            Ok("tile 2 0");
            Ok("click UIView_Game_Construction/UIPanel_Building/GList_Functions/Btn_Remove");
            Assert.Equal("是否删除", ShownText("UIPanel_ConfirmPopup2Option"));
            Assert.NotNull(BuildingAt(2, 0));
            Ok("click UIPanel_ConfirmPopup2Option/Button_Yes");
            Assert.Null(BuildingAt(2, 0));
            Assert.Equal(1, InHand("A1"));
            Assert.Equal(nameof(State_Idle), State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void InfoPanelsAndCamera_FollowTheirKeys()
        {
            StartPlayer();
            StartNewRun();
            var game = UIManager.Inst.UIView_Game;
            var camera = Main.GameCamera.transform;

            Ok("key O");
            Assert.True(game.is_PanelAttackInfo_Visible);
            Ok("key O");
            Assert.False(game.is_PanelAttackInfo_Visible);
            // Monster info opens and its "!" goes.
            Assert.Equal("show", game.m_Button_MonsterInfo.m_Component_ExclamationMark.m_Controller_ExclamationState.selectedPage);
            Ok("key P");
            Assert.True(game.m_UIPanel_MonsterInfo.visible);
            Assert.Equal("hide", game.m_Button_MonsterInfo.m_Component_ExclamationMark.m_Controller_ExclamationState.selectedPage);

            Vector3 home = camera.position;
            Ok("hold W");
            Ok("release W");
            Assert.True(camera.position.z > home.z);
            Ok("key E");
            Assert.Equal(90f, camera.rotation.eulerAngles.y, 1);
            Ok("key Mouse2");
            Assert.Equal(90f, Main.GameCamera.DepressionAngle);
            Ok("key H");
            Assert.Equal((home, 55f), (camera.position, Main.GameCamera.DepressionAngle));
            Assert.Empty(Errors);
        }

        [Fact]
        public void StartBattle_RefusedWhileASpawnerIsInHandOrUnconnected_OrAFlipIsPending()
        {
            StartPlayer();
            StartNewRun();
            Place("Core", (0, 0));
            Assert.False(View.m_Btn_StartBattle.enabled);
            // A spawner on ground of its own has no way to the core.
            Place("Ground_1x1", (4, 0));
            Place("Spawner", (4, 0));
            Assert.False(Construction.CanStartBattle());
            Ok("key Space");
            Assert.Equal(nameof(State_Idle), State);
            Ok("key B");
            Place("Spawner", (1, 1));
            Assert.True(View.m_Btn_StartBattle.enabled);

            // A supply card flipped but not taken.
            Ok("click UIView_Game_Construction/Btn_DrawCard");
            Ok("click UIView_Game_Construction/UIPanel_DrawCard/list/0");
            Assert.False(View.m_Btn_StartBattle.enabled);
            Ok("key Space");
            Assert.Equal(nameof(State_DrawCard), State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Battle_TurretsHitTheMonstersOnTheirWayToTheCore_SpeedAppliesInBattleOnly()
        {
            StartPlayer();
            StartNewRun();
            PlaceCoreAndSpawner();
            Place("Platform_1x1", (2, 0));
            Place("A1", (2, 0));

            Ok("key F2");
            Assert.Equal((1, 1f), (Main.Game.TimeScaleLevel, Time.timeScale));
            // The loot sweep plays first; started without a draw, the streak raises the loot level.
            Run.LootLevel = 1;
            Ok("key Space");
            Assert.False(Construction.InConstruction);
            Ok("frames 30");
            Assert.Equal(nameof(FSM_Main.State_Game_Battle), State);
            Assert.Equal((1, 2), (Run.FastForwardCounter, Run.LootLevel));
            Assert.Equal(2f, Time.timeScale);
            Ok("key F3");
            Assert.Equal(4f, Time.timeScale);
            Ok("click UIView_Game/Button_Speed_X1");
            Assert.Equal(1f, Time.timeScale);

            for (int frame = 0; frame < 60 * 30 && State == nameof(FSM_Main.State_Game_Battle); frame++)
                EngineHost.RunFrame();
            var (turret, damage) = Assert.Single(Run.BattleData.TurretDamageRankList);
            Assert.Equal("A1", turret.Component.Setting.SettingName);
            Assert.True(damage > 0);
            Assert.InRange(Run.Life, 1, 9);
            Assert.Equal(2, Run.LevelNumber);
            Assert.Empty(Errors);
        }
    }
}
