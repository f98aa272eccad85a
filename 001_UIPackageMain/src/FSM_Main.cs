using System;
using DataSystem;
using UISystem;
using UnityEngine;
using Utility.FSM;

/// <summary>
/// The game's main state machine. Main menu, then a run: terrain (the run is set up, waiting for
/// the first level), construction with its sub-states, battle and game end. Each state is a class
/// whose hooks call Game, Game_Construction and the views; the machine itself is Utility.FSM.
/// </summary>
public static class FSM_Main
{
    public enum Signals
    {
        StartGame,
        LoadGame,
        StartLevel,
        StartBattle,
        GameWin,
        MainMenu,
    }

    private static Game Game => Main.Game;
    private static Game_Construction Construction => Main.Game.Construction;
    private static UIManager UI => UIManager.Inst;

    /// <summary>What the game holds of the machine (Main.FSMAgent).</summary>
    public class Agent
    {
        public Agent(FSMAgent fsmAgent)
        {
            FSMAgent = fsmAgent;
        }

        public FSMAgent FSMAgent { get; }
        /// <summary>The current leaf state; its Script is one of the State_* objects below.</summary>
        public FSMState State => FSMAgent.State;

        public void EnterFSM(object arg = null) => FSMAgent.EnterFSM(arg);
        public void ExitFSM() => FSMAgent.ExitFSM();
        public void Update(object arg) => FSMAgent.Update(arg);
        public void SendSignal(Enum signal, object arg = null) => FSMAgent.SendSignal(signal, arg);
    }

