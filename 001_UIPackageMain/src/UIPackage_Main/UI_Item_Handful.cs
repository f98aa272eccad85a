/*
 * Hand card button for one item. UpdateUI fills its name, description, icon, card type and a stack
 * of up to 20 entries, and caches the name and description. Hovering starts a half-second delayed
 * task that writes the cached texts into the shared enlarged card popup and shows it as a tooltip;
 * rolling out cancels that task and hides tooltips. The stack renderer copies the card's type page
 * into each entry, so the type must be set before the list count changes, as UpdateUI does.
 */
using System;
using BuildingSystem;
using DataSystem;
using Fields;
using FairyGUI;
using FairyGUI.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UISystem;
using Utility.DataSystem;
using Utility.DispatchSystem;

namespace UIPackage_Main
{
    public partial class UI_Item_Handful : GButton
    {
        public Controller m_Controller_CardType;
        public Controller m_Controller_Selected;
        public GList m_GList_ItemStack;
        public GTextField m_Label_Name;
        public GTextField m_Label_Desc;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1t0pl9in";

        public static UI_Item_Handful CreateInstance()
        {
            return (UI_Item_Handful)UIPackage.CreateObject("UIPackage_Main", "Item_Handful");
        }
        
        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_CardType = GetControllerAt(1);
            m_Controller_Selected = GetControllerAt(2);
            m_GList_ItemStack = (GList)GetChildAt(0);
            m_Label_Name = (GTextField)GetChildAt(6);
            m_Label_Desc = (GTextField)GetChildAt(7);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);

            OnCreate();
        }

        private void OnCreate()
        {
            onRollOver.Add(OnRollOver);
            onRollOut.Add(OnRollOut);
            m_GList_ItemStack.opaque = false;
            m_GList_ItemStack.itemRenderer = ItemStackRender;
        }

        /// <summary>
        /// Every card resolves the same popup through the UI manager on each access, so all cards
        /// write into one shared window.
        /// </summary>
        private static UI_Item_Handful_Amplify ui_Item_Handful_Amplify => UIManager.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify;

        private void ItemStackRender(int index, GObject gObject)
        {
            if (gObject is UI_Item_Handful_Stack stack)
            {
                stack.m_Controller_CardType.selectedIndex = m_Controller_CardType.selectedIndex;
            }
        }

        [UsedImplicitly]
        System.Threading.Tasks.Task task;

        string name;
        string desc;
        private void OnRollOver()
        {
            // A fresh source is made per hover, so a cancel from an earlier rollout cannot stop
            // this one.
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            task = ShowAmplify_Item_Handful(cancellationTokenSource.Token);
        }

        private void OnRollOut()
        {
            cancellationTokenSource.Cancel();
            GRoot.inst.HideTooltips();
        }

        /// <summary>
        /// Initialized up front so that a rollout arriving before any rollover still has a source
        /// to cancel.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();
        private async System.Threading.Tasks.Task ShowAmplify_Item_Handful(System.Threading.CancellationToken cancellationToken)
        {
            // If a rollout cancels within the half second, the delay ends with a cancellation and
            // the popup is neither filled nor shown.
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(0.5f), cancellationToken);

            ui_Item_Handful_Amplify.m_Label_Name.text = name;
            ui_Item_Handful_Amplify.m_Label_Desc.text = desc;
            GRoot.inst.ShowTooltipsWin(ui_Item_Handful_Amplify);
        }

        public void UpdateUI(Item item)
        {
            // Enabled is reset first so that a card disabled on an earlier call can become usable
            // again; only the ground/platform case turns it off.
            enabled = true;

            switch (item.Category)
            {
                case Item.Categorys.Ground:
                case Item.Categorys.Platform:
                    TextSetting tileGroupText = null;
                    Main.Game.LanguageSetting?.Texts_TileGroup.TryGetValue(item.SettingName, out tileGroupText);
                    m_Label_Name.text = tileGroupText?.ShowName ?? item.SettingName;
                    m_Label_Desc.text = tileGroupText?.Description_Effect ?? item.SettingName + "_Description";

                    enabled = !Main.Game.Context.GetValue(Fields.F_Game.Game_CannotPlaceTileGroup, FieldComponents.Cache).AsBool();

                    break;
                case Item.Categorys.Building:
                    TextSetting buildingText = null;
                    Main.Game.LanguageSetting?.Texts_Building.TryGetValue(item.SettingName, out buildingText);
                    // Core buildings always show the raw setting name, while their description
                    // still uses the localized text when present.
                    if (item.BuildingSetting?.BuildingType == BuildingSetting.BuildingTypes.Core)
                    {
                        m_Label_Name.text = item.SettingName;
                    }
                    else
                    {
                        m_Label_Name.text = buildingText?.ShowName ?? item.SettingName;
                    }
                    m_Label_Desc.text = buildingText?.Description_Effect ?? item.SettingName + "_Description";

                    break;
            }

            // Cached for the hover popup. Categories outside the switch keep whatever labels the
            // card had before.
            name = m_Label_Name.text;
            desc = m_Label_Desc.text;

            // The category's enum value is the page index, so the controller's pages must follow
            // the Categorys order.
            m_Controller_CardType.selectedIndex = (int)item.Category;
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + item.SettingName;
            // The stack count is capped at 20: an item count of 35 shows 20 entries, and 3 shows
            // 3.
            m_GList_ItemStack.numItems = Mathf.Min(item.Count, 20);
        }
    }
}
