/*
 * The source side of a pick panel: it lists the battle-preparation entries that are not yet
 * picked. UpdateUI copies the given entries into a local set and sizes the list from it. Each row
 * can be dragged, showing a shared agent, or right-clicked to move its entry to the picked side
 * through the parent panel. The arrow buttons scroll the list by one step.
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

    public class UI_UIPanel_CraftTable_Drag : GComponent
    {
        public GList m_list;
        public GButton m_Btn_UpArrow;
        public GButton m_Btn_DownArrow;
        public const string URL = "ui://oky0ubd1iaxu9vc";

        public static UI_UIPanel_CraftTable_Drag CreateInstance()
        {
            return (UI_UIPanel_CraftTable_Drag)UIPackage.CreateObject("UIPackage_Main", "UIPanel_CraftTable_Drag");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            m_list = (GList)GetChildAt(1);
            m_Btn_UpArrow = (GButton)GetChildAt(2);
            m_Btn_DownArrow = (GButton)GetChildAt(3);

            OnCreate();
        }

        void OnCreate()
        {
            m_list.itemRenderer = Renderer_CraftRecipe;
            m_list.onRightClickItem.Add(OnRightClick_GListItem);

            m_Btn_UpArrow.onClick.Add(OnClick_Btn_UpArrow);
            m_Btn_DownArrow.onClick.Add(OnClick_Btn_DownArrow);
        }

        HashSet<SystemPluginSystem.BattlePreparationEntry> craftSettingsUnPicked;
        /// <summary>
        /// Created on first use. It holds only the entries given in the latest UpdateUI call.
        /// </summary>
        HashSet<SystemPluginSystem.BattlePreparationEntry> CraftSettingsUnPicked => craftSettingsUnPicked ?? (craftSettingsUnPicked = new HashSet<SystemPluginSystem.BattlePreparationEntry>());

        UI_PickCraftRecipe _dragAgent;
        /// <summary>
        /// One drag agent is reused for every drag and created lazily.
        /// </summary>
        UI_PickCraftRecipe _DragAgent => _dragAgent ?? (_dragAgent = UI_PickCraftRecipe.CreateInstance());

        /// <summary>
        /// The right-click handler depends on this panel being a direct child of
        /// UI_UIPanel_PickCraftSetting.
        /// </summary>
        UI_UIPanel_PickCraftSetting PanelPickCraftSetting => parent as UI_UIPanel_PickCraftSetting;

        void OnRightClick_GListItem(EventContext context)
        {
            if (context.data is UI_PickCraftRecipe component)
            {
                // The parent moves the entry from this unpicked list to the picked list.
                this.PanelPickCraftSetting.DragToDrop(component.BattlePreparationEntry);
            }
        }

        void OnClick_Btn_UpArrow()
        {
            m_list.ScrollUp();
        }

        void OnClick_Btn_DownArrow()
        {
            m_list.ScrollDown();
        }

        void OnDragItem(EventContext context)
        {
            if (context.sender is UI_PickCraftRecipe component)
            {
                // The row itself is not dragged. The agent is filled from the row and dragged in
                // its place, with the row as the source.
                context.PreventDefault();
                _DragAgent.UpdateUI(component);
                DragDropManagerExt.inst.StartDrag(_DragAgent, component, (int)context.data, 1);
            }
        }

        void Renderer_CraftRecipe(int index, GObject obj)
        {
            if (obj is UI_PickCraftRecipe component)
            {
                // The row index is looked up in the unpicked set through TryGet.
                component.UpdateUI(CraftSettingsUnPicked.TryGet(index));

                // 拖拽相关.
                component.draggable = true;
                // Rows are reused when the list re-renders, so the old drag handler is cleared
                // before the new one is added, keeping one handler per row.
                component.onDragStart.Clear();
                component.onDragStart.Add(OnDragItem);
            }
        }

        public void UpdateUI(IEnumerable<SystemPluginSystem.BattlePreparationEntry> craftSettings)
        {
            CraftSettingsUnPicked.Clear();
            // Duplicates in the input collapse in the set, so 5 entries with one repeated give 4
            // rows.
            CraftSettingsUnPicked.AddRange(craftSettings);

            m_list.numItems = CraftSettingsUnPicked.Count;
        }
    }
}