    public static Agent GetAgent()
    {
        var root = new FSMState(nameof(FSM_Main));
        var mainMenu = root.AddChild(new FSMState(nameof(State_MainMenu), new State_MainMenu()), true);
        var game = root.AddChild(new FSMState(nameof(State_Game), new State_Game()));
        game.AddChild(new FSMState(nameof(State_Game_Terrain), new State_Game_Terrain()), true);
        var construction = game.AddChild(new FSMState(nameof(State_Game_Construction), new State_Game_Construction()));
        var idle = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_Idle), new State_Game_Construction.State_Idle()), true);
        var selectBuilding = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_SelectBuilding), new State_Game_Construction.State_SelectBuilding()));
        var build = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_Build), new State_Game_Construction.State_Build()));
        var remove = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_Remove), new State_Game_Construction.State_Remove()));
        var drawCard = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_DrawCard), new State_Game_Construction.State_DrawCard()));
        var pluginReward = construction.AddChild(new FSMState(nameof(State_Game_Construction.State_PluginReward), new State_Game_Construction.State_PluginReward()));
        var battle = game.AddChild(new FSMState(nameof(State_Game_Battle), new State_Game_Battle()));
        var gameEnd = game.AddChild(new FSMState(nameof(State_GameEnd), new State_GameEnd()));

        // StartGame also restarts a running game: the game state is exited and entered again.
        root.On(Signals.StartGame, game)
            .On(Signals.MainMenu, mainMenu);
        mainMenu.On(Signals.LoadGame, _ => SaveCenter.LoadGame() ? game : null);
        // GameWin ends the run whether it was won or lost.
        game.On(Signals.StartLevel, construction)
            .On(Signals.GameWin, gameEnd);

        construction.On(Signals.StartBattle, battle)
            .On(State_Game_Construction.Signals.Build, build)
            .On(State_Game_Construction.Signals.DrawCard, drawCard)
            .On(State_Game_Construction.Signals.ToggleRemove, remove)
            .On(State_Game_Construction.Signals.Cancel, idle)
            .On(State_Game_Construction.Signals.Success, idle);
        idle.On(State_Game_Construction.Signals.ClickedOnScene, _ => Construction.TrySelectBuilding() ? selectBuilding : null)
            .On(State_Game_Construction.Signals.PluginReward, pluginReward);
        selectBuilding.On(State_Game_Construction.Signals.ClickedOnScene, _ =>
        {
            if (!Construction.TrySelectBuilding())
                return idle;
            UI.UIView_Game_Construction.ShowUI_Building(Construction.SelectedBuilding);
            return null;
        });
        build.On(State_Game_Construction.Signals.ClickedOnScene, _ =>
        {
            if (!Construction.Build_TryPlace())
                return null;
            // The same card is placed again while the hand still holds it.
            if (UI.UIView_Game_Construction.UIItems.CanContinueSelect(out var next))
            {
                Construction.Build_Start(next);
                return null;
            }
            return idle;
        });
        remove.On(State_Game_Construction.Signals.ClickedOnScene, _ =>
            {
                Construction.TryRemove(true);
                return null;
            })
            .On(State_Game_Construction.Signals.ToggleRemove, idle);
        // Supply_Take sends DrawCard when another draw is open; the panel stays.
        drawCard.On(State_Game_Construction.Signals.DrawCard, _ => null);
        // The offer must be answered (Success or Cancel) before anything else is done.
        pluginReward.On(State_Game_Construction.Signals.Build, _ => null)
            .On(State_Game_Construction.Signals.DrawCard, _ => null)
            .On(State_Game_Construction.Signals.ToggleRemove, _ => null)
            .On(State_Game_Construction.Signals.ClickedOnScene, _ => null);

        return new Agent(new FSMAgent(root));
    }

    public class State_MainMenu : IStateScript
    {
        public void OnEnter(object arg) => UI.UIView_MainMenu.OnEnter();
        public void OnExit() => UI.UIView_MainMenu.OnExit();
    }

    /// <summary>A run, from its start (new or loaded) to leaving it.</summary>
    public class State_Game : IStateScript
    {
        public void OnEnter(object arg)
        {
            UI.UIView_Game.OnEnter();
            Game.OnEnter();
        }

        public void OnUpdate(object arg)
        {
            Game.Update_Captured();
            Game.Update();
        }

        public void OnExit()
        {
            Game.OnExit();
            UI.UIView_Game.OnExit();
            // The construction view shows itself on enter and stays up through battle and game end.
            UI.UIView_Game_Construction.visible = false;
        }
    }

    /// <summary>
    /// The run is set up and its map made; battle preparation is shown or the first level starts
    /// (a loaded run goes straight back to its level).
    /// </summary>
    public class State_Game_Terrain : IStateScript
    {
        public enum Signals { }

        public void OnEnter(object arg) => Game.OnStart();
    }

    public class State_Game_Construction : IStateScript
    {
        public enum Signals
        {
            Cancel,
            Build,
            ClickedOnScene,
            Rotate,
            ToggleRemove,
            DrawCard,
            Success,
            /// <summary>Sent by State_Idle while system plugin rewards are pending.</summary>
            PluginReward,
        }

        public void OnEnter(object arg)
        {
            Construction.Start();
            UI.UIView_Game_Construction.OnEnter();
            // The run is saved at each construction start; Continue resumes from here.
            SaveCenter.SaveGame();
        }

        public void OnUpdate(object arg) => Construction.Update();

        public void OnExit()
        {
            Construction.End();
            UI.UIView_Game_Construction.OnExit();
        }

        // Rotate is left to UIManager's UI_Rotate action (same R key), so one press turns once.
        public class State_Idle : IStateScript
        {
            public void OnEnter(object arg)
            {
                if (Game.Data.SystemPluginRewardCount > 0)
                    Main.FSMAgent.SendSignal(Signals.PluginReward);
            }
        }

        public class State_SelectBuilding : IStateScript
        {
            public void OnEnter(object arg) => UI.UIView_Game_Construction.ShowUI_Building(Construction.SelectedBuilding);

            public void OnExit()
            {
                UI.UIView_Game_Construction.HideUI_Building();
                Construction.ClearSelection();
            }
        }

        /// <summary>Placing a hand card; arg is its IBuildableSetting.</summary>
        public class State_Build : IStateScript
        {
            public void OnEnter(object arg) => Construction.Build_Start(arg as IBuildableSetting);
            public void OnUpdate(object arg) => Construction.Build_Update();

            public void OnExit()
            {
                Construction.Build_End();
                UI.UIView_Game_Construction.UIItems.Deselect();
            }
        }

        public class State_Remove : IStateScript
        {
            public void OnEnter(object arg) => UI.inRemoveState = true;

            public void OnExit()
            {
                UI.inRemoveState = false;
                UI.UIView_Game_Construction.ResetRemoveMode();
            }
        }

        public class State_DrawCard : IStateScript
        {
            public void OnEnter(object arg)
            {
                Construction.Supply_TryInit();
                UI.UIView_Game_Construction.ShowUI_DrawCard();
            }

            public void OnExit() => UI.UIView_Game_Construction.HideUI_DrawCard();
        }

        /// <summary>One system plugin reward offered; back to State_Idle, which offers the next.</summary>
        public class State_PluginReward : IStateScript
        {
            public void OnEnter(object arg)
            {
                UI.UIView_Game_Construction.ShowUI_PluginReward();
                Construction.Plugin_Init();
            }

            public void OnExit()
            {
                UI.UIView_Game_Construction.HideUI_PluginReward();
                Construction.Plugin_Clear();
            }
        }
    }

    public class State_Game_Battle : IStateScript
    {
        public enum Signals { }

        public void OnEnter(object arg)
        {
            Game.Start_Battle();
            UI.UIView_Game_Battle.OnEnter();
            // The speed chosen before the battle takes effect now (the setter applies it only in battle).
            Game.TimeScaleLevel = Game.TimeScaleLevel;
        }

        // The battle calls Game.EndLevel at its end, which sends StartLevel or GameWin.
        public void OnUpdate(object arg) => Game.Update_Battle();

        public void OnExit()
        {
            Game.End_Battle();
            UI.UIView_Game_Battle.OnExit();
            Time.timeScale = 1f;
        }
    }

    /// <summary>The results of a won or lost run; its panel leads to the main menu, a restart or the next difficulty.</summary>
    public class State_GameEnd : IStateScript
    {
        public void OnEnter(object arg)
        {
            Game.OnEnterGameOver();
            UI.UIView_Game.ShowPanel_GameWin();
            // A finished run cannot be continued.
            SaveCenter.Delete_SaveGame();
        }

        public void OnExit()
        {
            Game.OnExitGameOver();
            UI.UIView_Game.HidePanel_GameWin();
        }
    }
}
