/*
 * Shows the inventory's system plugins in a list, with tooltips on hover and on click. UpdateUI
 * sets the item count, and the item renderer fills each button from the inventory by index.
 * Clicking an item pins its tooltip so roll-outs leave it showing. A touch on the bare stage, a
 * right-click on an item or the close button hides tooltips, unpins and clears the selection. A
 * stage touch capture is added on creation and removed in Dispose. The tooltip component is
 * created on first use and reused afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_SystemPlugin : GComponent
    {
        public GButton m_Button_Close;
        public GList m_List;
        public const string URL = "ui://oky0ubd1z2mkic";
        private bool isPinned;

        public static UI_UIPanel_SystemPlugin CreateInstance()
        {
            return (UI_UIPanel_SystemPlugin)UIPackage.CreateObject("UIPackage_Main", "UIPanel_SystemPlugin");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Button_Close = (GButton)GetChildAt(1);
            m_List = (GList)GetChildAt(2);
            OnCreate();
        }

        private void OnCreate()
        {
            m_List.itemRenderer = ItemRenderer_SystemPlugin;
            m_List.onClickItem.Add(OnClickItem);
            m_List.onRightClickItem.Add(OnRightClicked_Item);
            m_Button_Close.onClick.Add(OnClicked_Btn_Close);
            Tooltip_SystemPluginItem.onRemovedFromStage.Add((_) => OnRemovedFromStage(_));
            // A capture handler sees touches before child objects handle them; only touches whose
            // initiator is the stage itself reset the panel.
            Stage.inst.onTouchBegin.AddCapture(__stageTouchBegin);
        }

        private static Inventory Inventory => Main.Game.Inventory;
        private UI_Tooltip_SystemPluginItem _tooltip_SystemPluginItem;
        /// <summary>
        /// Created on first access and cached, so every item shares one tooltip instance that is
        /// refilled per item.
        /// </summary>
        private UI_Tooltip_SystemPluginItem Tooltip_SystemPluginItem => _tooltip_SystemPluginItem ?? 
                                                                      (_tooltip_SystemPluginItem = 
                                                                          UI_Tooltip_SystemPluginItem.CreateInstance());

        public override void Dispose()
        {
            base.Dispose();
            Stage.inst.onTouchBegin.RemoveCapture(__stageTouchBegin);
        }

        private void __stageTouchBegin(EventContext context)
        {
            if (context.initiator is Stage)
            {
                OnClick_Stage();
            }
        }

        public void OnClick_Stage()
        {
            SingletonBehaviour<UIManager>.Inst.HideTooltips();
            isPinned = false;
            ClearSelection();
        }

        private void OnRemovedFromStage(EventContext context)
        {
        }

        /// <summary>
        /// Only one item may stay selected; OnClickItem deselects the oldest selection once this
        /// limit is passed.
        /// </summary>
        private int MaxSelectCount { get; } = 1;
        public void UpdateUI()
        {
            m_List.numItems = Inventory.SystemPlugins.Count;
        }

        private void ItemRenderer_SystemPlugin(int index, GObject obj)
        {
            if (obj is UI_Button_SystemPluginItem button)
            {
                button.UpdateUI(Inventory.SystemPlugins.TryGet(index));
                // Even rows use state 0 and odd rows state 1, and the last row is overridden to
                // state 2; with 4 items, indices 0 to 3 get 0, 1, 0 and 2.
                button.m_Controller_OddEven.selectedIndex = index % 2 == 0 ? 0 : 1;
                if (index == m_List.numItems - 1)
                {
                    button.m_Controller_OddEven.selectedIndex = 2;
                }
                // Clearing before adding keeps exactly one handler of each kind when the renderer
                // runs again for the same button.
                button.onRollOver.Clear();
                button.onRollOver.Add(OnRollOver_Item);
                button.onRollOut.Clear();
                button.onRollOut.Add(OnRollOut_Item);
            }
        }

        private readonly List<GButton> SelectedButtons = new List<GButton>();
        private int SelectedCount => SelectedButtons.Count;

        private void OnClickItem(EventContext context)
        {
            if (context.data is GButton gButton)
            {
                if (gButton.selected)
                {
                    SelectedButtons.Add(gButton);
                }
                else
                {
                    SelectedButtons.Remove(gButton);
                }

                // Selecting pins the tooltip so roll-outs do not hide it; deselecting unpins it,
                // though the tip is still refreshed for that button.
                isPinned = gButton.selected;
                ShowTip(gButton);
            }
            // With a maximum of 1, a second selection leaves two tracked buttons, so the first is
            // deselected and dropped; a negative maximum counts as 0.
            if (SelectedCount > Mathf.Max(MaxSelectCount, 0))
            {
                var first = SelectedButtons.First();
                first.selected = false;
                SelectedButtons.Remove(first);
            }
        }

        private void OnRightClicked_Item(EventContext context)
        {
            OnClick_Stage();
            SingletonBehaviour<UIManager>.Inst.PlaySound_ButtonDown(1.0f);
        }

        private void OnRollOver_Item(EventContext context)
        {
            if (isPinned) return;
            ShowTip((GButton)context.sender);
        }

        private void OnRollOut_Item(EventContext context)
        {
            if (isPinned) return;
            SingletonBehaviour<UIManager>.Inst.HideTooltips();
        }

        private void ShowTip(GButton gButton)
        {
            // Buttons without data show nothing; otherwise the shared tooltip gets the plugin's
            // setting and gained-on level before it is shown.
            if (gButton is UI_Button_SystemPluginItem button && button.Data != null)
            {
                Tooltip_SystemPluginItem.UpdateUI(button.Data.Setting, button.Data.LevelNumber_OnGain);
                SingletonBehaviour<UIManager>.Inst.ShowTooltipsWin(Tooltip_SystemPluginItem);
            }
        }
        
        private void ClearSelection()
        {
            m_List.ClearSelection();
            SelectedButtons.Clear();
        }
        
        private void OnClicked_Btn_Close()
        {
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.HideUI_SystemPlugin();
            // Hides the panel through the construction view, then clears the pin, tooltips and
            // selection.
            OnClick_Stage();
        }
    }
}
