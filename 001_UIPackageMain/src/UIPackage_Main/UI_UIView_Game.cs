/*
 * Builds the main in-game overlay and keeps it current for each frame. After ConstructFromXML
 * binds the named children, OnCreate attaches the view to the root, hides it and wires the button,
 * roll-over and controller handlers. OnUpdate then refreshes the level or timer label, the
 * currency and the attack-info panels from Main.Game. Panels are toggled by clicked handlers or
 * public Show/Hide methods, and most clicks call Construction.Build_End first. OnEnter and OnExit
 * show or hide the whole view and call UIManager.Initialize.
 */
using System.Globalization;
using FairyGUI;
using Fields;
using JetBrains.Annotations;
using UISystem;
using Utility.Extentions;
using static Fields.Events_Game;
using static Fields.Events_UI;

namespace UIPackage_Main
{
    /// <summary>
    /// UI_UIView_Game
    /// </summary>
    public class UI_UIView_Game : GComponent
    {
        public Controller m_Controller_Speed;
        public UI_UIPanel_AttackInfo m_UIPanel_AttackInfo;
        public UI_UIPanel_NextTenLevelType m_UIPanel_NextTenLevelType;
        public GButton m_Btn_Option;
        public GButton m_Button_Speed_X1;
        public GButton m_Button_Speed_X2;
        public GButton m_Button_Speed_X4;
        public GGroup m_Top_1;
        public GLabel m_Label_Currency;
        public UI_UIPanel_AttackInfo_Thumbnail m_UIPanel_AttackInfo_Thumbnail;
        public UI_Label_NextLevel m_Label_NextLevel;
        public UI_Button_AttackInfo m_Btn_AttackInfo;
        public GGroup m_Top_2;
        public UI_Button_MonsterInfo m_Button_MonsterInfo;
        public GGroup m_Top_3;
        public UI_UIPanel_MonsterInfo m_UIPanel_MonsterInfo;
        public UI_UIPanel_GameOver m_UIPanel_GameOver;
        public UI_UIPanel_TryEnterTestLevel m_UIPanel_TryEnterTestLevel;
        public UI_UIPanel_GameWin m_UIPanel_GameWin;
        public UI_UIPanel_PickCraftSetting m_UIPanel_PickCraftSetting;
        public GGroup m_Center;
        public Transition m_Transition_AttackInfoShow;
        public Transition m_Transition_AttackInfoHide;

        public const string URL = "ui://oky0ubd1lv1tl";

        public static UI_UIView_Game CreateInstance()
        {
            return (UI_UIView_Game)UIPackage.CreateObject("UIPackage_Main", "UIView_Game");
        }

        public UI_UIView_Game()
        {
        }

        /// <summary>
        /// Read again through Main on every access, so these shortcuts always reach whatever Game
        /// and data object Main holds at that moment.
        /// </summary>
        [UsedImplicitly] private FSM_Main.Agent FSMAgent => Main.FSMAgent;
        private static Game Game => Main.Game;
        private static GameData GameData => Game.Data;

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // SetVar fills the "count" placeholder in the label's template, and FlushVars applies
            // it; without FlushVars the text would not change.
            m_Label_NextLevel.m_TextField_Level.SetVar("count", $"{GameData.LevelNumber}")
                .FlushVars();
            // Battle time uses the "f0" format, so 12.6 seconds shows as "13".
            m_Label_NextLevel.m_TextField_BattleTime.SetVar("count", $"{Main.Game.Battle.Time:f0}")
                .FlushVars();

            // The checks run in priority order. A running battle shows the timer even in a test or
            // elite level. When no battle is running, the test-level flag comes before the elite
            // category. If LevelSetting is null, the elite check is false and the plain level
            // number is shown.
            if (Main.Game.Battle.InBattle) //战斗中，显示倒计时
                m_Label_NextLevel.m_Controller_LevelOrTime.selectedIndex =
                    (int)UI_Label_NextLevel.Modes.Time;
            else if (StatisticsManager.IsInTestLevel) //进行测试关卡，显示“测试关卡”
                m_Label_NextLevel.m_Controller_LevelOrTime.selectedIndex =
                    (int)UI_Label_NextLevel.Modes.Level_Test;
            else if (Main.Game.Data.LevelSetting?.Category ==
                     DataSystem.LevelSetting.Categorys.Elite) //精英关卡，显示“精英关卡”
                m_Label_NextLevel.m_Controller_LevelOrTime.selectedIndex =
                    (int)UI_Label_NextLevel.Modes.Level_Elite;
            else //非战斗时，显示下一关的数字
                m_Label_NextLevel.m_Controller_LevelOrTime.selectedIndex =
                    (int)UI_Label_NextLevel.Modes.Level;

