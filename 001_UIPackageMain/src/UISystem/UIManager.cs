/*
 * Central Unity singleton for the FairyGUI interface. Awake registers fonts, loads the two UI
 * packages, binds their generated classes and reads sound clips from the main package.
 * InitGameSetting then builds the per-language string tables and applies the saved language. Views
 * and popups are created lazily on first property access, and after a language change DisposeView
 * and an FSM restart rebuild them. The data-field system reads UI_* values through GetData and
 * runs UI_* actions through PerformAction, such as dialogue, panel toggles, camera moves and
 * hotkeys. Events go back to that system at once, after a realtime delay coroutine, or through a
 * queue of timed UIEvent records that ProcessEvent advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildingSystem;
using CombatSystem;
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using JetBrains.Annotations;
using MonsterSystem;
using UIPackage_Main;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.PoolSystem;
using static CombatSystem.DamageNumberType;

/****
 *
 * 适用性：全局
 * 
 * 用途：GUI界面管理
 * 
 */

namespace UISystem
{
    /// <summary>
    /// As a SingletonBehaviour the component is reached through Inst, which the interface methods
    /// below use. Implementing both field interfaces lets the data-field context read values from
    /// it and send actions to it.
    /// </summary>
    public class UIManager : SingletonBehaviour<UIManager>, Utility.DataSystem.IFieldSource, Utility.DataSystem.IFieldActionPerformer
    {
        #region 变量

        /// <summary>
        /// Public fields are serialized by Unity, so a value set in the Inspector replaces the
        /// initializer written here.
        /// </summary>
        public string itemCopyKeySettingName = "20";

        public string status_DEF = "怪物_彼得";

        public string status_C_hero = "C_hero";
        public string status_C_hero1 = "C_hero 1";
        public string status_C_hero2 = "C_hero 2";

        public string status_B_sphere = "B_sphere";
        #region 全局开关

        /// <summary>
        /// These flags are changed by the UI_Visible_*, UI_InVisible_*, UI_EnableBtnStartBattle and
        /// UI_DisableBtnStartBattle actions in PerformAction, and Initialize sets each of them back
        /// to true.
        /// </summary>
        public bool toggleBtn_UpgradeSupplyLevel = true;

        public bool toggleBtn_StartBattle = true;

        public bool toggleBtn_BuyGround_Tutorial = true;

        public bool toggleBtn_BuyGround_SystemPlugin = true;

        public bool toggleUIPanel_Backpack = true;

        public bool toggleUIPanel_SystemPlugin = true;

        #endregion
        #region UIComponent
        /// <summary>
        /// Backing fields for the lazily created views. Each stays null until its property is first
        /// read, and DisposeView sets it back to null so that the next read builds a fresh
        /// instance.
        /// </summary>
        private UIPackage_Main.UI_UIView_MainMenu uiView_mainMenu;
        private UIPackage_Main.UI_UIView_Game uiView_game;
        private UIPackage_Main.UI_UIView_Game_Construction uiView_game_construction;
        private UIPackage_Main.UI_UIView_Game_Battle uiView_game_battle;
        private UIPackage_Main.UI_UIView_GameSetting uiView_GameSetting;

        #endregion
        //
        #region 音频
        public NAudioClip ButtonPressed;
        /// <summary>
        /// Awake fills these clips from the main package by URL, replacing any Inspector
        /// assignment. The PlaySound_* methods pass each clip's nativeClip to the stage, so Awake
        /// must have run before any sound plays.
        /// </summary>
        public NAudioClip ButtonDown;
        public NAudioClip ButtonUp;
        public NAudioClip FlipCard;
        public NAudioClip PlaceTurret;
        public NAudioClip RemoveTurret;
        public NAudioClip MainMenuRollOverClip;
        public NAudioClip FlyMonsterDebutClip;
        public NAudioClip RewardSettlementClip;
        #endregion
        //
        public bool enableTeach;
        /// <summary>
        /// Set in Awake from the UIPackage.AddPackage results for the main and Character packages.
        /// </summary>
        [UsedImplicitly]
        public UIPackage package_Main;
        [UsedImplicitly]
        public UIPackage package_Character;

        /// <summary>
        /// Maps a LanguageSetting.SettingName to its parsed GUI_Text XML. It stays null until
        /// InitGameSetting runs, and SetStringsSource and ChangeGUIText both read it to switch
        /// FairyGUI's string table.
        /// </summary>
        private Dictionary<string, XML> languageKey_GUIText_Dict;
        #endregion


        #region 属性
        public string Name => "UIManager";
        
        /// <summary>
        /// Every view property uses the same null-coalescing assignment: CreateInstance runs on the
        /// first read, and later reads return the cached instance until DisposeView clears it.
        /// </summary>
        [UsedImplicitly]
        public UI_UIView_MainMenu UIView_MainMenu => uiView_mainMenu ?? (uiView_mainMenu = UI_UIView_MainMenu.CreateInstance());

        public UI_UIView_Game UIView_Game
        {
            get
            {
                // Goes through Log, so this trace is written on every read of the property, but
                // only when EnableLog is set.
                Log("getter UIView_Game ");

                return uiView_game ?? (uiView_game = UI_UIView_Game.CreateInstance());
            }
        }

        public UI_UIView_Game_Construction UIView_Game_Construction
        {
            get
            {
                Log("getter UIView_Game_Construction ");

                return uiView_game_construction ?? (uiView_game_construction = UI_UIView_Game_Construction.CreateInstance());
            }
        }

        public UI_UIView_Game_Battle UIView_Game_Battle => uiView_game_battle ?? (uiView_game_battle = UI_UIView_Game_Battle.CreateInstance());

        public UI_UIView_GameSetting UIView_GameSetting => uiView_GameSetting ?? (uiView_GameSetting = UI_UIView_GameSetting.CreateInstance());

        /// <summary>
        /// Forwards to Main.FSMAgent, the same agent that ChangeGUIText exits and re-enters.
        /// </summary>
        [UsedImplicitly]
        public FSM_Main.Agent FSMAgent => Main.FSMAgent;
        #endregion

        #region Constants
        public static string URL_Prefix => "ui://";
        public static string PackageName_Main => "UIPackage_Main";
        public static string PackageName_Character => "Character";
        public static string FallbackEquipmentIcon => "Image_Chip";

        #endregion

        #region 数据字段

        /// <summary>
        /// Answers value queries by ResultKey. isInterested is set to true up front and reset to
        /// false only in the default branch, which also returns default(DataValue). This lets the
        /// caller tell an unknown key from a real zero or false and ask another source.
        /// </summary>
        DataValue IFieldSource.GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
        {
            var game = Main.Game;
            // When there is no save data or no current statistics game, this null-conditional
            // chain gives null, and the statistic cases below fall back to 0, false or the live
            // inventory count.
            var statisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            isInterested = true;

            switch (fieldQuery.Setting.ResultKey)
            {
                case "UI_TimeSinceLastShowDialogueEntry":
                    return (DataValue)game.Construction.timeSinceLastShowDialogueEntry;
                case "UI_TimeSinceLastCloseApplication":
                    // If the save or player data is missing, the time falls back to 0 seconds
                    // instead of throwing.
                    return (DataValue)(SaveCenter.Data?.PlayerData?.time_SinceLastCloseApplication ?? 0d);
                case "UI_AFKTime":
                    return (DataValue)game.Construction.afkTimer;
                case "UI_EquipmentGainCount":
                    // Without a statistics record, the count comes from the equipment currently
                    // held. For example, with 5 entries in Inventory.Equipments and no record, the
                    // query returns 5.
                    return (DataValue)(statisticsGame != null ? statisticsGame.EquipmentGainCount : Main.Game.Inventory.Equipments.Count);
                case "UI_MonsterKillTotalCount":
                    // Without a statistics record, kills report 0 and the last-battle result
                    // reports false.
                    return (DataValue)(statisticsGame != null ? statisticsGame.MonsterKillTotalCountInOneGame : 0);
                case "UI_IsLastBattleSucceed":
                    return (DataValue)(statisticsGame != null ? statisticsGame.isLastBattleSucceed : false);
                case "UI_TimeSinceEnterGame":
                    return (DataValue)(SaveCenter.Data?.PlayerData?.time_SinceEnterGame ?? 0d);
                case "UI_LastShowDialogueEntry":
                    // Holds the numeric id parsed from the last dialog key shown through
                    // UI_ShowDialog or UI_ShowDialog_2, or 0 when that key was not an integer.
                    return (DataValue)Inst.lastShowDialogueEntry;
                case "UI_RemainDrawCardCount":
                    return (DataValue)game.Data.SupplyCount;
                case "UI_HasPlatformCardInHand":
                    // These four hand checks are computed fresh on each query by scanning the
                    // inventory; the properties near the end of the class define them.
                    return (DataValue)hasPlatformCardInHand;
                case "UI_HasCoreCardInHand":
                    return (DataValue)hasCoreCardInHand;
                case "UI_HasSpawnerCardInHand":
                    return (DataValue)hasSpawnerCardInHand;
                case "UI_HasTurretCardInHand":
                    return (DataValue)hasTurretCardInHand;
                case "UI_HasMouseRollOverDropLevel":
                    return (DataValue)Inst.hasMouseRollOverDropLevel;
                case "UI_EnableTeach":
                    return (DataValue)Inst.enableTeach;
                case "UI_SupplyIsUnderTaking":
                    return (DataValue)game.Construction.Supply_IsTaking;
                default:
                    isInterested = false;
                    return default(DataValue);
            }
        }

