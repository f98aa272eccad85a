/*
 * Lets the player split battle-preparation entries into picked and unpicked sets before moving on
 * to the next level. Both sets live in the save's player data. They are reached through static
 * properties that yield null when no save or player data exists, so every access is
 * null-conditional. Show first reconciles the sets with the game's current recipe-and-chip setting
 * list. It then refreshes the recipe and chip drag panels from the unpicked set, split by entry
 * type, and refreshes the drop panel. DragToDrop and DropToDrag move one entry between the sets
 * and refresh; Confirm initialises pre-battle data, tries to advance the level and hides the
 * panel.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using SystemPluginSystem;
using UISystem;
using UnityEngine;
using Utility;

namespace UIPackage_Main
{
    using static DataSystem.BuildingCraftSetting;
    
    public class UI_UIPanel_PickCraftSetting : GComponent
    {
        public UI_UIPanel_CraftTable_Drop m_Drop;
        public UI_UIPanel_CraftTable_Drag m_Panel_Recipe;
        public UI_UIPanel_CraftTable_Drag m_Panel_Chip;
        public UI_UIPanel_Building_Upgrade m_BuildingInfo;
        public UI_Tooltip_BattlePreparation m_Tooltip_BattlePreparation;
        public GButton m_Button_SelectAll;
        public GButton m_Button_Reset;
        public GButton m_Button_Confirm;
        public const string URL = "ui://oky0ubd1iaxu9v8";

        public static UI_UIPanel_PickCraftSetting CreateInstance()
        {
            return (UI_UIPanel_PickCraftSetting)UIPackage.CreateObject("UIPackage_Main", "UIPanel_PickCraftSetting");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Children are fetched by position, so each index must match the layout's child order;
            // a child of another type at that position makes the cast throw.
            m_Drop = (UI_UIPanel_CraftTable_Drop)GetChildAt(2);
            m_Panel_Recipe = (UI_UIPanel_CraftTable_Drag)GetChildAt(3);
            m_Panel_Chip = (UI_UIPanel_CraftTable_Drag)GetChildAt(4);
            m_BuildingInfo = (UI_UIPanel_Building_Upgrade)GetChildAt(5);
            m_Tooltip_BattlePreparation = (UI_Tooltip_BattlePreparation)GetChildAt(6);
            m_Button_SelectAll = (GButton)GetChildAt(7);
            m_Button_Reset = (GButton)GetChildAt(8);
            m_Button_Confirm = (GButton)GetChildAt(9);
            // Runs after every child is bound, because OnCreate attaches handlers to the button
            // fields.
            OnCreate();
        }
    
        private void OnCreate()
        {
            m_Button_Reset.onClick.Add(OnClick_Btn_Reset);
            m_Button_Confirm.onClick.Add(OnClick_Btn_Confirm);
        }

        private static HashSet<BattlePreparationEntry> BattlePreparationEntry_UnPicked => SaveCenter.Data?.PlayerData?.BattlePreparationEntry_UnPicked;
        private static HashSet<BattlePreparationEntry> BattlePreparationEntry_Picked => SaveCenter.Data?.PlayerData?.BattlePreparationEntry_Picked;

        private void OnClick_Btn_Reset()
        {
            // Reset reuses Show with forceInit, which empties both sets and refills the unpicked
            // set with one new entry per setting.
            Show(true);
        }

        private void OnClick_Btn_Confirm()
        {
            // Pre-battle data is initialised, then the level advance is attempted; the panel hides
            // whatever TryProceedLevel does, since no result is checked.
            Main.Game.Data.InitPreBattlePreparation();
            Main.Game.TryProceedLevel();
            Hide();
        }

        private void UpdateUI()
        {
            // Both drag panels list only unpicked entries, split by the entry type of each one's
            // setting.
            m_Panel_Recipe.UpdateUI(
                BattlePreparationEntry_UnPicked?.Where(s => s.Setting.EntryType == EntryTypes.Recipe));
            m_Panel_Chip.UpdateUI(BattlePreparationEntry_UnPicked?.Where(s => s.Setting.EntryType ==
                                                                              EntryTypes.Chip));
            m_Drop.UpdateUI();
        }

        public void Show(bool forceInit = false)
        {
            TryInitData(forceInit);
            UpdateUI();
            visible = true;
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.SetVisible(false);
        }

        public void Hide()
        {
            visible = false;
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.SetVisible(true);
        }

        private static void TryInitData(bool forceInit = false)
        {
            var craftSettings = Main.Game.Data.RecipeAndChipSettingList;
            // Only the picked count is compared with the total to decide whether missing settings
            // are added.
            int takenCount = BattlePreparationEntry_Picked?.Count ?? 0;
            int totalCount = craftSettings.Count;
            // A forced init discards all picks, so every setting starts unpicked again.
            if (forceInit)
            {
                BattlePreparationEntry_Picked?.Clear();
                BattlePreparationEntry_UnPicked?.Clear();
                BattlePreparationEntry_UnPicked?.
                    AddRange(craftSettings.Select(s => new BattlePreparationEntry(s)));
            }
            else if (takenCount < totalCount)
            {
                // Adds each setting not wrapped by an entry in either set, comparing settings with
                // !=. Example: 5 settings, 3 picked and 1 unpicked gives one new unpicked entry;
                // with all 5 picked this branch is skipped.
                BattlePreparationEntry_UnPicked?.AddRange(craftSettings
                    .Where(s =>
                        (BattlePreparationEntry_Picked?.All(e => e.Setting != s) ?? true) &&
                        (BattlePreparationEntry_UnPicked?.All(e => e.Setting != s) ?? true))
                    .Select(s => new BattlePreparationEntry(s)));
            }
            // Outside a forced init, entries whose setting is gone from the list are dropped from
            // both sets, so stale save entries do not survive.
            if (!forceInit)
            {
                BattlePreparationEntry_Picked?.RemoveWhere(e => !craftSettings.Contains(e.Setting));
                BattlePreparationEntry_UnPicked?.RemoveWhere(e => !craftSettings.Contains(e.Setting));
            }
        }

        public void DragToDrop(BattlePreparationEntry craftSetting)
        {
            // The move is refused while the drop panel reports it cannot take more, leaving both
            // sets and the UI unchanged.
            if (!m_Drop.CanAddToGList) return;
            if (craftSetting == null) return;
            BattlePreparationEntry_Picked?.Add(craftSetting);
            BattlePreparationEntry_UnPicked?.Remove(craftSetting);
            UpdateUI();
        }
        /// <summary>
        /// Reverse move with no capacity check; the HashSet ignores a duplicate Add, so an entry
        /// that is already unpicked stays single.
        /// </summary>
        public void DropToDrag(BattlePreparationEntry craftSetting)
        {
            BattlePreparationEntry_Picked?.Remove(craftSetting);
            BattlePreparationEntry_UnPicked?.Add(craftSetting);
            UpdateUI();
        }
    }
}