            // The invariant culture keeps the output free of culture-specific formatting, and "f0"
            // rounds to whole units, so 1234.5 displays as "1235" or "1234" depending on .NET's
            // rounding rule, never "1,234.5".
            m_Label_Currency.text =
                $"{GameData.Currency.ToString("f0", CultureInfo.InvariantCulture)}";

            m_UIPanel_AttackInfo.Update();
            m_UIPanel_AttackInfo_Thumbnail.Update();
            m_UIPanel_NextTenLevelType.Update();
        }

        /// <summary>
        /// Any in-progress building is ended first. The panel then toggles, and the exclamation
        /// mark is cleared to state 0 whether the panel opened or closed.
        /// </summary>
        private void OnClicked_Btn_MonsterInfo()
        {
            Main.Game.Construction.Build_End();
            if (m_UIPanel_MonsterInfo.visible)
                HidePanel_MonsterInfo();
            else
                ShowPanel_MonsterInfo();

            ChangeMonsterInfoExclamationState(0);
        }

        private void ShowPanel_MonsterInfo()
        {
            m_UIPanel_MonsterInfo.visible = true;
            // Refresh runs only when the panel is opened, so its content reflects the data at the
            // moment it opens.
            m_UIPanel_MonsterInfo.Refresh();
            UIManager.Inst.PlaySound_ButtonDown();
        }

        private void HidePanel_MonsterInfo()
        {
            m_UIPanel_MonsterInfo.visible = false;
            UIManager.Inst.PlaySound_ButtonUp();
        }

        /// <summary>
        /// This flag, not the panel's own visible property, decides the toggle. It changes only in
        /// ShowPanel_AttackInfo and HidePanel_AttackInfo.
        /// </summary>
        public bool is_PanelAttackInfo_Visible { get; private set; }

        private void OnClicked_Btn_AttackInfo()
        {
            Main.Game.Construction.Build_End();
            if (is_PanelAttackInfo_Visible)
                HidePanel_AttackInfo();
            else
                ShowPanel_AttackInfo();
        }

        private void OnClicked_Panel_AttackInfo()
        {
            // In FairyGUI, adding a child that already belongs to this component moves it to the
            // top of the draw order, so a click brings the panel to the front.
            AddChild(m_UIPanel_AttackInfo);
        }

        public void ShowPanel_AttackInfo()
        {
            // The guard makes repeated calls harmless, so the transition never replays and the
            // button never flips twice.
            if (!is_PanelAttackInfo_Visible)
            {
                m_Transition_AttackInfoShow.Play();
                m_UIPanel_AttackInfo.Show();
                // A scaleY of -1 mirrors the button's background vertically to show the open
                // state. HidePanel_AttackInfo restores it to 1.
                m_Btn_AttackInfo.m_Image_BG.scaleY = -1;
                is_PanelAttackInfo_Visible = true;
            }
        }

        public void HidePanel_AttackInfo()
        {
            if (is_PanelAttackInfo_Visible)
            {
                m_Transition_AttackInfoHide.Play();
                m_UIPanel_AttackInfo.Hide();
                m_Btn_AttackInfo.m_Image_BG.scaleY = 1;
                is_PanelAttackInfo_Visible = false;
            }
        }

        public void ShowPanel_GameOver(bool isVisible)
        {
            m_UIPanel_GameOver.visible = isVisible;
        }

        public void ShowPanel_GameWin()
        {
            // Re-adding raises the win panel above the other children before it is shown.
            AddChild(m_UIPanel_GameWin);
            m_UIPanel_GameWin.Show();
        }

        public void HidePanel_GameWin()
        {
            m_UIPanel_GameWin.Hide();
        }

        public void ShowPanel_TryEnterTestLevel()
        {
            // The three callbacks match the three button labels in order. Confirming sets the
            // test-level flag before the level starts, so OnUpdate and the option button already
            // see it. The other two clear the flag before leaving or restarting.
            m_UIPanel_TryEnterTestLevel.Show("是否进入测试关卡（如不进入，则本次游玩不会获得奖励）",
                "是",
                "返回主界面",
                "重新开始",
                () =>
                {
                    StatisticsManager.IsInTestLevel = true;
                    Main.Game.PrepareThenStartLevel();
                },
                () =>
                {
                    StatisticsManager.IsInTestLevel = false;
                    Main.Game.GameGiveUp();
                },
                () =>
                {
                    StatisticsManager.IsInTestLevel = false;
                    Main.Game.GameRestart();
                });
        }

        public void HidePanel_TryEnterTestLevel()
        {
            m_UIPanel_TryEnterTestLevel.Hide();
        }

