/*
 * Shows the full-screen main menu and connects its buttons to the main state machine, the settings
 * window, the illustration and credits panels, and quit. The difficulty arrows on the Start button
 * step the difficulty index, but only onto levels the statistics report as unlocked. Refresh
 * clamps that index below the ultimate-challenge level and enables the Continue and Final
 * Challenge buttons from the save and unlock state. OnEnter and OnExit play the show and hide
 * transitions and switch shortcuts and camera edge scrolling off and back on.
 */
using FairyGUI;
using FairyGUI.Utils;
using System.Linq;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_UIView_MainMenu : GLabel
    {
        public UI_Button_ContinueGame m_Btn_ContinueGame;
        public UI_Button_Start m_Btn_Start;
        public UI_Button_FinalChallenge m_Btn_FinalChallenge;
        public UI_Button_Illustration m_Btn_Illustration;
        public UI_Button_Setting m_Btn_Setting;
        public UI_Button_Credits m_Button_Credits;
        public UI_Button_Quit m_Btn_Quit;
        public UI_UIPanel_GameMode m_Panel_GameMode;
        public GGroup m_Group;
        public UI_Panel_Illustration m_Panel_Illustration;
        public GLabel m_Panel_Credits;
        public Transition m_Transition_Hide;
        public Transition m_Transition_Show;
        public Transition m_Transition_Sustain;
        public const string URL = "ui://oky0ubd1rt4g0";

        public static UI_UIView_MainMenu CreateInstance()
        {
            return (UI_UIView_MainMenu)UIPackage.CreateObject("UIPackage_Main", "UIView_MainMenu");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children and transitions are bound by position in the component, so reordering them
            // in the UI package breaks these casts.
            m_Btn_ContinueGame = (UI_Button_ContinueGame)GetChildAt(1);
            m_Btn_Start = (UI_Button_Start)GetChildAt(2);
            m_Btn_FinalChallenge = (UI_Button_FinalChallenge)GetChildAt(3);
            m_Btn_Illustration = (UI_Button_Illustration)GetChildAt(4);
            m_Btn_Setting = (UI_Button_Setting)GetChildAt(5);
            m_Button_Credits = (UI_Button_Credits)GetChildAt(6);
            m_Btn_Quit = (UI_Button_Quit)GetChildAt(7);
            m_Panel_GameMode = (UI_UIPanel_GameMode)GetChildAt(8);
            m_Group = (GGroup)GetChildAt(9);
            m_Panel_Illustration = (UI_Panel_Illustration)GetChildAt(12);
            m_Panel_Credits = (GLabel)GetChildAt(13);
            m_Transition_Hide = GetTransitionAt(0);
            m_Transition_Show = GetTransitionAt(1);
            m_Transition_Sustain = GetTransitionAt(2);

            this.OnCreate();
        }

        private void OnCreate()
        {
            GRoot.inst.AddChild(this);

            // inherit size related from parent.
            this.MakeFullScreen();
            this.AddRelation(GRoot.inst, RelationType.Size);

            // default hide.
            this.visible = false;

            this.fairyBatching = true;

            m_Btn_ContinueGame.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_ContinueGame);
            m_Btn_Start.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_Start);
            m_Btn_FinalChallenge.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_FinalChallenge);
            m_Btn_Illustration.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_Illustration);
            m_Btn_Setting.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_GameSetting);
            m_Button_Credits.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_Credits);
            m_Btn_Quit.m_Btn_ConcreteItem.onClick.Add(OnBtnClicked_Quit);
            m_Panel_Credits.onClick.Add(OnClick_Panel_Credits);

            m_Btn_Start.m_Label_Difficulty.m_Btn_LeftArrow.onClick.Add((context) =>
            {
                OnBtnClicked_Difficulty(context, false);
            });
            m_Btn_Start.m_Label_Difficulty.m_Btn_RightArrow.onClick.Add((context) =>
            {
                OnBtnClicked_Difficulty(context, true);
            });

            m_Btn_Start.onRollOver.Add(() =>
            {
                UISystem.UIManager.Inst.PlaySound_MainMenuRollOverClip(1f);
            });
            m_Btn_FinalChallenge.onRollOver.Add(() =>
            {
                UISystem.UIManager.Inst.PlaySound_MainMenuRollOverClip(1f);
            });
            m_Btn_Setting.onRollOver.Add(() =>
            {
                UISystem.UIManager.Inst.PlaySound_MainMenuRollOverClip(1f);
            });
            m_Btn_Quit.onRollOver.Add(() =>
            {
                UISystem.UIManager.Inst.PlaySound_MainMenuRollOverClip(1f);
            });

            // Restores the last-played difficulty and mode. Each falls back to 0 when there is no
            // save data or player data.
            Main.Game.Data.DifficultyIndex = SaveCenter.Data?.PlayerData?.difficulty_lastPlayed ?? 0;
            Main.Game.Data.GameModeIndex = SaveCenter.Data?.PlayerData?.gameMode_lastPlayed ?? 0;
            // Writes the version into the "n14" text field. If that child is missing or is not a
            // text field, the null-conditional chain skips it.
            this.GetChild("n14")?.asTextField?.SetVar("value", Main.GameSetting.Version)?.FlushVars();
        }

        private FSM_Main.Agent FSMAgent => Main.FSMAgent;

        private void OnBtnClicked_ContinueGame() => this.FSMAgent.SendSignal(FSM_Main.Signals.LoadGame);
        private void OnBtnClicked_Start()
        {
            // The tutorial prompt appears only when both the difficulty and mode indices are 0.
            // Either answer starts the game, setting enableTeach accordingly.
            if(Main.Game.Data.DifficultyIndex == 0 && Main.Game.Data.GameModeIndex == 0)
            {
                UISystem.UIManager.Inst.ShowConfirmPopup2Option("是否进入教学", "是", "否", () =>
                {
                    UISystem.UIManager.Inst.enableTeach = true;
                    this.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
                },
                () =>
                {
                    UISystem.UIManager.Inst.enableTeach = false;
                    this.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
                }, null, true);
            }
            else
            {
                this.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
            }
           
        }

        private void OnBtnClicked_FinalChallenge()
        {
            // Sets the ultimate level directly, which Refresh alone never allows. The next
            // Refresh, for example on OnEnter, clamps the index back down.
            Main.Game.Data.DifficultyIndex = Main.Game.GameSetting.DifficultyLevel_UltimateChallenge;
            this.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
        }

        private void OnBtnClicked_Difficulty(EventContext context, bool isAdd)
        {
            // Stops the arrow click from bubbling up to enclosing components.
            context?.StopPropagation();

            // Example: with an ultimate level of 5 and the index at 4, the right arrow gives 5,
            // which returns. From 3, it gives 4, which then needs an unlocked entry. There is no
            // lower-bound check here, so a step below 0 is decided only by the statistics lookup.
            int difficultyLevel = Main.Game.Data.DifficultyIndex + (isAdd ? 1 : -1);
            if (difficultyLevel >= Main.Game.GameSetting.DifficultyLevel_UltimateChallenge)
            {
                return;
            }

            // The lookup uses Main.Game.GameModeIndex, while Main.Game.Data.GameModeIndex is the
            // value restored in OnCreate.
            if (StatisticsManager.Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, difficultyLevel, out Statistics.Statistics_PerDifficulty statistics_PerDifficulty) && statistics_PerDifficulty.unlock)
            {
                Main.Game.Data.DifficultyIndex += (isAdd ? 1 : -1);
                this.Refresh();
            }
        }

        private void OnBtnClicked_Illustration(EventContext context)
        {
            m_Panel_Illustration.Show();
        }

        private void OnBtnClicked_GameSetting(EventContext context)
        {
            UISystem.UIManager.Inst.UIView_GameSetting.OnEnter();
            // Restart is hidden because no game is running from the menu. The settings window's
            // Close, Main Menu and Restart handlers show it and m_Group again.
            UISystem.UIManager.Inst.UIView_GameSetting.m_Btn_Restart.visible = false;
            m_Group.visible = false;
        }

        private void OnBtnClicked_Credits(EventContext context)
        {
            UISystem.UIManager.Inst.HideDialogueEntry();
            m_Panel_Credits.visible = true;
        }

        private void OnBtnClicked_Quit(EventContext context)
        {
            Main.Quit();
        }

        private void OnClick_Panel_Credits()
        {
            m_Panel_Credits.visible = false;
        }

        public void OnEnter()
        {
            // Stop(true, true) completes the hide transition and runs its callback, which sets
            // visible to false. It must happen before visible is set to true below, or the menu
            // would stay hidden.
            if (m_Transition_Hide.playing)
            {
                m_Transition_Hide.Stop(true, true);
            }
            m_Transition_Show.Play();
            GRoot.inst.AddChild(this);
            this.visible = true;
            this.m_Group.visible = true;
            UISystem.UIManager.Inst.enableTeach = false;
            this.Refresh();
            this.UpdateLogo();

            ShortcutManager.Inst.enableShortcut = false;

            Main.Game.GameCamera.enableBoundaryMovement = false;
        }

        public void OnExit()
        {
            if (m_Transition_Show.playing)
            {
                m_Transition_Show.Stop(true, true);
            }
            // The view and group are hidden only when the hide transition finishes, so the menu
            // stays visible while it animates out.
            m_Transition_Hide.Play(() =>
            {
                this.visible = false;
                this.m_Group.visible = false;
            });
            ShortcutManager.Inst.enableShortcut = true;

            Main.Game.GameCamera.enableBoundaryMovement = true;
        }

        public void Refresh()
        {
            int ultimateDifficultyLevel = Main.Game.GameSetting.DifficultyLevel_UltimateChallenge;
            // Keeps the normal difficulty below the ultimate level; for example, with an ultimate
            // level of 5, an index of 7 becomes 4.
            Main.Game.Data.DifficultyIndex = Mathf.Clamp(Main.Game.Data.DifficultyIndex, 0, ultimateDifficultyLevel - 1);
            m_Btn_Start.m_Label_Difficulty.GetTextField().SetVar("DifficultyLevel", Main.Game.Data.DifficultyIndex.ToString()).FlushVars();

            // Final Challenge is enabled only when the ultimate level is unlocked in the current
            // mode.
            m_Btn_FinalChallenge.m_Btn_ConcreteItem.enabled = StatisticsManager.Get_PerDifficulty_unlock(Main.Game.GameModeIndex, ultimateDifficultyLevel);

            m_Btn_ContinueGame.m_Btn_ConcreteItem.enabled = SaveCenter.SaveGameExist();

            m_Panel_GameMode.Refresh();
        }

        private void UpdateLogo()
        {
            // Builds the logo URL from the UI manager's prefix, the main package name and "Logo_"
            // followed by the current language key.
            this.icon = $"{UISystem.UIManager.URL_Prefix}{UISystem.UIManager.PackageName_Main}/Logo_{Main.Game.LanguageKey}";
        }
    }
}