        /// <summary>
        /// Carries out actions by Setting.Key. Only the default branch sets isInterested to false.
        /// Cases that break because canOperate is false leave it true, so such an action counts as
        /// handled even though nothing happened.
        /// </summary>
        void IFieldActionPerformer.PerformAction(IDataFieldContext context, FieldAction fieldAction, out bool isInterested)
        {
            var parameters = fieldAction.Parameters;
            var game = Main.Game;
            var inBattle = game.Battle.InBattle;
            var inConstruction = game.Construction.InConstruction;
            // canOperate is true only when not in battle and construction is active, and many
            // hotkey actions further down break out without it. Both operands are already plain
            // bools, so the non-short-circuit & gives the same result as && would.
            var canOperate = !inBattle & inConstruction;
            isInterested = true;

            switch (fieldAction.Setting.Key)
            {
                case "UI_Debug_LogExpression":
                    Debug.Log($"value:{parameters[0].AsNumber(0m)}");
                    return;
                case "UI_Debug_LogString":
                    Debug.Log("str:" + parameters[0].AsString(null));
                    return;
                case "UI_ShowDialog":
                {
                    var dialogKey = parameters[0].AsString(null);
                    // The key is looked up in the current language's dialog table. If
                    // LanguageSetting is null or the key is missing, the key string itself becomes
                    // the displayed text.
                    var dialogText = game.LanguageSetting?.Dialogs.TryGetValue(dialogKey)?.Text ?? dialogKey;
                    // A duration of 0 lets ShowDialogueEntry substitute the configured dialogue
                    // sustain time.
                    Inst.ShowDialogueEntry(dialogText, 0f);
                    Inst.timeShowDialogueEntry = Time.timeSinceLevelLoad;
                    // Records which entry was shown for the UI_LastShowDialogueEntry query: the
                    // key "12" stores 12, while a non-numeric key stores 0.
                    Inst.lastShowDialogueEntry = int.TryParse(dialogKey, out var entryId) ? entryId : 0;
                    return;
                }
                case "UI_ShowDialog_2":
                {
                    var dialogKey = parameters[0].AsString(null);
                    var dialogText = game.LanguageSetting?.Dialogs.TryGetValue(dialogKey)?.Text ?? dialogKey;
                    // Unlike UI_ShowDialog, the second parameter gives the display time.
                    // ShowDialogueEntry still replaces any value whose magnitude is under 0.1 with
                    // the default sustain time.
                    var duration = parameters[1].AsFloat(0f);
                    Inst.ShowDialogueEntry(dialogText, duration);
                    Inst.timeShowDialogueEntry = Time.timeSinceLevelLoad;
                    Inst.lastShowDialogueEntry = int.TryParse(dialogKey, out var entryId) ? entryId : 0;
                    return;
                }
                case "UI_ShowImage":
                {
                    var imageKey = parameters[0].AsString(null);
                    // The key is resolved through the current language's UI texts, and ShowImage
                    // uses the result as an item name inside the main package.
                    var imageName = game.LanguageSetting?.GetShowNameFromTexts_UI(imageKey);
                    var duration = parameters[1].AsFloat(0f);
                    Inst.ShowImage(imageName, duration);
                    return;
                }
                case "UI_UpdateUIPanelHandfulItem":
                    // The panel show and hide actions below delegate to methods on the
                    // construction or game view; they do not check canOperate.
                    Inst.UIView_Game_Construction.Update_UIPanel_HandfulItems();
                    return;
                case "UI_ShowUIPanelBackpack":
                    Inst.UIView_Game_Construction.ShowUI_Backpack();
                    return;
                case "UI_HideUIPanelBackpack":
                    Inst.UIView_Game_Construction.HideUI_Backpack();
                    return;
                case "UI_ShowUIPanelSystemPlugin":
                    Inst.UIView_Game_Construction.ShowUI_SystemPlugin();
                    return;
                case "UI_HideUIPanelSystemPlugin":
                    Inst.UIView_Game_Construction.HideUI_SystemPlugin();
                    return;
                case "UI_HideUIPanelBuilding":
                    Inst.UIView_Game_Construction.HideUI_Building();
                    return;
                case "UI_ShowAttackInfo":
                    Inst.UIView_Game.ShowPanel_AttackInfo();
                    return;
                case "UI_HideAttackInfo":
                    Inst.UIView_Game.HidePanel_AttackInfo();
                    return;
                case "UI_ShowCraftTable":
                    Inst.UIView_Game_Construction.ShowUI_CraftTable();
                    return;
                case "UI_HideCraftTable":
                    Inst.UIView_Game_Construction.HideUI_CraftTable();
                    return;
                case "UI_ShowBottom1_2":
                    // The UI_Show* Bottom cases play show transitions defined on the construction
                    // view, whereas the UI_Visible_Bottom* cases further down play the matching
                    // Reset transitions instead.
                    Inst.UIView_Game_Construction.m_Transition_Bottom1_2Show.Play();
                    return;
                case "UI_HideBottom1_2":
                    Inst.UIView_Game_Construction.m_Transition_Bottom1_2Hide.Play();
                    return;
                case "UI_ShowBottom1":
                    Inst.UIView_Game_Construction.m_Transition_Bottom1Show.Play();
                    return;
                case "UI_ShowBottom2":
                    Inst.UIView_Game_Construction.m_Transition_Bottom2Show.Play();
                    return;
                case "UI_ShowRightCorner":
                    Inst.UIView_Game_Construction.m_Component_RightCorner.visible = true;
                    // The container is made visible first so that its transition can be seen. The
                    // child controls and the upgrade flag become visible only in the completion
                    // callback, after the animation ends.
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_All.Play(() =>
                    {
                        Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = true;
                        Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = true;
                        Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = true;
                        Inst.UIView_Game_Construction.m_Component_GainChip.visible = true;
                        Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = true;
                        Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = true;
                        Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = true;
                        Inst.toggleBtn_UpgradeSupplyLevel = true;
                    });
                    return;
                case "UI_HideRightCorner":
                    // Reverse order of UI_ShowRightCorner: the child controls and the upgrade flag
                    // are hidden at once, then the container's transition plays backwards with an
                    // empty callback. The container's own visible flag is left as it was.
                    Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = false;
                    Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = false;
                    Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = false;
                    Inst.UIView_Game_Construction.m_Component_GainChip.visible = false;
                    Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = false;
                    Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = false;
                    Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = false;
                    Inst.toggleBtn_UpgradeSupplyLevel = false;
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_All.PlayReverse(() => { });
                    return;
                case "UI_ShowStartBattle":
                    // Each partial reveal plays its own right-corner transition and shows only its
                    // own controls once that transition completes.
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_StartBattleShow.Play(() =>
                    {
                        Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = true;
                    });
                    return;
                case "UI_ShowDrawCard_SupplyCount":
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_DrawCardShow.Play(() =>
                    {
                        Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = true;
                        Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = true;
                    });
                    return;
                case "UI_ShowLootLevel":
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_LootLevelShow.Play(() =>
                    {
                        Inst.UIView_Game_Construction.m_Component_GainChip.visible = true;
                        Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = true;
                    });
                    return;
                case "UI_ShowSupplyLevel":
                    Inst.UIView_Game_Construction.m_Component_RightCorner.m_Transition_SupplyLevelShow.Play(() =>
                    {
                        Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = true;
                        Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = true;
                        Inst.toggleBtn_UpgradeSupplyLevel = true;
                    });
                    return;
                case "UI_Visible_BtnRemove":
                    Inst.UIView_Game_Construction.m_Btn_Remove.visible = true;
                    return;
                case "UI_InVisible_BtnRemove":
                    Inst.UIView_Game_Construction.m_Btn_Remove.visible = false;
                    return;
                case "UI_Visible_BtnBuyGround":
                    // These cases only flip flags on the singleton and touch no widget directly.
                    Inst.toggleBtn_BuyGround_Tutorial = true;
                    return;
                case "UI_InVisible_BtnBuyGround":
                    Inst.toggleBtn_BuyGround_Tutorial = false;
                    return;
                case "UI_Visible_BtnBuyGround_SystemPlugin":
                    Inst.toggleBtn_BuyGround_SystemPlugin = true;
                    return;
                case "UI_InVisible_BtnBuyGround_SystemPlugin":
                    Inst.toggleBtn_BuyGround_SystemPlugin = false;
                    return;
                case "UI_Visible_BtnAttackInfo":
                    // The attack-info and monster-info visibility cases act on the game view, not
                    // the construction view.
                    Inst.UIView_Game.m_Btn_AttackInfo.visible = true;
                    return;
                case "UI_InVisible_BtnAttackInfo":
                    Inst.UIView_Game.m_Btn_AttackInfo.visible = false;
                    return;
                case "UI_Visible_CraftTable":
                    Inst.UIView_Game_Construction.m_UIPanel_CraftTable.visible = true;
                    return;
                case "UI_InVisible_CraftTable":
                    Inst.UIView_Game_Construction.m_UIPanel_CraftTable.visible = false;
                    return;
                case "UI_Visible_Bottom1_2":
                    // Showing the bottom parts is done through Reset transitions, whereas hiding
                    // them sets visible to false directly with no animation.
                    Inst.UIView_Game_Construction.m_Transition_Reset_Bottom1_2.Play();
                    return;
                case "UI_InVisible_Bottom1_2":
                    Inst.UIView_Game_Construction.m_Bottom_1.visible = false;
                    Inst.UIView_Game_Construction.m_Bottom_2.visible = false;
                    return;
                case "UI_Visible_Bottom1":
                    Inst.UIView_Game_Construction.m_Transition_Reset_Bottom1.Play();
                    return;
                case "UI_Visible_Bottom2":
                    Inst.UIView_Game_Construction.m_Transition_Reset_Bottom2.Play();
                    return;
                case "UI_Visible_RightCorner":
                    // Instant counterpart of UI_ShowRightCorner: it sets the same controls and the
                    // same flag, but plays no transition.
                    Inst.UIView_Game_Construction.m_Component_RightCorner.visible = true;
                    Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = true;
                    Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = true;
                    Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = true;
                    Inst.UIView_Game_Construction.m_Component_GainChip.visible = true;
                    Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = true;
                    Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = true;
                    Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = true;
                    Inst.toggleBtn_UpgradeSupplyLevel = true;
                    return;
                case "UI_InVisible_RightCorner":
                    Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = false;
                    Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = false;
                    Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = false;
                    Inst.UIView_Game_Construction.m_Component_GainChip.visible = false;
                    Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = false;
                    Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = false;
                    Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = false;
                    // Unlike UI_HideRightCorner, this also hides the container itself, and no
                    // reverse transition runs.
                    Inst.UIView_Game_Construction.m_Component_RightCorner.visible = false;
                    Inst.toggleBtn_UpgradeSupplyLevel = false;
                    return;
                case "UI_VisibleBtnStartBattle":
                    Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = true;
                    return;
                case "UI_InVisibleBtnStartBattle":
                    Inst.UIView_Game_Construction.m_Btn_StartBattle.visible = false;
                    return;
                case "UI_VisibleBtn_DrawCard":
                    Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = true;
                    return;
                case "UI_InVisibleBtn_DrawCard":
                    Inst.UIView_Game_Construction.m_Btn_DrawCard.visible = false;
                    return;
                case "UI_VisibleButton_SupplyCount":
                    Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = true;
                    return;
                case "UI_InVisibleButton_SupplyCount":
                    Inst.UIView_Game_Construction.m_Button_SupplyCount.visible = false;
                    return;
                case "UI_VisibleComponent_GainChip":
                    Inst.UIView_Game_Construction.m_Component_GainChip.visible = true;
                    return;
                case "UI_InVisibleComponent_GainChip":
                    Inst.UIView_Game_Construction.m_Component_GainChip.visible = false;
                    return;
                case "UI_VisibleUIPanel_DropLevel":
                    Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = true;
                    return;
                case "UI_InVisibleUIPanel_DropLevel":
                    Inst.UIView_Game_Construction.m_UIPanel_DropLevel.visible = false;
                    return;
                case "UI_VisibleButton_SupplyLevel":
                    Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = true;
                    return;
                case "UI_InVisibleButton_SupplyLevel":
                    Inst.UIView_Game_Construction.m_Button_SupplyLevel.visible = false;
                    return;
                case "UI_VisibleLabel_UpgradeSupplyLevelCost":
                    Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = true;
                    return;
                case "UI_InVisibleLabel_UpgradeSupplyLevelCost":
                    Inst.UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = false;
                    return;
                case "UI_VisibleBtn_UpgradeSupplyLevel":
                    Inst.toggleBtn_UpgradeSupplyLevel = true;
                    return;
                case "UI_InVisible_Btn_UpgradeSupplyLevel":
                    Inst.toggleBtn_UpgradeSupplyLevel = false;
                    return;
                case "UI_Visible_Button_MonsterInfo":
                    Inst.UIView_Game.m_Button_MonsterInfo.visible = true;
                    return;
                case "UI_InVisible_Button_MonsterInfo":
                    Inst.UIView_Game.m_Button_MonsterInfo.visible = false;
                    return;
                case "UI_Visible_UIPanel_Backpack":
                    Inst.toggleUIPanel_Backpack = true;
                    return;
                case "UI_InVisible_UIPanel_Backpack":
                    Inst.toggleUIPanel_Backpack = false;
                    return;
                case "UI_Visible_UIPanel_SystemPlugin":
                    Inst.toggleUIPanel_SystemPlugin = true;
                    return;
                case "UI_InVisible_UIPanel_SystemPlugin":
                    Inst.toggleUIPanel_SystemPlugin = false;
                    return;
                case "UI_EnableBtnStartBattle":
                    Inst.toggleBtn_StartBattle = true;
                    return;
                case "UI_DisableBtnStartBattle":
                    Inst.toggleBtn_StartBattle = false;
                    return;
                case "UI_PlayTransition_DropLevelTip":
                    // Reads the backing field rather than the UIView_Game_Construction property,
                    // so no view is created here; the construction view must already have been
                    // created through its property.
                    uiView_game_construction.m_UIPanel_DropLevel.m_t0.Play();
                    return;
                case "UI_CenterCamera":
                    // Camera actions go straight to the game camera and are not gated by
                    // canOperate, so they also work during battle.
                    game.GameCamera.Reset();
                    return;
                case "UI_MoveCameraForward":
                    game.GameCamera.MoveForward();
                    return;
                case "UI_MoveCameraLeft":
                    game.GameCamera.MoveLeft();
                    return;
                case "UI_MoveCameraBack":
                    game.GameCamera.MoveBack();
                    return;
                case "UI_MoveCameraRight":
                    game.GameCamera.MoveRight();
                    return;
                case "UI_RotateCameraClockwise":
                    game.GameCamera.RotateClockwise();
                    return;
                case "UI_RotateCameraCounterclockwise":
                    game.GameCamera.RotateCounterclockwise();
                    return;
                case "UI_SwitchCameraDepressAngle":
                    game.GameCamera.SwitchCameraDepressAngle();
                    return;
                case "UI_BuildingInfoThumbnail":
                    if (!canOperate) break;
                    // Flips the thumbnail flag, so two calls in construction restore the original
                    // value; Initialize resets it to false.
                    toggleBuildingInfoThumbnail = !toggleBuildingInfoThumbnail;
                    return;
                case "UI_Remove":
                    if (!canOperate) break;
                    // Hotkey actions reuse the button handlers by simulating a click, so they run
                    // the same handler code as a mouse click on that control.
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Btn_Remove);
                    return;
                case "UI_Speed1":
                    // The three speed actions map in order to the X1, X2 and X4 buttons, so
                    // UI_Speed3 clicks the X4 button.
                    FairyGUIExt.SimulateClick(UIView_Game.m_Button_Speed_X1);
                    return;
                case "UI_Speed2":
                    FairyGUIExt.SimulateClick(UIView_Game.m_Button_Speed_X2);
                    return;
                case "UI_Speed3":
                    FairyGUIExt.SimulateClick(UIView_Game.m_Button_Speed_X4);
                    return;
                case "UI_PlaceIBuildable1":
                    if (!canOperate) break;
                    // The digit actions pick hand slots by zero-based index: UI_PlaceIBuildable1
                    // selects index 0, and UI_PlaceIBuildable0 selects index 9, the tenth slot.
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(0);
                    return;
                case "UI_PlaceIBuildable2":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(1);
                    return;
                case "UI_PlaceIBuildable3":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(2);
                    return;
                case "UI_PlaceIBuildable4":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(3);
                    return;
                case "UI_PlaceIBuildable5":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(4);
                    return;
                case "UI_PlaceIBuildable6":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(5);
                    return;
                case "UI_PlaceIBuildable7":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(6);
                    return;
                case "UI_PlaceIBuildable8":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(7);
                    return;
                case "UI_PlaceIBuildable9":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(8);
                    return;
                case "UI_PlaceIBuildable0":
                    if (!canOperate) break;
                    UIView_Game_Construction.m_UIPanel_Items.TrySelectItem(9);
                    return;
                case "UI_Esc":
                    // Escape closes whatever panels are open, or opens the options when none is;
                    // see OnEscKeyDown.
                    OnEscKeyDown();
                    return;
                case "UI_Rotate":
                {
                    // The rotation target depends on the FSM state. A selected building is rotated
                    // first; while placing, the build preview is rotated; only otherwise is the
                    // building under the mouse rotated.
                    if (Main.FSMAgent?.State?.Script is FSM_Main.State_Game_Construction.State_SelectBuilding)
                    {
                        Game.Construction.RotateSelectedBuilding();
                        return;
                    }

                    if (Main.FSMAgent?.State?.Script is FSM_Main.State_Game_Construction.State_Build)
                    {
                        Game.Construction.Build_Rotate();
                        return;
                    }

                    // With the mouse off the terrain there is no coordinate, so nothing happens,
                    // and the break leaves isInterested true.
                    if (!Game.MouseCoord.HasValue) break;

                    var building = Main.Terrain.Data.GetBuilding(Game.MouseCoord.Value).Component;
                    // Unity's overloaded bool conversion also treats a destroyed component as
                    // absent, so an empty tile and a removed building both stop here.
                    if (!building) break;

                    building.TryRotate();
                    return;
                }
                case "UI_ToggleCraftTable":
                    if (!canOperate) break;
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Btn_CraftTable);
                    return;
                case "UI_ToggleBackpack":
                    if (!canOperate) break;
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Button_Backpack);
                    return;
                case "UI_ToggleSystemPlugin":
                    if (!canOperate) break;
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Button_SystemPlugin);
                    return;
                case "UI_ToggleAttackInfo":
                    // Unlike the other panel toggles, attack info needs no canOperate, so it can
                    // be toggled during battle.
                    FairyGUIExt.SimulateClick(UIView_Game.m_Btn_AttackInfo);
                    return;
                case "UI_ToggleMonsterInfo":
                    if (!canOperate) break;
                    FairyGUIExt.SimulateClick(UIView_Game.m_Button_MonsterInfo);
                    return;
                case "UI_ToggleDrawCard":
                    if (!canOperate) break;
                    // Works as a toggle: if the draw panel is open, its close button is clicked;
                    // otherwise the draw-card button is clicked to open it.
                    if (UIView_Game_Construction.m_UIPanel_DrawCard.visible)
                    {
                        FairyGUIExt.SimulateClick(UIView_Game_Construction.m_UIPanel_DrawCard.m_Button_Close);
                        return;
                    }
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Btn_DrawCard);
                    return;
                case "UI_StartBattle":
                    if (!canOperate) break;
                    FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Btn_StartBattle);
                    return;
                case "UI_RemoveAllSpawner":
                    if (!canOperate) break;
                    // Calls the construction logic directly instead of simulating a button click.
                    game.Construction.RemoveAllSpawner();
                    return;
                default:
                    isInterested = false;
                    break;
            }
        }

        #endregion


        #region 公共方法

        /// <summary>
        /// Runs once when the component wakes. Fonts and the tooltip URL are set before any package
        /// is added. The packages are added before BindAll, and the sound URLs resolve only after
        /// the main package is loaded.
        /// </summary>
        private void Awake()
        {
            //
            UIConfig.defaultFont = "WenQuanYi Zen Hei";
            // Loads the font asset from the Fonts folder and registers it under the name just set
            // as UIConfig.defaultFont, so text without an explicit font uses it.
            FontManager.RegisterFont(FontManager.GetFont("Fonts/文泉驿正黑"), "WenQuanYi Zen Hei");
            FontManager.RegisterFont(FontManager.GetFont("Fonts/WenQuanYi Bitmap Song"), "WenQuanYi Bitmap Song");
            UIConfig.tooltipsWin = URL_Prefix + PackageName_Main + "/Tooltip";
            //
            package_Main = UIPackage.AddPackage("UI/UIPackage_Main");
            package_Character = UIPackage.AddPackage("UI/Character");
            // BindAll must come before any CreateInstance call so that the generated UI_* classes
            // are used for the package components.
            UIPackage_MainBinder.BindAll();
            //
            ButtonPressed = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_ButtonPressed);
            ButtonDown = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_ButtonDown);
            ButtonUp = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_ButtonUp);
            FlipCard = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_FlipCard);
            PlaceTurret = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_PlaceTurret);
            RemoveTurret = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_RemoveTurret);
            MainMenuRollOverClip = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_MainMenuRollOver);
            FlyMonsterDebutClip = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_FlyMonsterDebut);
            RewardSettlementClip = (NAudioClip)UIPackage.GetItemAssetByURL(Sound_RewardSettlement);
            //
            UI_Label_DialogueEntry.alpha = 0f;
        }

        /// <summary>
        /// Per-frame work: advances the floating damage numbers and refreshes the cursor texture
        /// from the current mouse state.
        /// </summary>
        private void Update()
        {
            {
                UI_Label_DamageNumber.Update();
                Update_Cursor();
            }

        }

        /// <summary>
        /// Disposes the five cached views and nulls their fields, so the lazy properties build new
        /// ones that pick up the string source set just before. Popups, the dialogue label and the
        /// image panel keep their instances.
        /// </summary>
        void DisposeView()
        {
            uiView_mainMenu?.Dispose();
            uiView_game?.Dispose();
            uiView_game_construction?.Dispose();
            uiView_game_battle?.Dispose();
            uiView_GameSetting?.Dispose();

            uiView_mainMenu = null;
            uiView_game = null;
            uiView_game_construction = null;
            uiView_game_battle = null;
            uiView_GameSetting = null;
        }

        public void InitGameSetting()
        {
            // UI sound volume is half the saved effects volume; for example, volume_sfx 0.8 sets
            // GRoot's soundVolume to 0.4.
            GRoot.inst.soundVolume = SaveCenter.MetaData.volume_sfx / 2f;

            // Builds the language table from every LanguageSetting that has a GUI_Text asset,
            // keyed by SettingName, and skips settings without one. ToDictionary throws if two
            // settings share a SettingName.
            languageKey_GUIText_Dict = SettingCenter.GetSettings<LanguageSetting>()
                                                    .Where(languageSetting => languageSetting?.GUI_Text != null)
                                                    .Select(languageSetting => (languageSetting.SettingName, new XML(languageSetting.GUI_Text.text)))
                                                    .ToDictionary(pair => pair.Item1, pair => pair.Item2);

            // The table must exist before this call because SetStringsSource reads it. The setting
            // view is initialized afterwards, with the strings already in place.
            SetStringsSource(Main.Game.LanguageKey);
            UIView_GameSetting.Init();
        }

        public static void ShowDamageNumber(Monster monster, decimal number, DamageNumberType numberType)
        {
            // Static so that damage code can call it without going through Inst; Update advances
            // the same label class every frame.
            UI_Label_DamageNumber.Show(monster, number, numberType);
        }

        /// <summary>
        /// 刷新大部分变量
        /// </summary>
        [UsedImplicitly]
        void RefreshUI()
        {
            // Only the game view is refreshed here.
            UIView_Game.Refresh();
        }

        void OnEscKeyDown()
        {
            // Every open panel in the checks below is closed by simulating a click on its toggle
            // or close button. The checks do not stop at the first match, so two open panels are
            // both closed by one press.
            var didSomething = false;
            //
            if (UIView_Game.is_PanelAttackInfo_Visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game.m_Btn_AttackInfo);
                didSomething = true;
            }
            
            if (UIView_Game.m_UIPanel_MonsterInfo.visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game.m_Button_MonsterInfo);
                didSomething = true;
            }
            
            if (UIView_Game_Construction.is_CraftTable_Visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Btn_CraftTable);
                didSomething = true;
            }
            if (UIView_Game_Construction.m_UIPanel_Building.visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game_Construction.m_UIPanel_Building.m_Button_Close);
                didSomething = true;
            }
            if (UIView_Game_Construction.m_UIPanel_DrawCard.visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game_Construction.m_UIPanel_DrawCard.m_Button_Close);
                didSomething = true;
            }
            if (UIView_Game_Construction.is_Backpack_Visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Button_Backpack);
                didSomething = true;
            }
            if (UIView_Game_Construction.is_SystemPlugin_Visible)
            {
                FairyGUIExt.SimulateClick(UIView_Game_Construction.m_Button_SystemPlugin);
                didSomething = true;
            }
            //
            if (!didSomething)
            {
                // The options button is clicked only when nothing was open. For example, with the
                // backpack open, the first Escape closes it and a second one opens the options.
                FairyGUIExt.SimulateClick(UIView_Game.m_Btn_Option);
            }
            //
        }

        public void ChangeGUIText(string languageKey)
        {
            // An unknown language key, or a call made before InitGameSetting has built the table,
            // leaves the UI unchanged.
            if (languageKey_GUIText_Dict != null
                && languageKey_GUIText_Dict.ContainsKey(languageKey))
            {
                SetStringsSource(languageKey);
                // Asks Unity to release assets that are no longer referenced before the views are
                // rebuilt.
                Resources.UnloadUnusedAssets();

                // Views built with the old strings are disposed, so the FSM exit and re-entry that
                // follow reach the views through the lazy properties, which create them again with
                // the new text.
                DisposeView();
                
                Main.FSMAgent.ExitFSM();
                Main.FSMAgent.EnterFSM();
            }

            
        }

        void SetStringsSource(string key)
        {
            // Does nothing when the key is missing or its XML is null. The dictionary itself must
            // already have been built by InitGameSetting.
            XML stringsSource;
            //
            if (languageKey_GUIText_Dict.TryGetValue(key, out stringsSource)
                && stringsSource != null)
            {
                // ChangeGUIText rebuilds the views after this call, so they are created with the
                // new table.
                UIPackage.SetStringsSource(stringsSource);
            }
        }

        #endregion
        //
        #region GUI Sound

        [UsedImplicitly]
        public void PlaySound_ButtonPressed(float soundVolumeScale = 1f)
        {
            // Volume is the caller's scale times the saved effects volume; scale 0.5 with
            // volume_sfx 0.8 plays at 0.4. The other PlaySound_* methods follow the same rule with
            // their own clip.
            Stage.inst.PlayOneShotSound(ButtonPressed.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }

        public void PlaySound_ButtonDown(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(ButtonDown.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }

        public void PlaySound_ButtonUp(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(ButtonUp.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }

        public void PlaySound_FlipCard(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(FlipCard.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }
        
        
        public void PlaySound_PlaceBuilding(float soundVolumeScale = 1f)
        {
            // PlaySound_PlaceBuilding and PlaySound_RemoveBuilding play the PlaceTurret and
            // RemoveTurret clips respectively.
            Stage.inst.PlayOneShotSound(PlaceTurret.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }
        
        public void PlaySound_RemoveBuilding(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(RemoveTurret.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }
        
        public void PlaySound_MainMenuRollOverClip(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(MainMenuRollOverClip.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }
        
        public void PlaySound_FlyMonsterDebutClip(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(FlyMonsterDebutClip.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }
        
        public void PlaySound_RewardSettlementClip(float soundVolumeScale = 1f)
        {
            Stage.inst.PlayOneShotSound(RewardSettlementClip.nativeClip, soundVolumeScale * SaveCenter.MetaData.volume_sfx);
        }

        //
        #endregion
        //

        #region Support
        private static string Sound_ButtonPressed => URL_Prefix + PackageName_Main + "/按钮A";
        /// <summary>
        /// URLs of sound items inside the main package; Awake reads each one once.
        /// </summary>
        private static string Sound_ButtonDown => URL_Prefix + PackageName_Main + "/变量_建设界面_通用点击";
        private static string Sound_ButtonUp => URL_Prefix + PackageName_Main + "/变量_建设界面_通用返回";
        private static string Sound_FlipCard => URL_Prefix + PackageName_Main + "/翻牌";
        private static string Sound_PlaceTurret => URL_Prefix + PackageName_Main + "/放置塔";
        private static string Sound_RemoveTurret => URL_Prefix + PackageName_Main + "/拆除塔";
        private static string Sound_MainMenuRollOver => URL_Prefix + PackageName_Main + "/变量_主界面_鼠标高亮";
        private static string Sound_FlyMonsterDebut => URL_Prefix + PackageName_Main + "/空中怪";
        private static string Sound_RewardSettlement => URL_Prefix + PackageName_Main + "/变量_奖励结算";
        //
        static Game Game => Main.Game;

        #region 新显示逻辑

        /// <summary>
        /// Each hand check scans every inventory item on each read. The Core, Spawner and Turret
        /// checks look only at Building items and then at their BuildingSetting type, while the
        /// Platform check uses the item category alone.
        /// </summary>
        private static bool hasPlatformCardInHand => Main.Game.Inventory.Items.Any(item => item.Category == Item.Categorys.Platform);
        private static bool hasCoreCardInHand => Main.Game.Inventory.Items.Any(item => item.Category == Item.Categorys.Building && item.BuildingSetting.BuildingType == BuildingSetting.BuildingTypes.Core);
        private static bool hasSpawnerCardInHand => Main.Game.Inventory.Items.Any(item => item.Category == Item.Categorys.Building && item.BuildingSetting.BuildingType == BuildingSetting.BuildingTypes.Spawner);
        private static bool hasTurretCardInHand => Main.Game.Inventory.Items.Any(item => item.Category == Item.Categorys.Building && item.BuildingSetting.BuildingType == BuildingSetting.BuildingTypes.Turret);

        #endregion
        
        
        
        #endregion

        #region 协程

        private System.Collections.IEnumerator WaitForSeconds(float delayTIme, Action onComplete)
        {
            // A realtime wait, so the delay ignores Time.timeScale. The callback runs afterwards,
            // and if the coroutine is stopped first it never runs.
            yield return new WaitForSecondsRealtime(delayTIme);

            onComplete?.Invoke();
        }

        #endregion
        
        #region Config
        /// <summary>
        /// Inspector switches for the Log, LogWarning and LogError wrappers at the end of the
        /// class. All are off by default, which also silences the view-getter traces.
        /// </summary>
        [UsedImplicitly]
        public bool EnableLog = false;
        [UsedImplicitly]
        public bool EnableLogWarning = false;
        [UsedImplicitly]
        public bool EnableLogError = false;
        #endregion



        #region 技能判定
        /// <summary>
        /// Handles of the InvokeDelayEvent coroutines. Entries stay in the list after they finish
        /// and are removed only by CancelAllDelayEvent.
        /// </summary>
        private readonly List<Coroutine> WaitForSeconds_CoroutineList = new List<Coroutine>();


        #region 事件对列技术
        /// <summary>
        /// Timed events waiting to be processed. Cancelled entries stay here marked invalid and are
        /// dropped when ProcessEvent dequeues past them.
        /// </summary>
        private readonly Queue<UIEvent> eventQueue = new Queue<UIEvent>();

        private UIEvent currentUiEvent;

        /// <summary>
        /// Timing record for a queued event. lifeTime grows with each ProcessEvent call; the event
        /// fires once when lifeTime first exceeds delayTime and becomes invalid once it exceeds
        /// delayTime plus sustainTime. For example, a 1 s delay with a 2 s sustain fires just after
        /// 1 s and ends just after 3 s.
        /// </summary>
        private class UIEvent
        {
            /// <summary>
            /// Stored as the base Enum type; its ToString name is the event name sent to the
            /// data-field context.
            /// </summary>
            public Enum fieldEventEnum;

            public float delayTime;
            public float sustainTime;

            public float lifeTime;

            /// <summary>
            /// isValid false marks an event as finished or cancelled, and hasBegin stops it from
            /// firing twice.
            /// </summary>
            public bool isValid;
            public bool hasBegin;

            public bool canBegin => lifeTime > delayTime;
            public bool isFinish => lifeTime > delayTime + sustainTime;
        }

        #endregion


        #region 接口

        /// <summary>
        /// 提交延迟事件，延迟时间到达后触发该事件。
        /// </summary>
        /// <param name="fieldEventEnum"></param>
        /// <param name="delayTime"></param>
        public void InvokeDelayEvent(Enum fieldEventEnum, float? delayTime = null)
        {
            // When no delay is given, GameSetting.UI_HoverTriggerTime is used, and the event name
            // is the enum's ToString. The coroutine handle is kept so that CancelAllDelayEvent can
            // stop it before it fires.
            var waitForSeconds_Coroutine = StartCoroutine(WaitForSeconds(delayTime ?? Main.GameSetting.UI_HoverTriggerTime, () =>
                                                                                                                            {
                                                                                                                                DataFieldContextEX.InvokeEvent(Game.Context, fieldEventEnum.ToString());
                                                                                                                            }));
            WaitForSeconds_CoroutineList.Add(waitForSeconds_Coroutine);
        }
        
        public void InvokeInstantEvent(Enum fieldEventEnum)
        {
            // For the monster-killed event, OnMonsterDie runs before the event is sent, so the
            // battle view's boss bar is updated first.
            if ((Fields.Events_UI)fieldEventEnum == Fields.Events_UI.UI_OnMonsterBeingKilled)
            {
                OnMonsterDie(); //手动设置boss坦克的血条为空
            }
            DataFieldContextEX.InvokeEvent(Game.Context, fieldEventEnum.ToString());
        }

        /// <summary>
        /// 立即执行的事件，返回token
        /// </summary>
        /// <param name="fieldEventEnum"></param>
        /// <param name="sustainTime"></param>
        /// <returns>执行token</returns>
        [UsedImplicitly]
        public int InvokeInstantEvent(Enum fieldEventEnum, float sustainTime)
        {
            //起始事件立即执行，
            DataFieldContextEX.InvokeEvent(Game.Context, fieldEventEnum.ToString());

            // With a delay of 0, canBegin holds on the first ProcessEvent call because lifeTime is
            // already above zero by then. The sustain length comes from
            // GameSetting.UI_DialogueSustainTime.
            UIEvent uiEvent = new UIEvent
                              {
                                  fieldEventEnum = fieldEventEnum,
                                  delayTime = 0f,
                                  sustainTime = Main.GameSetting.UI_DialogueSustainTime,
                                  lifeTime = 0f,
                                  isValid = true
                              };

            eventQueue.Enqueue(uiEvent);
            
            // The returned token is the event object's hash code, which CancelEventWithToken
            // compares against the queued events.
            return uiEvent.GetHashCode();
        }

        /// <summary>
        /// 取消所有延迟事件
        /// </summary>
        public void CancelAllDelayEvent()
        {
            // Stops every stored delay coroutine so none of their events fire afterwards, then
            // empties the list.
            foreach (var coroutine in WaitForSeconds_CoroutineList)
            {
                StopCoroutine(coroutine);
            }

            WaitForSeconds_CoroutineList.Clear();
        }

        #region 立即事件判定逻辑

        /// <summary>
        /// Advances one timed event per call. The ref argument is the caller's current event. When
        /// it is null or no longer valid, queued events are dequeued until a valid one is found or
        /// the queue is empty, which discards cancelled entries.
        /// </summary>
        [UsedImplicitly]
        private void ProcessEvent(ref UIEvent uiEvent)
        {
            while ((uiEvent == null || !uiEvent.isValid) && eventQueue.Count > 0)
            {
                uiEvent = eventQueue.Dequeue();
            }

            if (uiEvent != null && uiEvent.isValid)
            {
                // lifeTime grows by the fixed unscaled step, so it measures seconds only when this
                // runs once per fixed step. For example, with 0.02 s steps, a 3 s sustain ends
                // after about 150 calls.
                uiEvent.lifeTime += Time.fixedUnscaledDeltaTime;

                // hasBegin stops the event from firing again on later calls while it is still
                // within its sustain time.
                if (uiEvent.canBegin && !uiEvent.hasBegin)
                {
                    DataFieldContextEX.InvokeEvent(Game.Context, uiEvent.fieldEventEnum.ToString());
                    uiEvent.hasBegin = true;
                    Debug.Log($"invoke event:{uiEvent.fieldEventEnum}");
                }

                // Once lifeTime passes delay plus sustain, the event is marked invalid, and the
                // next call moves on to the next queued event.
                if (uiEvent.isFinish)
                {
                    uiEvent.isValid = false;
                }
            }
        }


        #region 事件的取消

        /// <summary>
        /// 通过token取消事件
        /// </summary>
        /// <param name="token">invokeEvent的返回值</param>
        [UsedImplicitly]
        public void CancelEventWithToken(int token)
        {
            // Marks every queued event whose hash code equals the token as invalid. An event
            // already taken out of the queue by ProcessEvent is no longer in the queue, so it is
            // not affected.
            eventQueue.Where(uiEvent => uiEvent.GetHashCode() == token)
                      .ForEach(uiEvent =>
                               {
                                   uiEvent.isValid = false;
                               });
        }


        #endregion


        #endregion


        #endregion

        #endregion

        #region 公共方法

        #region 标语

        /// <summary>
        /// Typing effect bound to the dialogue label's text field; DialogueTypingEffect creates it
        /// on first use.
        /// </summary>
        TypingEffect dialogueTypingEffect;

        /// <summary>
        /// lastShowDialogueEntry and timeShowDialogueEntry are written when a dialog is shown and
        /// cleared by Initialize; the time is Time.timeSinceLevelLoad at the moment of showing.
        /// </summary>
        public int lastShowDialogueEntry = 0;
        public float timeShowDialogueEntry = 0f;
        public bool toggleBuildingInfoThumbnail = false;
        /// <summary>
        /// Reported to the data-field system through GetData as UI_HasMouseRollOverDropLevel.
        /// </summary>
        public bool hasMouseRollOverDropLevel = false;
        /// <summary>
        /// Chooses the remove cursor textures in Update_Cursor; Initialize resets it to false.
        /// </summary>
        public bool inRemoveState = false;

        private TypingEffect DialogueTypingEffect
        {
            get { return dialogueTypingEffect ?? (dialogueTypingEffect = new TypingEffect(UI_Label_DialogueEntry.GetTextField())); }
        }

        private UI_Label_DialogueEntry _ui_Label_DialogueEntry;

        /// <summary>
        /// Created once on first use. Awake reads it to set alpha to 0, so the label already exists
        /// and is transparent before the first dialog.
        /// </summary>
        UI_Label_DialogueEntry UI_Label_DialogueEntry => _ui_Label_DialogueEntry ?? (_ui_Label_DialogueEntry = UI_Label_DialogueEntry.CreateInstance());

        private void ShowDialogueEntry(string entryContent, float duration = 0f)
        {
            // Adding a child that GRoot already holds moves it to the top, so each new dialog is
            // drawn in front of views added since the last one.
            GRoot.inst.AddChild(UI_Label_DialogueEntry);

            UI_Label_DialogueEntry.visible = true;
            // Fades to full opacity over 0.2 s; the hide coroutine below fades back to 0 at the
            // same speed.
            UI_Label_DialogueEntry.TweenFade(1f, 0.2f);

            // The title is set before Start so that the typing effect works on the new text. Print
            // then reveals it at the configured interval, or 0.05 when no GameSetting exists.
            UI_Label_DialogueEntry.title = entryContent;
            DialogueTypingEffect.Start();
            // This coroutine runs on FairyGUI's Timers object, not on this component, so
            // StopAllCoroutines in Initialize does not stop the typing.
            Timers.inst.StartCoroutine(DialogueTypingEffect.Print(Main.GameSetting?.UI_DialogueTyingEffectInterval ?? 0.05f));

            //刷新隐藏时间
            if (coroutine_DelayHideDialogueEntry != null)
            {
                // A new dialog cancels the pending fade-out of the previous one, so the hide timer
                // restarts from the newest call.
                StopCoroutine(coroutine_DelayHideDialogueEntry);
            }
            // Durations whose magnitude is under 0.1 s are replaced by
            // GameSetting.UI_DialogueSustainTime, or by 3 s without settings. For example, 0 or
            // 0.05 become the default, while 1.5 is kept.
            duration = Math.Abs(duration) < 0.1f ? Main.GameSetting?.UI_DialogueSustainTime ?? 3f : duration;
            // The fade-out coroutine runs on this component, so StopAllCoroutines in Initialize
            // cancels it as well.
            coroutine_DelayHideDialogueEntry = StartCoroutine(WaitForSeconds(duration, () =>
                                                                                        {
                                                                                            UI_Label_DialogueEntry.TweenFade(0f, 0.2f);
                                                                                        }));
        }

        public void HideDialogueEntry()
        {
            // Hides the label without a fade and also hides any image shown by UI_ShowImage.
            UI_Label_DialogueEntry.Hide();
            HideImage();
        }

        /// <summary>
        /// Handle of the pending fade-out, kept so that the next ShowDialogueEntry can stop it.
        /// </summary>
        private Coroutine coroutine_DelayHideDialogueEntry;
        #endregion

        #region 输入

        /// <summary>
        /// 从background_Equipments选择几个物品
        /// </summary>
        /// <param name="titleKey"></param>
        /// <param name="maxSelectCount"></param>
        public void ShowChooseEquipment_Duplicate(string titleKey, int maxSelectCount)
        {
            // The backpack tooltip and selection are cleared first; then a command object built
            // from the title key and selection limit is executed.
            UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
            
            CMD_DuplicateEquipment.New(titleKey, maxSelectCount).Execute();
        }
        
        public void ShowChooseEquipment_Remove(string titleKey, int maxSelectCount)
        {
            UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
            
            CMD_RemoveEquipment.New(titleKey, maxSelectCount).Execute();
        }

        /// <summary>
        /// Called every frame from Update. Either mouse button counts as pressed, and the
        /// remove-state flag chooses between the two texture pairs. Vector2.zero puts the hotspot
        /// at the texture's top-left corner.
        /// </summary>
        void Update_Cursor()
        {
            if (inRemoveState)
            {
                if (Input.GetMouseButton(0) || 
                    Input.GetMouseButton(1))
                {
                    Cursor.SetCursor(InternalResources.Tex_CursorRemove_Pressed, Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(InternalResources.Tex_cursorRemove_normal, Vector2.zero, CursorMode.Auto);
                }
            }
            else
            {
                if (Input.GetMouseButton(0) ||
                    Input.GetMouseButton(1))
                {
                    Cursor.SetCursor(InternalResources.Tex_Cursor_Pressed, Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(InternalResources.Tex_Cursor_Normal, Vector2.zero, CursorMode.Auto);
                }
            }
        }

        #endregion
        #region 模态框

        private UI_UIPanel_ConfirmPopup1Option _uiPanelConfirmPopup1Option;
        /// <summary>
        /// Popups are built on first request and then reused; each Show call forwards its title
        /// keys and callbacks unchanged to the panel.
        /// </summary>
        UI_UIPanel_ConfirmPopup1Option UIPanelConfirmPopup1Option => _uiPanelConfirmPopup1Option ?? (_uiPanelConfirmPopup1Option = UI_UIPanel_ConfirmPopup1Option.CreateInstance());

        [UsedImplicitly]
        public void ShowConfirmPopup1Option(string panelTitleKey, string btnTitleKey1, Action action1, Action closeAction = null, bool closeBtnVisible = false)
        {
            UIPanelConfirmPopup1Option.Show(panelTitleKey, btnTitleKey1, action1, closeAction, closeBtnVisible);
        }


        /// <summary>
        /// Public, unlike the other popup properties, so other code can reach the two-option panel;
        /// HideConfirmPopup2Option closes it.
        /// </summary>
        public UI_UIPanel_ConfirmPopup2Option UIPanelConfirmPopup2Option
        {
            get { return _uiPanelConfirmPopup2Option ?? (_uiPanelConfirmPopup2Option = UI_UIPanel_ConfirmPopup2Option.CreateInstance()); }
        }

        private UI_UIPanel_ConfirmPopup2Option _uiPanelConfirmPopup2Option;

        public void ShowConfirmPopup2Option(string titleKey, string yesTitleKey, string noTitleKey, Action yesAction, Action noAction, Action closeAction = null, bool closeBtnVisible = false)
        {
            UIPanelConfirmPopup2Option.Show(titleKey, yesTitleKey, noTitleKey, yesAction, noAction, closeAction, closeBtnVisible);
        }

        public void HideConfirmPopup2Option()
        {
            UIPanelConfirmPopup2Option.Hide();
        }

        private UI_UIPanel_ConfirmPopup3Option _uiPanelConfirmPopup3Option;
        UI_UIPanel_ConfirmPopup3Option UIPanelConfirmPopup3Option => _uiPanelConfirmPopup3Option ?? (_uiPanelConfirmPopup3Option = UI_UIPanel_ConfirmPopup3Option.CreateInstance());

        public void ShowConfirmPopup3Option(string panelTitleKey, string btnTitleKey1, string btnTitleKey2, string btnTitleKey3, Action action1, Action action2, Action action3, Action closeAction = null,
                                            bool closeBtnVisible = false)
        {
            UIPanelConfirmPopup3Option.Show(panelTitleKey, btnTitleKey1, btnTitleKey2, btnTitleKey3, action1, action2, action3, closeAction, closeBtnVisible);
        }

        private UI_UIPanel_LogMessage _uiPanelLogMessage;

        private UI_UIPanel_LogMessage UIPanel_LogMessage => _uiPanelLogMessage ?? (_uiPanelLogMessage = UI_UIPanel_LogMessage.CreateInstance());

        public void ShowLogMessage(string message)
        {
            UIPanel_LogMessage.Show(message);
        }

        [UsedImplicitly]
        public void HideLogMessage()
        {
            UIPanel_LogMessage.Hide();
        }

        /// <summary>
        /// Created lazily like the popups; ShowUI_Panel_ChooseTurret goes through a command object
        /// instead of using this property directly.
        /// </summary>
        public UI_Panel_ChooseTurret UI_Panel_ChooseTurret => _uiPanel_ChooseTurret ?? (_uiPanel_ChooseTurret = UI_Panel_ChooseTurret.CreateInstance());

        private UI_Panel_ChooseTurret _uiPanel_ChooseTurret;

        /// <summary>
        /// 显示某个建筑类型的塔选择面板
        /// </summary>
        /// <param name="panelTitleKey"></param>
        public void ShowUI_Panel_ChooseTurret(string panelTitleKey)
        {
            // The turret choice runs as a command object built from the title key.
            CMD_ChooseTurretCategory.New(panelTitleKey).Execute();
        }

        #endregion
        #region Tooltips

        /// <summary>
        ///
        /// UIConfig.tooltipsWin 要使用的组件
        /// </summary>
        private GObject _tooltipWin;
        //
        public void ShowTooltipsWin(GObject tooltipWin)
        {
            // Any tooltip already shown is removed first. The new one is stored and then placed by
            // a timer callback at the touch position.
            HideTooltips();

            _tooltipWin = tooltipWin;

            // An interval of 0 with a repeat count of 1 runs the callback once, on the next timer
            // update.
            Timers.inst.Add(0, 1, __showTooltipsWin);
        }
        //
        public void ShowTooltipsWin(GObject tooltipWin, Vector2 pos)
        {
            HideTooltips();

            _tooltipWin = tooltipWin;
            
            // Same as the overload above, but the position travels as the timer parameter and
            // overrides the touch position in the callback.
            Timers.inst.Add(0, 1, __showTooltipsWin, pos);
        }
        //
        //
        /// <summary>
        /// 延迟执行以等待_tooltipWin的已知尺寸
        /// </summary>
        /// <param name="param"></param>
        void __showTooltipsWin(object param)
        {
            // If HideTooltips runs before the timer fires, _tooltipWin is null and nothing is
            // shown.
            if (_tooltipWin == null)
            {
                return;
            }

            // The touch position is read when the callback runs, not when the tooltip was
            // requested.
            var pos = Stage.inst.touchPosition;
            //
            if (param is Vector2)
            {
                pos = (Vector2)param;

            }

            // Offset 10 to the right and 20 down from the pointer in stage coordinates, then
            // converted into GRoot's local space.
            float xx = pos.x + 10;
            float yy = pos.y + 20;
            //
            Vector2 vector2 = GRoot.inst.GlobalToLocal(new Vector2(xx, yy));
            xx = vector2.x;
            yy = vector2.y;

            // Flips to the left of the pointer when the tooltip would pass the right edge. For
            // example, GRoot width 1920, x 1860 and tooltip width 200 give 2060 > 1920, so x
            // becomes 1660.
            if (xx + _tooltipWin.width > GRoot.inst.width)
            {
                xx = xx - _tooltipWin.width;
            }

            // Flips above the pointer, one extra pixel up, when the tooltip would pass the bottom
            // edge. For example, height 1080, y 1000 and tooltip height 300 give y 699. A tooltip
            // taller than the space above is clamped to 0.
            if (yy + _tooltipWin.height > GRoot.inst.height)
            {
                yy = yy - _tooltipWin.height - 1;
                if (yy < 0) yy = 0;
            }

            // Rounded to whole pixels before the tooltip is attached to GRoot.
            _tooltipWin.x = Mathf.RoundToInt(xx);
            _tooltipWin.y = Mathf.RoundToInt(yy);
            
            GRoot.inst.AddChild(_tooltipWin);
        }
        //
        public void HideTooltips()
        {
            // Detaches the tooltip only if it still has a parent, then forgets it so a pending
            // show callback finds null.
            if (_tooltipWin != null)
            {
                if (_tooltipWin.parent != null)
                    GRoot.inst.RemoveChild(_tooltipWin);

                _tooltipWin = null;
            }
        }
        #endregion

        #region 图片
        
        UI_Panel_ShowImage Panel_ShowImage => m_Panel_ShowImage ?? (m_Panel_ShowImage = UI_Panel_ShowImage.CreateInstance());
        private UI_Panel_ShowImage m_Panel_ShowImage;
        private Coroutine coroutine_ShowImage;

        /// <summary>
        /// Follows the same add-to-top, show and timed-hide pattern as ShowDialogueEntry, but has
        /// no fade and no default duration. A duration of 0 hides the panel as soon as the
        /// coroutine resumes.
        /// </summary>
        void ShowImage(string imageName, float duration = 0f)
        {
            GRoot.inst.AddChild(Panel_ShowImage);
            Panel_ShowImage.visible = true;
            Panel_ShowImage.icon = URL_Prefix + PackageName_Main + "/" + imageName;

            //刷新隐藏时间
            if (coroutine_ShowImage != null)
            {
                StopCoroutine(coroutine_ShowImage);
            }
            coroutine_ShowImage = StartCoroutine(WaitForSeconds(duration, () =>
                                                                          {
                                                                              Panel_ShowImage.visible = false;
                                                                          }));
        }

        void HideImage()
        {
            Panel_ShowImage.visible = false;
        }

        #endregion
        #region DebugImplement

        /// <summary>
        /// Resets UI state by stopping every coroutine on this component (delay events, dialogue
        /// fade-out, image hide). It makes each tutorial-hidable control visible again, clears
        /// dialogue tracking, restores the global flags to their defaults and plays the
        /// construction view's reset transitions.
        /// </summary>
        public void Initialize()
        {
            //
            {
                //取消所有的delay事件
                CancelAllDelayEvent();
                // StopAllCoroutines stops the delay coroutines too, but only CancelAllDelayEvent,
                // called just before, empties their handle list.
                StopAllCoroutines();
                
                //release UI
                UIView_Game_Construction.m_Btn_Remove.visible = true;
                UIView_Game.m_Btn_AttackInfo.visible = true;
                UIView_Game_Construction.m_UIPanel_CraftTable.visible = true;
                UIView_Game_Construction.m_Bottom_1.visible = true;
                UIView_Game_Construction.m_Bottom_2.visible = true;
                
                UIView_Game_Construction.m_Component_RightCorner.visible = true;
                UIView_Game_Construction.m_Btn_StartBattle.visible = true;
                UIView_Game_Construction.m_Btn_DrawCard.visible = true;
                UIView_Game_Construction.m_Button_SupplyCount.visible = true;
                UIView_Game_Construction.m_Component_GainChip.visible = true;
                UIView_Game_Construction.m_UIPanel_DropLevel.visible = true;
                UIView_Game_Construction.m_Button_SupplyLevel.visible = true;
                UIView_Game_Construction.m_Label_UpgradeSupplyLevelCost.visible = true;
                //取消提示
                HideDialogueEntry();
                // Clears the value reported to scripts as UI_LastShowDialogueEntry.
                lastShowDialogueEntry = 0;
                timeShowDialogueEntry = 0f;
                //全局量
                toggleBtn_UpgradeSupplyLevel = true;
                toggleBtn_StartBattle = true;
                toggleBtn_BuyGround_Tutorial = true;
                toggleBtn_BuyGround_SystemPlugin = true;
                toggleUIPanel_Backpack = true;
                toggleUIPanel_SystemPlugin = true;
                toggleBuildingInfoThumbnail = false;
                inRemoveState = false;
                //子UI
                //backpanel ->
                UIView_Game_Construction.m_Button_Backpack.m_Component_ExclamationMark.visible = false;
                // Clears the backpack selection and runs the system-plugin panel's stage-click
                // handler. It then plays the reset transitions on the view and the right corner
                // before StopAllTransition is called on the view.
                UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
                UIView_Game_Construction.m_UIPanel_SystemPlugin.OnClick_Stage();
                UIView_Game_Construction.m_Transition_Reset.Play();
                UIView_Game_Construction.m_Component_RightCorner.m_Transition_Reset.Play();
                UIView_Game_Construction.StopAllTransition();
                HideImage();
            }
            //
        }
        
        private void OnMonsterDie()
        {
            // Delegates to the Zealot boss bar in the battle view; InvokeInstantEvent calls this
            // for the monster-killed event.
            UIView_Game_Battle.m_BossHPBar_Zealot.OnMonsterDie();
        }

        #endregion

        public void OnBuildingReplace(UPRef<Building> from, UPRef<Building> to)
        {
            // Forwards the old and new building refs to the construction view's building panel
            // through the backing field, so that view must already have been created.
            uiView_game_construction.m_UIPanel_Building.OnBuildingReplace(from, to);
        }

        #endregion
        #region Unlative logs
        /// <summary>
        /// Writes to the Unity console only when the matching Enable flag is set; for example, the
        /// view-getter traces appear only with EnableLog on.
        /// </summary>
        public void Log(object message)
        {
            if (EnableLog)
            {
                Debug.Log(message);
            }
        }
        [UsedImplicitly]
        public void LogWarning(object message)
        {
            if (EnableLogWarning)
            {
                Debug.LogWarning(message);
            }
        }
        
        [UsedImplicitly]
        public void LogError(object message)
        {
            if (EnableLogError)
            {
                Debug.LogError(message);
            }
        }
        #endregion
    }
}
