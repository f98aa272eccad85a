/*
 * Lists building craft recipes in a popup or tooltip. Show stores the recipe set by reference
 * along with a click action, and setting numItems makes the list render each entry through
 * ItemRenderer. A click forwards the clicked recipe to whichever action Show last received; a null
 * action makes clicks do nothing. Two ready-made actions serve the draw-card panel and the
 * building panel.
 */
using DataSystem;
using FairyGUI;
using System;
using System.Collections.Generic;
using UISystem;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_EligibleCraftSettings : GComponent
    {
        public GList m_GList_EligibleCraftSetting;
        public const string URL = "ui://oky0ubd1qzc19vl";

        public static UI_UIPanel_EligibleCraftSettings CreateInstance()
        {
            return (UI_UIPanel_EligibleCraftSettings)UIPackage.CreateObject("UIPackage_Main", "UIPanel_EligibleCraftSettings");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_GList_EligibleCraftSetting = (FairyGUI.GList)GetChildAt(2);

            OnCreate();
        }

        private void OnCreate()
        {
            m_GList_EligibleCraftSetting.itemRenderer = ItemRenderer;
            m_GList_EligibleCraftSetting.onClickItem.Add(OnClickItem);
        }

        private void OnClickItem(EventContext context)
        {
            if (context.data is UI_CraftRecipe uiCraftRecipe)
            {
                _action_OnClickItem?.Invoke(uiCraftRecipe);
            }
        }

        private void ItemRenderer(int index, GObject item)
        {
            if (item is UI_CraftRecipe uiCraftRecipe)
            {
                // Looks the recipe up by its position in the stored set, so the display order
                // follows that set.
                uiCraftRecipe.UpdateUI(_eligibleCraftSettings.TryGet(index));
            }
        }

        private System.Action<UI_CraftRecipe> _action_OnClickItem = null;
        private HashSet<DataSystem.BuildingCraftSetting> _eligibleCraftSettings = null;
        public void Show(HashSet<DataSystem.BuildingCraftSetting> eligibleCraftSettings, System.Action<UI_CraftRecipe> action_OnClickItem)
        {
            // A null set leaves the previous set and click action in place.
            if (eligibleCraftSettings == null)
                return;
            this._eligibleCraftSettings = eligibleCraftSettings;
            this._action_OnClickItem = action_OnClickItem;
            this.m_GList_EligibleCraftSetting.numItems = eligibleCraftSettings.Count;
        }

        /// <summary>
        /// Takes the recipe product's FixedIngredient into the construction, redraws the craft
        /// table and closes the popup. Nothing happens when the recipe has no product.
        /// </summary>
        public void Action_OnClickItem_PanelDrawCard(UI_CraftRecipe uiCraftRecipe)
        {
            var product = uiCraftRecipe.BuildingCraftSetting.Product;
            if (product == null)
                return;
            Main.Game.Construction.Supply_Take(product.FixedIngredient);
            UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
            GRoot.inst.HidePopup();
        }

        /// <summary>
        /// Closes this popup first, then passes the click on by simulating a click on the recipe's
        /// product element.
        /// </summary>
        public void Action_OnClickItem_PanelBuilding(UI_CraftRecipe uiCraftRecipe)
        {
            GRoot.inst.HidePopup(this);
            uiCraftRecipe.m_product.SimulateClick(true, true);
        }
    }
}
