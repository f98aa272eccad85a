/*
 * Drives the game model's own classes: a status store's merging and expiry, and battles on a
 * hand-made path from a spawner to the core. The battle tests cover Life, shields, level-end
 * events, spawn timing and loot. A further test maps the mouse to tiles through the game camera.
 * StartLevelWithPath builds the map and returns the spawner, and RunBattle steps frames until the
 * battle ends. CountLevelOutcomes changes the game setting before start so each level outcome adds
 * a distinct number of plugin refresh chances. The asserts on counts and times rely on the shipped
 * first level's data.
 */
using System;
using System.Linq;
using BuildingSystem;
using DataSystem;
using FairyGUI;
using StatusSystem;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The game model's rules through its own classes: statuses, the battle (spawning, the core's
    // damage, the level's end) and the camera's mouse-to-tile, on the shipped data with the game
    // started as the player starts it. They use the engine and the game's statics: "Engine".
    [Collection("Engine")]
    public class GameModelTests : GameTest
    {
        /// <summary>
        /// A new game, in the first level's construction, with the core at (0,0) on the centre
        /// ground and a spawner at (length,0) at the end of a straight ground path.
        /// </summary>
        private Building_Spawner StartLevelWithPath(int length, Action<GameSettingObject> gameSetting = null)
        {
            // StartPlayer applies the change to the game setting before Main reads it.
            StartPlayer(gameSetting);
            Main.Game.StartNewGame();
            // Lets the new game's first frames run before the terrain is edited.
            EngineHost.RunFrames(3);
            var terrain = Main.Terrain.Data;
            // Ground goes at x = 2..length. For length 3 that is (2,0) and (3,0), and the spawner
            // sits on the last.
            for (int x = 2; x <= length; x++)
                terrain.AddTileGroup(new Vector2Int(x, 0), TerrainSystem.TileGroup.Spawn(SettingCenter.GetSetting<TileGroupSetting>("Ground_1x1")));
            terrain.AddBuilding(Vector2Int.zero, Building.Spawn(SettingCenter.GetSetting<BuildingSetting>("Core")));
            var spawner = Building.Spawn(SettingCenter.GetSetting<BuildingSetting>("Spawner"));
            terrain.AddBuilding(new Vector2Int(length, 0), spawner);
            // The asserts on monster counts and times below assume the first level is L01.
            Assert.Equal("L01", Main.Game.Data.LevelSetting.SettingName);
            // The spawner's component exposes SpawnIsDone to the timing test.
            return (Building_Spawner)spawner.Component;
        }

        /// <summary>Runs battle frames until the battle is over (at most a minute).</summary>
        private static void RunBattle()
        {
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartBattle);
            EngineHost.RunFrame();
            // One frame after the signal the battle must be running, or the loop below would stop
            // at once.
            Assert.True(Main.Game.Battle.InBattle);
            // The frame cap keeps a battle that never ends from hanging the test; the next assert
            // then fails.
            for (int frame = 0; frame < 3600 && Main.Game.Battle.InBattle; frame++)
                EngineHost.RunFrame();
            Assert.False(Main.Game.Battle.InBattle);
        }

        /// <summary>The level's success adds 1 plugin refresh chance, its failure 10 (to those the run starts with).</summary>
        private static void CountLevelOutcomes(GameSettingObject setting)
        {
            // Builds an event action that, on the named event, runs
            // Game_GainSystemPluginRefreshChance with an expression parameter giving the number of
            // chances.
            EventActionSettingObject On(string eventName, string chances) => new EventActionSettingObject
            {
                eventName = eventName,
                actions =
                {
                    new EventActionSettingObject.ActionEntry
                    {
                        actionName = "Game_GainSystemPluginRefreshChance",
                        parameters = new[] { new EventActionSettingObject.Param { isExpression = true, str = chances } },
                    },
                },
            };
            // Different amounts tell the outcomes apart. A single failure adds 10, one success 1,
            // and two failures would add 20.
            setting.eventActions.Add(On("Game_OnLevelSuccess", "1"));
            setting.eventActions.Add(On("Game_OnLevelFail", "10"));
        }

        [Fact]
        public void MonstersReachingTheCore_TakeLife_AndTheLevelEndsOnceAsFailed()
        {
            StartLevelWithPath(3, CountLevelOutcomes);
            // The run starts with 10 Life.
            Assert.Equal(10, Main.Game.Data.Life);
            int chances = Main.Game.Data.SystemPluginRefreshChances;

            RunBattle();

            // L01 sends 3 monsters from the one spawner, each taking its damage (1) off Life.
            Assert.Equal(7, Main.Game.Data.Life);
            Assert.True(Main.Game.Battle.Damaged);
            // Exactly +10: the fail event fired once and the success event never did.
            Assert.Equal(chances + 10, Main.Game.Data.SystemPluginRefreshChances);
            // The run moves on to L02 even after a failed level.
            Assert.Equal("L02", Main.Game.Data.LevelSetting.SettingName);
        }

        [Fact]
        public void ShieldsTakeTheHits_SoTheLevelEndsOnceAsCompleted()
        {
            StartLevelWithPath(3, CountLevelOutcomes);
            // Four shields against L01's three monsters: each hit takes a shield, so 4 - 3 = 1
            // remains and Life is untouched.
            Main.Game.Data.ShieldCount = 4;
            int chances = Main.Game.Data.SystemPluginRefreshChances;

            RunBattle();

            Assert.Equal(10, Main.Game.Data.Life);
            Assert.Equal(1, Main.Game.Data.ShieldCount);
            Assert.False(Main.Game.Battle.Damaged);
            // Exactly +1: only the success event fired.
            Assert.Equal(chances + 1, Main.Game.Data.SystemPluginRefreshChances);
            Assert.Equal("L02", Main.Game.Data.LevelSetting.SettingName);
        }

        [Fact]
        public void Spawner_SendsTheLevelsMonsterCount_OneEveryInterval()
        {
            // A path long enough that no monster arrives before the last one is out.
            var spawner = StartLevelWithPath(9);
            // The battle is stepped by hand rather than with RunBattle, so the monsters can be
            // inspected at set battle times.
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartBattle);
            var battle = Main.Game.Battle;
            while (battle.Time < 2.5f)
                EngineHost.RunFrame();

            // L01: 3 monsters, 1 s apart, from battle time 0.
            var ages = battle.Monsters.Select(m => m.Component.Time).ToArray();
            Assert.Equal(3, ages.Length);
            // Ages are rounded to the nearest 0.5 to absorb frame steps. For example, 1.49 gives
            // Round(2.98) / 2 = 1.5. Ages 2.5, 1.5 and 0.5 at time 2.5 mean spawns at 0, 1 and 2
            // seconds, oldest first.
            Assert.Equal(new[] { 2.5f, 1.5f, 0.5f }, ages.Select(t => (float)Math.Round(t * 2) / 2));
            Assert.True(spawner.SpawnIsDone);

            while (battle.Time < 4f)
                EngineHost.RunFrame();
            // Still three at 4 s, so the spawner stops after the level's count.
            Assert.Equal(3, battle.Monsters.Count);
        }

        [Fact]
        public void KillingTheLootCarrier_GivesTheDrawnEquipment()
        {
            StartLevelWithPath(9);
            // Past the end of the loot chances a drop is certain.
            Main.Game.Data.NoLootLevelCounter = 100;
            // A copy of the equipment before the battle, so the new item can be found with Except.
            var before = Main.Game.Inventory.Equipments.ToList();
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartBattle);
            EngineHost.RunFrame();
            for (int frame = 0; frame < 3600 && Main.Game.Battle.InBattle; frame++)
            {
                // The loop works on a copy of the living monsters, so the collection may change as
                // they die without breaking the iteration.
                foreach (var monster in Main.Game.Battle.Monsters_Living.ToList())
                    monster.Component.RecieveDamage(new CombatSystem.Damage { damage = 1000 }, false);
                EngineHost.RunFrame();
            }

            Assert.True(Main.Game.Battle.LootObtained);
            var gained = Assert.Single(Main.Game.Inventory.Equipments.Except(before));
            // The drawn equipment's setting is no longer in any loot pool.
            Assert.DoesNotContain(gained.Setting, Main.Game.Data.LootPools.Values.SelectMany(pool => pool));
            // No monster got through, so the core took no damage.
            Assert.False(Main.Game.Battle.Damaged);
        }

        [Fact]
        public void MouseOverATile_GivesItsCoord_FromEveryCameraAngle_AndNothingOffTheMapOrOverTheUI()
        {
            StartPlayer();
            var camera = Main.GameCamera;
            Vector2Int? CoordUnderMouseAt(Vector2Int coord)
            {
                // The tile's world position is projected to the screen and the mouse placed there.
                // GetMouseCoord must then map it back to the same coord.
                var screen = camera.WorldToScreen(Main.Terrain.CoordToPosition(coord));
                EngineHost.SetMousePosition(new Vector2(screen.x, screen.y));
                // A frame runs so the new mouse position is seen before reading the coord.
                EngineHost.RunFrame();
                return camera.GetMouseCoord();
            }

            Assert.Equal(new Vector2Int(2, -3), CoordUnderMouseAt(new Vector2Int(2, -3)));
            // After a rotation and a depression-angle change the mapping must still hold.
            camera.RotateClockwise();
            camera.SwitchCameraDepressAngle();
            Assert.Equal(new Vector2Int(-4, 1), CoordUnderMouseAt(new Vector2Int(-4, 1)));
            // The map's radius is 10.
            camera.SwitchCameraDepressAngle();
            // After the camera reset at height 40, the point for (11,0), one tile past the radius,
            // must give no coord.
            camera.height = 40;
            camera.Reset();
            Assert.Null(CoordUnderMouseAt(new Vector2Int(11, 0)));

            // RollOver returns null when the Player accepts it. With the mouse over a menu button,
            // the camera reports no tile.
            Assert.Null(UIHost.RollOver("UIView_MainMenu/Btn_Start"));
            Assert.Null(camera.GetMouseCoord());
        }

        /// <summary>
        /// A one-off status setting: a merge adds the values and the new duration replaces the old
        /// one.
        /// </summary>
        private static StatusSetting Status(bool canMerge)
        {
            var obj = ScriptableObject.CreateInstance<StatusSettingObject>();
            obj.name = "TestStatus";
            obj.CanMerge = canMerge;
            obj.valueMergeType = StatusSetting.ValueMergeTypes.Add;
            obj.durationMergeType = StatusSetting.DurationMergeTypes.Override;
            return obj.GetSetting();
        }

        [Fact]
        public void StatusOfAMergingSettingMergesAndOthersStackSideBySide()
        {
            // A store with no owner is enough for these rules.
            var storage = new StatusStorage(null);
            var merging = Status(true);
            storage.Add(merging, 2f, 3);
            storage.Add(merging, 5f, 4);
            var status = Assert.Single(storage.Statuses);
            // The values add up, 3 + 4 = 7, and the lifetime is overridden by the second add's 5.
            Assert.Equal(7, status.Value);
            Assert.Equal(5f, status.LifeTime);

            var stacking = Status(false);
            storage.Add(stacking, 2f, 1);
            storage.Add(stacking, 2f, 1);
            // The two non-merging adds stand side by side, next to the merged status: 1 + 2 = 3
            // entries.
            Assert.Equal(3, storage.Statuses.Count());
        }

        [Fact]
        public void StatusEndsWhenItsDurationRunsOut()
        {
            var storage = new StatusStorage(null);
            var setting = Status(false);
            storage.Add(setting, 1f, 1);
            // With a duration of 1, 0.6 s leaves 0.4 s, so the status is still there.
            storage.Update(0.6f);
            Assert.True(storage.Contains(setting));
            Assert.Equal(setting, storage.GetStatus("TestStatus").Setting);
            // Another 0.5 s makes 1.1 s in all, past the duration, so the status is removed and
            // lookup by name gives null.
            storage.Update(0.5f);
            Assert.False(storage.Contains(setting));
            Assert.Null(storage.GetStatus("TestStatus"));
        }
    }
}
