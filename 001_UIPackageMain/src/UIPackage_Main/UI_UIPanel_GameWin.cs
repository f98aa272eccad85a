/*
 * End-of-game result panel. Show pulls the damage statistic and the unlock results for the current
 * mode and difficulty, then fills the text fields, the three unlock lists and the progress bar.
 * The three id sets filled by Show are read back by the list item renderers, so each list's
 * numItems is set only after the sets are assigned. Each rendered item keeps its id in data, and
 * the rollover handlers read that id to fill a tooltip that is built on first use and shown at the
 * pointer. The buttons give up, restart, or raise the difficulty and start a new game through the
 * state machine.
 */
using FairyGUI;
using FairyGUI.Utils;
using System.Collections.Generic;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_GameWin : GComponent
    {
        /// <summary>
        /// Page 0 means nothing was unlocked and page 1 means at least one unlock list has entries;
        /// Show sets it from the three set counts.
        /// </summary>
        public Controller m_Controller_UnlockProgress;
        public GTextField m_TextField_Damage;
        public GTextField m_TextField_UnlockDifficulty;
        public GTextField m_TextField_PassDifficulty;
        public GTextField m_TextField_UnlockFunction;
        public UI_ProgressBar_MonsterHPUnlock m_ProgressBar_MonsterHPUnlock;
        public GButton m_Btn_MainMenu;
        public GButton m_Btn_Restart;
        public GButton m_Btn_EnterNextDifficulty;
        public GList m_GList_Item_EquipmentUnlock;
        public GList m_GList_Item_SystemPluginUnlock;
        public GList m_GList_Item_BattlePreparationUnlock;
        public Transition m_Transition_Show;
        public Transition m_Transition_Hide;
        public const string URL = "ui://oky0ubd1ulcn9o8";

        /// <summary>
        /// These stay null until Show assigns them through out parameters. The renderers index into
        /// them, and the counts treat null as zero.
        /// </summary>
        private HashSet<string> unlockedEquipmentHashSet;
        private HashSet<string> unlockedSystemPluginHashSet;
        private HashSet<string> unlockedBattlePreparationHashSet;

        public static UI_UIPanel_GameWin CreateInstance()
        {
            return (UI_UIPanel_GameWin) UIPackage.CreateObject("UIPackage_Main", "UIPanel_GameWin");
        }

        public UI_UIPanel_GameWin()
        {
        }

        /// <summary>
        /// Children are bound by fixed position in the package layout, so these indices must follow
        /// the component's child order. OnCreate runs last because it needs the bound lists and
        /// buttons.
        /// </summary>
        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_UnlockProgress = GetControllerAt(0);
            m_TextField_Damage = (GTextField)GetChildAt(0);
            m_TextField_UnlockDifficulty = (GTextField)GetChildAt(3);
            m_TextField_PassDifficulty = (GTextField)GetChildAt(4);
            m_TextField_UnlockFunction = (GTextField)GetChildAt(6);
            m_ProgressBar_MonsterHPUnlock =
                (UI_ProgressBar_MonsterHPUnlock)GetChildAt(7);
            m_Btn_MainMenu = (GButton)GetChildAt(8);
            m_Btn_Restart = (GButton)GetChildAt(9);
            m_Btn_EnterNextDifficulty = (GButton)GetChildAt(10);
            m_GList_Item_EquipmentUnlock = (GList)GetChildAt(13);
            m_GList_Item_SystemPluginUnlock = (GList)GetChildAt(14);
            m_GList_Item_BattlePreparationUnlock = (GList)GetChildAt(15);
            m_Transition_Show = GetTransitionAt(0);
            m_Transition_Hide = GetTransitionAt(1);
            OnCreate();
        }

        #region CreateFunctions

        /// <summary>
        /// Runs once per construction, so renderers and click handlers are registered a single
        /// time.
        /// </summary>
        private void OnCreate()
        {
            m_GList_Item_EquipmentUnlock.itemRenderer = ItemRenderer_Item_EquipmentUnlock;
            m_GList_Item_SystemPluginUnlock.itemRenderer = ItemRenderer_Item_SystemPluginUnlock;
            m_GList_Item_BattlePreparationUnlock.itemRenderer =
                ItemRenderer_Item_BattlePreparationUnlock;
            m_Btn_MainMenu.onClick.Add(OnClicked_Btn_MainMenu);
            m_Btn_Restart.onClick.Add(OnClicked_Btn_Restart);
            m_Btn_EnterNextDifficulty.onClick.Add(OnClicked_Btn_EnterNextDifficulty);
        }

        /// <summary>
        /// The icon path is the UI URL prefix, then the main package name, then "/" and the
        /// equipment id; for example, id "Sword" gives prefix + package + "/Sword". With an empty
        /// id the icon is left as it was.
        /// </summary>
        private void ItemRenderer_Item_EquipmentUnlock(int index, GObject item)
        {
            if (item == null) return;

            var packageName = UISystem.UIManager.PackageName_Main;
            var equipmentId = unlockedEquipmentHashSet.TryGet(index);
            if (!string.IsNullOrEmpty(equipmentId))
            {
                item.icon = UISystem.UIManager.URL_Prefix + packageName + "/" + equipmentId;
            }


            // The rollover handler reads this id back from data to fill the tooltip; it may be
            // null.
            item.data = equipmentId;
            
            //HoverShowItemInfoTooltips
            item.onRollOver.Clear();
            // Clear before Add, so an item object rendered again does not pile up duplicate
            // handlers.
            item.onRollOver.Add(OnRollOver_BackpackItem);
            item.onRollOut.Clear();
            item.onRollOut.Add(OnRollOut_BackpackItem);
        }

        /// <summary>
        /// Items of any other type are ignored. The title uses the localized ShowName when there is
        /// one and falls back to the raw plugin id.
        /// </summary>
        private void ItemRenderer_Item_SystemPluginUnlock(int index, GObject item)
        {
            if (item is not UI_Item_SystemPluginUnlock obj)
                return;

            var systemPluginId = unlockedSystemPluginHashSet.TryGet(index);
            if (!string.IsNullOrEmpty(systemPluginId))
            {
                DataSystem.TextSetting textsSetting = null;
                // If LanguageSetting is null or the id has no entry, textsSetting stays null and
                // the title becomes the id.
                Main.Game.LanguageSetting?.Texts_SystemPlugin.TryGetValue(systemPluginId,
                    out textsSetting);
                
                obj.title = !string.IsNullOrEmpty(textsSetting?.ShowName)
                    ? textsSetting.ShowName
                    : systemPluginId;
            }

            obj.data = systemPluginId;

            //HoverShowItemInfoTooltips
            obj.onRollOver.Clear();
            obj.onRollOver.Add(OnRollOver_SystemPlugin);
            obj.onRollOut.Clear();
            obj.onRollOut.Add(OnRollOut_SystemPlugin);
            
        }

        /// <summary>
        /// The id, possibly null, goes straight to the item's own UpdateUI, and data holds it for
        /// the tooltip.
        /// </summary>
        private void ItemRenderer_Item_BattlePreparationUnlock(int index, GObject item)
        {
            if (item is not UI_Item_BattlePreparation obj)
                return;

            var battlePreparationId = unlockedBattlePreparationHashSet.TryGet(index);
            obj.UpdateUI(battlePreparationId);

            obj.data = battlePreparationId;
            //HoverShowItemInfoTooltips
            obj.onRollOver.Clear();
            obj.onRollOver.Add(OnRollOver_BattlePreparation);
            obj.onRollOut.Clear();
            obj.onRollOut.Add(OnRollOut_BattlePreparation);

        }

        #endregion

        #region AnimationTrigger

        #endregion

        #region ButtonTrigger

        /// <summary>
        /// These handlers are static because they only call into the global game object.
        /// </summary>
        private static void OnClicked_Btn_MainMenu()
        {
            Main.Game.GameGiveUp();
        }

        private static void OnClicked_Btn_Restart()
        {
            Main.Game.GameRestart();
        }

        /// <summary>
        /// The difficulty index must be raised before StartGame is signalled, so the new game
        /// starts at the next difficulty.
        /// </summary>
        private static void OnClicked_Btn_EnterNextDifficulty()
        {
            Main.Game.Data.DifficultyIndex += 1;
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartGame, null);
        }

        #endregion

        #region PublicEvent

        /// <summary>
        /// Order of steps: raise the achievement event, hide the dialogue entry, show damage,
        /// compute unlocks, fill lists, set the controller and difficulty text, then the progress
        /// bar.
        /// </summary>
        public void Show()
        {
            visible = true;
            Fields.DataFieldContextEX_EventAction.InvokeEvent(Main.Game.Context,
                Fields.Events_Game.Game_OnUnlockAchievement);

            UISystem.UIManager.Inst.HideDialogueEntry();
            
            // Damage stays 0 when no statistics exist for this mode and difficulty level, and that
            // hides the damage text below.
            var damage = 0M;
            
            if (StatisticsManager.Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex,
                    Main.Game.DifficultyLevel, out var statistics_CurrentDifficulty))
            {
                damage = statistics_CurrentDifficulty.testDamage;
            }

            // Damage is shown only when it is nonzero and the level's category is UnLocker.
            m_TextField_Damage.visible =
                System.Math.Abs(damage) > decimal.Zero &&
                Main.Game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.UnLocker;

            // "f0" drops the decimals, so 1234.6 shows as "1235".
            m_TextField_Damage.text = damage.ToString("f0");

            // A single call yields the previous and current progress, the unlock flags and the
            // three id sets. The sets are written straight into the fields the renderers read.
            StatisticsManager.UnlockByProgressPoint(
                out var lastUnlockProgress, out var currentUnlockProgress,
                out var unlockedByProgressPoint,
                out var unlockedDifficulty,
                out unlockedEquipmentHashSet,
                out unlockedSystemPluginHashSet,
                out unlockedBattlePreparationHashSet,
                out var unlockedSystemPlugin,
                out var unlockedRandomMapObject,
                out var unlockedBattlePreparation,
                out var unlockedBattlePreparationRecipe,
                out var unlockedBattlePreparationChip);

            var unlockedFunction =
                ShowUnlockFunction(unlockedSystemPlugin, unlockedRandomMapObject,
                    unlockedBattlePreparation, unlockedBattlePreparationRecipe,
                    unlockedBattlePreparationChip);
            // The text's "value" variable is filled with the joined names; the field is hidden
            // when the string is empty.
            m_TextField_UnlockFunction.SetVar("value", unlockedFunction).FlushVars();
            m_TextField_UnlockFunction.visible = !string.IsNullOrEmpty(unlockedFunction);
            
            var unlockedEquipmentCount = unlockedEquipmentHashSet?.Count ?? 0;
            var unlockedSystemPluginCount = unlockedSystemPluginHashSet?.Count ?? 0;
            var unlockedBattlePreparationCount = 
                unlockedBattlePreparationHashSet?.Count ?? 0;

            // Setting numItems makes each list render its items through the renderers registered
            // in OnCreate.
            m_GList_Item_EquipmentUnlock.numItems = unlockedEquipmentCount;
            m_GList_Item_SystemPluginUnlock.numItems = unlockedSystemPluginCount;
            m_GList_Item_BattlePreparationUnlock.numItems = unlockedBattlePreparationCount;

            m_Controller_UnlockProgress.selectedIndex = (unlockedEquipmentCount == 0 &&
                                                         unlockedSystemPluginCount == 0 &&
                                                         unlockedBattlePreparationCount == 0)
                ? 0
                : 1;
            
            m_Btn_EnterNextDifficulty.visible = unlockedDifficulty;
            m_TextField_UnlockDifficulty.visible = unlockedDifficulty;
            // The text shows the next level number; for example, DifficultyLevel 3 shows "4".
            m_TextField_UnlockDifficulty.SetVar("count",
            (Main.Game.DifficultyLevel + 1).ToString()).FlushVars();
            
            // Both progress values are cast to float for the bar, along with the flag saying
            // whether the progress point unlocked something.
            m_ProgressBar_MonsterHPUnlock.InitProgressPoint((float)lastUnlockProgress,
                (float)currentUnlockProgress, unlockedByProgressPoint);
        }

        /// <summary>
        /// Only visibility changes; lists and texts keep their last content until the next Show.
        /// </summary>
        public void Hide()
        {
            visible = false;
        }

        #endregion

        #region PrivateEvent_Process

        #endregion

        #region PrivateEvent

        #region OnUI_BackpackItem

        private UI_Tooltip_BackpackItem _tooltip_BackpackItem;
        /// <summary>
        /// Created on the first rollover and reused afterwards.
        /// </summary>
        private UI_Tooltip_BackpackItem Tooltip_BackpackItem => 
            _tooltip_BackpackItem ?? (_tooltip_BackpackItem = 
                UI_Tooltip_BackpackItem.CreateInstance());

        private void OnRollOver_BackpackItem(EventContext context)
        {
            var tooltip = Tooltip_BackpackItem;
            // data holds the id the renderer stored; anything that is not a string is passed as
            // null.
            tooltip.UpdateUI(((GObject)context.sender).data as string);
            UISystem.UIManager.Inst.ShowTooltipsWin(tooltip, Stage.inst.touchPosition);
        }

        private void OnRollOut_BackpackItem(EventContext context)
        {
            UISystem.UIManager.Inst.HideTooltips();
        }

        #endregion
        
        #region OnUI_SystemPlugin

        private UI_Tooltip_SystemPluginItem _tooltip_SystemPluginItem;
        private UI_Tooltip_SystemPluginItem Tooltip_SystemPluginItem => 
            _tooltip_SystemPluginItem ?? (_tooltip_SystemPluginItem = 
                UI_Tooltip_SystemPluginItem.CreateInstance());

        private void OnRollOver_SystemPlugin(EventContext context)
        {
            var systemPluginId = ((GObject)context.sender).data as string;
            // An item with no id shows no tooltip.
            if (systemPluginId == null)
                return;

            var systemPluginSetting =
                Utility.DataSystem.SettingCenter.GetSetting<DataSystem.SystemPluginSetting>(
                    systemPluginId);
            // The current level number is passed with the setting so the tooltip can show
            // level-dependent values.
            var levelNumber = Main.Game.Data.LevelNumber;

            var tooltip = Tooltip_SystemPluginItem;
            tooltip.UpdateUI(systemPluginSetting, levelNumber);
            UISystem.UIManager.Inst.ShowTooltipsWin(tooltip, Stage.inst.touchPosition);
        }

        private void OnRollOut_SystemPlugin(EventContext context)
        {
            UISystem.UIManager.Inst.HideTooltips();
        }

        #endregion

        #region OnUI_BattlePreparationItem

        private UI_Tooltip_BattlePreparation _tooltip_BattlePreparationItem;
        private UI_Tooltip_BattlePreparation Tooltip_BattlePreparationItem => 
            _tooltip_BattlePreparationItem ?? (_tooltip_BattlePreparationItem = 
                UI_Tooltip_BattlePreparation.CreateInstance());

        private void OnRollOver_BattlePreparation(EventContext context)
        {
            var battlePreparationId = ((GObject)context.sender).data as string;
            if (battlePreparationId == null)
                return;


            var tooltip = Tooltip_BattlePreparationItem;
            tooltip.UpdateUI(battlePreparationId);
            UISystem.UIManager.Inst.ShowTooltipsWin(tooltip, Stage.inst.touchPosition);
        }

        private void OnRollOut_BattlePreparation(EventContext context)
        {
            UISystem.UIManager.Inst.HideTooltips();
        }

        #endregion

        #endregion

        #region PrivateFunctions

        #region UIUpdate

        /// <summary>
        /// One builder is reused for every call to ShowUnlockFunction.
        /// </summary>
        private System.Text.StringBuilder _sb;

        public System.Text.StringBuilder Sb => _sb ?? (_sb = new System.Text.StringBuilder());

        /// <summary>
        /// Localized names are joined in a fixed order, each looked up by a UI text key. Every
        /// entry except the chip entry is followed by "; ". For example, plugin and chip set gives
        /// "A; B", while plugin alone gives "A; ".
        /// </summary>
        private string ShowUnlockFunction(
            bool unlockedSystemPlugin,
            bool unlockedRandomMapObject,
            bool unlockedBattlePreparation,
            bool unlockedBattlePreparationRecipe,
            bool unlockedBattlePreparationChip)
        {
            // Going through Sb here ensures _sb exists before the appends below.
            Sb.Clear();
            if (unlockedSystemPlugin)
            {
                var showName = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("启用系统插件");
                _sb.Append(showName);
                _sb.Append("; ");
            }
            if (unlockedRandomMapObject)
            {
                var showName = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("启用随机地图物件");
                _sb.Append(showName);
                _sb.Append("; ");
            }
            if (unlockedBattlePreparation)
            {
                var showName = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("启用战前准备");
                _sb.Append(showName);
                _sb.Append("; ");
            }
            if (unlockedBattlePreparationRecipe)
            {
                var showName = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("启用战前准备配方");
                _sb.Append(showName);
                _sb.Append("; ");
            }
            if (unlockedBattlePreparationChip)
            {
                var showName = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("启用战前准备芯片");
                _sb.Append(showName);
            }
            

            return _sb.ToString();
        }

        #endregion

        #endregion
    }
}