        private void OnClicked_Btn_Speed_X1()
        {
            Main.Game.Construction.Build_End();
            // Speed changes are only announced here as UI events. The actual time scale is set in
            // OnControllerChanged.
            UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnClick_Btn_Speed_X1);
        }

        private void OnClicked_Btn_Speed_X2()
        {
            Main.Game.Construction.Build_End();
            UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnClick_Btn_Speed_X2);
        }

        private void OnClicked_Btn_Speed_X4()
        {
            Main.Game.Construction.Build_End();
            UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnClick_Btn_Speed_X4);
        }

        private void OnRollOver_Btn_Speed_X1()
        {
            // Hovering queues a delayed event. OnCreate wires roll-out to CancelAllDelayEvent, so
            // leaving the button before the delay ends cancels it.
            UIManager.Inst.InvokeDelayEvent(Events_UI.UI_OnRollOver_Btn_Speed_X1);
        }

        private void OnRollOver_Btn_Speed_X2()
        {
            UIManager.Inst.InvokeDelayEvent(Events_UI.UI_OnRollOver_Btn_Speed_X2);
        }

        private void OnRollOver_Btn_Speed_X4()
        {
            UIManager.Inst.InvokeDelayEvent(Events_UI.UI_OnRollOver_Btn_Speed_X4);
        }

        private void OnClicked_Btn_MainMenu()
        {
            Game.GameGiveUp();
        }

        private void OnClicked_Btn_Restart()
        {
            Game.GameRestart();
        }

        private Utility.TaskSystem.Task task_OnRollOver_Btn_Speed_X1;

        private void OnControllerChanged(EventContext eventContext)
        {
            // The controller's page index is passed straight into TimeScaleLevel, so the page
            // order in the UI package must match the levels the game expects.
            Game.TimeScaleLevel = m_Controller_Speed.selectedIndex;
        }

        private static void OnClicked_Btn_Option()
        {
            Main.Game.Construction.Build_End();
            // Inside a test level the button asks for confirmation instead of opening settings.
            // The first option has a null callback, so choosing it only closes the popup. In these
            // callbacks the flag is cleared after GameGiveUp or GameRestart, so it still reads
            // true while those calls run. Outside a test level, UI_OnClick_Btn_Option is raised
            // only in the else branch.
            if (StatisticsManager.IsInTestLevel)
                UIManager.Inst.ShowConfirmPopup3Option("是否退出测试关卡（如退出，则本次游玩不会获得奖励）",
                    "否", "返回主界面", "重新开始", null,
                    () =>
                    {
                        Main.Game.GameGiveUp();
                        StatisticsManager.IsInTestLevel = false;
                    },
                    () =>
                    {
                        Main.Game.GameRestart();
                        StatisticsManager.IsInTestLevel = false;
                    });
            else
            {
                // This toggles the settings view based on its current visibility.
                if (UIManager.Inst.UIView_GameSetting.visible)
                    UIManager.Inst.UIView_GameSetting.OnExit();
                else
                    UIManager.Inst.UIView_GameSetting.OnEnter();

                UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnClick_Btn_Option);
            }
        }

        private static void OnRollOver_Btn_Option()
        {
            UIManager.Inst.InvokeDelayEvent(UI_OnRollOver_Btn_Option);
        }

        public void ChangeMonsterInfoExclamationState(int state)
        {
            // The state is a page index of the exclamation-mark controller.
            // OnClicked_Btn_MonsterInfo uses 0.
            m_Button_MonsterInfo.m_Component_ExclamationMark.m_Controller_ExclamationState
                .selectedIndex = state;
        }

        private void OnCreate()
        {
            // Runs once from ConstructFromXML, after the fields are bound, because every handler
            // registration below dereferences them.
            GRoot.inst.AddChild(this);
            MakeFullScreen();
            // The size relation keeps the view matching the root when the screen resizes after
            // MakeFullScreen.
            AddRelation(GRoot.inst, RelationType.Size);
            visible = false;
            fairyBatching = true;

            m_UIPanel_GameOver.visible = false;
            m_UIPanel_GameWin.visible = false;
            m_UIPanel_TryEnterTestLevel.visible = false;
            m_UIPanel_GameOver.m_Btn_MainMenu.onClick.Add(OnClicked_Btn_MainMenu);
            m_UIPanel_GameOver.m_Btn_Restart.onClick.Add(OnClicked_Btn_Restart);
            m_UIPanel_AttackInfo.onClick.Add(OnClicked_Panel_AttackInfo);

            m_Controller_Speed.onChanged.Add(OnControllerChanged);
            m_Button_Speed_X1.onClick.Add(OnClicked_Btn_Speed_X1);
            m_Button_Speed_X2.onClick.Add(OnClicked_Btn_Speed_X2);
            m_Button_Speed_X4.onClick.Add(OnClicked_Btn_Speed_X4);

            m_Btn_Option.onClick.Add(OnClicked_Btn_Option);
            m_Btn_AttackInfo.onClick.Add(OnClicked_Btn_AttackInfo);
            m_Button_MonsterInfo.onClick.Add(OnClicked_Btn_MonsterInfo);

            m_Btn_Option.onRollOver.Add(OnRollOver_Btn_Option);
            m_Button_Speed_X1.onRollOver.Add(OnRollOver_Btn_Speed_X1);
            m_Button_Speed_X2.onRollOver.Add(OnRollOver_Btn_Speed_X2);
            m_Button_Speed_X4.onRollOver.Add(OnRollOver_Btn_Speed_X4);

            m_Btn_Option.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
            m_Button_Speed_X1.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
            m_Button_Speed_X2.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
            m_Button_Speed_X4.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
        }

        public void OnEnter()
        {
            visible = true;

            UIManager.Inst.Initialize();
            m_UIPanel_AttackInfo.Reset();
            m_UIPanel_AttackInfo_Thumbnail.Reset();
        }

        public void OnExit()
        {
            // The order here follows what the construction view needs: the craft table is updated
            // before it is reset. If the draw-card button is still selected, its m_t1 transition
            // is played. The attack-info panel, backpack and system plugin are then hidden before
            // UIManager is initialized again.
            visible = false;

            UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
            UIManager.Inst.UIView_Game_Construction.ResetCraftTable();
            if (UIManager.Inst.UIView_Game_Construction.m_Btn_DrawCard.selected)
                UIManager.Inst.UIView_Game_Construction.m_Btn_DrawCard.m_t1.Play();
            HidePanel_AttackInfo();
            UIManager.Inst.UIView_Game_Construction.HideUI_Backpack();
            UIManager.Inst.UIView_Game_Construction.HideUI_SystemPlugin();

            UIManager.Inst.Initialize();
        }

        public void Refresh()
        {
        }

        public void ShowPanel_PickCraftSetting()
        {
            AddChild(m_UIPanel_PickCraftSetting);
            m_UIPanel_PickCraftSetting.Show(false);
        }

        [UsedImplicitly]
        public void Hide_Panel_PickCraftSetting()
        {
            m_UIPanel_PickCraftSetting.Hide();
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            // Children and controllers are fetched by position in the package layout. Index 2 is
            // not bound to a field. If the package reorders its children, these casts throw or
            // bind the wrong objects.
            base.ConstructFromXML(xml);

            m_Controller_Speed = GetControllerAt(0);
            m_UIPanel_AttackInfo = (UI_UIPanel_AttackInfo)GetChildAt(0);
            m_UIPanel_NextTenLevelType = (UI_UIPanel_NextTenLevelType)GetChildAt(1);
            m_Btn_Option = (GButton)GetChildAt(3);
            m_Button_Speed_X1 = (GButton)GetChildAt(4);
            m_Button_Speed_X2 = (GButton)GetChildAt(5);
            m_Button_Speed_X4 = (GButton)GetChildAt(6);
            m_Top_1 = (GGroup)GetChildAt(7);
            m_Label_Currency = (GLabel)GetChildAt(8);
            m_UIPanel_AttackInfo_Thumbnail = (UI_UIPanel_AttackInfo_Thumbnail)GetChildAt(9);
            m_Label_NextLevel = (UI_Label_NextLevel)GetChildAt(10);
            m_Btn_AttackInfo = (UI_Button_AttackInfo)GetChildAt(11);
            m_Top_2 = (GGroup)GetChildAt(12);
            m_Button_MonsterInfo = (UI_Button_MonsterInfo)GetChildAt(13);
            m_Top_3 = (GGroup)GetChildAt(14);
            m_UIPanel_MonsterInfo = (UI_UIPanel_MonsterInfo)GetChildAt(15);
            m_UIPanel_GameOver = (UI_UIPanel_GameOver)GetChildAt(16);
            m_UIPanel_TryEnterTestLevel = (UI_UIPanel_TryEnterTestLevel)GetChildAt(17);
            m_UIPanel_GameWin = (UI_UIPanel_GameWin)GetChildAt(18);
            m_UIPanel_PickCraftSetting = (UI_UIPanel_PickCraftSetting)GetChildAt(19);
            m_Center = (GGroup)GetChildAt(20);
            m_Transition_AttackInfoShow = GetTransitionAt(0);
            m_Transition_AttackInfoHide = GetTransitionAt(1);
            // Called last, because OnCreate needs every field above to be set.
            OnCreate();
        }
    }
}
