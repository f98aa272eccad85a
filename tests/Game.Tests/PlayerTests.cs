using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game started as the Player program starts it (its scene, its Resources copy, its commands), then
    // played through the UI and the scene as a player would.
    [Collection("Engine")]
    public class PlayerTests : GameTest
    {
        public PlayerTests() => StartPlayer();

        [Fact]
        public void Start_ReachesTheMainMenu_ContinueDisabledWithoutASave()
        {
            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
            string tree = Player.Program.Run("show");
            Assert.Contains("GButton Btn_ConcreteItem \"开始游戏\"", tree);
            Assert.Contains("GButton Btn_ConcreteItem \"继续游戏\" [disabled]", tree);
            Assert.Contains("GButton Btn_ConcreteItem \"退出\"", tree);
            Assert.Equal("refused: 'Btn_ConcreteItem' is disabled", Player.Program.Run("click UIView_MainMenu/Btn_ContinueGame/Btn_ConcreteItem"));
            Assert.Equal(nameof(FSM_Main.State_MainMenu), State);
        }

        [Fact]
        public void NewGame_PlaceCoreAndSpawner_BattleWon_NextLevelConstruction()
        {
            StartNewRun();
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            Assert.Equal(1, Main.Game.Data.LevelNumber);
            // Without a core the battle cannot start.
            Assert.Equal("refused: 'Btn_StartBattle' is disabled", Player.Program.Run("click UIView_Game_Construction/Btn_StartBattle"));

            // The hand's fourth card is the core, then the spawner takes its place.
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Build), State);
            Ok("tile 0 0");
            Assert.True(Main.Terrain.HasCore);
            Ok("click UIView_Game_Construction/UIPanel_Items/List/3");
            Ok("tile 1 0");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);

            // The loot animation plays, the battle is fought (the monster walks to the core), the level is won.
            int life = Main.Game.Data.Life;
            Assert.Null(UIHost.Click("UIView_Game_Construction/Btn_StartBattle"));
            var states = new List<string> { State };
            for (int frame = 0; frame < 60 * 60 && states.Count < 3; frame++)
            {
                EngineHost.RunFrame();
                if (State != states[states.Count - 1])
                    states.Add(State);
            }
            Assert.Equal(new[] { "State_Idle", "State_Game_Battle", "State_PluginReward" }, states);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction), Main.FSMAgent.State.Parent.Name);
            Assert.Equal(2, Main.Game.Data.LevelNumber);
            // No turret stood in the way: the monsters reached the core.
            Assert.InRange(Main.Game.Data.Life, 1, life - 1);
            Assert.Empty(Errors);
        }
    }
}
