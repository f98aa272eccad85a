/*
 * The picked side of a pick panel: it lists the battle-preparation entries stored in the player's
 * save data. An entry dropped onto the list is passed to the parent panel to be picked, and
 * right-clicking a row returns its entry to the unpicked side. CanAddToGList compares the rows
 * shown against a limit read from the game context.
 */
namespace UIPackage_Main
{
    using System.Collections.Generic;
    using UnityEngine;

    using FairyGUI;
    using UISystem;
    using Fields;
    using DataSystem;
    using static Main;
    using Utility;
    using static Fields.F_Game;
    using Utility.DataSystem;

    public class UI_UIPanel_CraftTable_Drop : GComponent
    {
        public GList m_list;
        public const string URL = "ui://oky0ubd1iaxu9vd";

        public static UI_UIPanel_CraftTable_Drop CreateInstance()
        {
            return (UI_UIPanel_CraftTable_Drop)UIPackage.CreateObject("UIPackage_Main", "UIPanel_CraftTable_Drop");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            m_list = (GList)GetChildAt(1);

            OnCreate();
        }

        void OnCreate()
        {
            m_list.itemRenderer = Renderer_CraftRecipe;
            m_list.onDrop.Add(OnDropToList);
            m_list.onRightClickItem.Add(OnClick_GListItem);
        }

        /// <summary>
        /// Null when no save data or player data is loaded. The renderer and UpdateUI both allow
        /// for that.
        /// </summary>
        static HashSet<SystemPluginSystem.BattlePreparationEntry> CraftSettingsPicked => SaveCenter.Data?.PlayerData?.BattlePreparationEntry_Picked;

        UI_UIPanel_PickCraftSetting PanelPickCraftSetting => parent as UI_UIPanel_PickCraftSetting;

        /// <summary>
        /// Read from the game context on every access, so a changed limit applies right away.
        /// </summary>
        static int count_CanSelectedBattlePreparationEntry => Main.Game.Context.GetValue(F_Game.Game_Count_CanSelectedBattlePreparationEntry).AsInt();

        /// <summary>
        /// Counts rendered rows, so with a limit of 3 and 3 rows shown, no further entry can be
        /// added.
        /// </summary>
        public bool CanAddToGList => m_list.numChildren < count_CanSelectedBattlePreparationEntry;

        void OnClick_GListItem(EventContext context)
        {
            if (context.data is UI_PickCraftRecipe component)
            {
                // The parent moves the clicked entry back to the unpicked list.
                this.PanelPickCraftSetting.DropToDrag(component.BattlePreparationEntry);
            }
        }

        void OnDropToList(EventContext context)
        {
            if(context.data is UI_PickCraftRecipe component)
            {
                // Only drops that carry a UI_PickCraftRecipe are handled. The entry is picked
                // through the parent panel.
                PanelPickCraftSetting.DragToDrop(component.BattlePreparationEntry);
            }
        }

        void Renderer_CraftRecipe(int index, GObject obj)
        {
            if (obj is UI_PickCraftRecipe component)
            {
                // A row is left as it is when the picked set is null or TryGet gives no entry.
                if(CraftSettingsPicked?.TryGet(index) is SystemPluginSystem.BattlePreparationEntry craftSetting)
                {
                    component.UpdateUI(craftSetting);
                }
            }
        }
    
        public void UpdateUI()
        {
            // Shows no rows when no save data is loaded.
            m_list.numItems = CraftSettingsPicked?.Count ?? 0;
        }
    }
}
