/*
 * Offers system plugin rewards from the construction save data and lets the player pick between a
 * minimum and a maximum number before confirming. Show sets the limits and disables shortcuts and
 * the options button; Hide turns them back on. UpdateUI first runs the construction reward check,
 * then renders one item per reward. Each click toggles a selection, dropping the oldest pick when
 * over the maximum, and then re-evaluates whether Confirm is enabled. Confirm takes each selected
 * plugin by its list index and signals success to the main state machine. Refresh spends one
 * chance, shows the reward view again and re-initialises the plugins.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using JetBrains.Annotations;
using Utility;
using UISystem;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_UIPanel_SystemPluginReward : GComponent
    {
        public GList m_list;
        public GButton m_Button_Close;
        public GButton m_Button_Refresh;
        public GButton m_Button_Confirm;
        public const string URL = "ui://oky0ubd1q1xd85";

        public static UI_UIPanel_SystemPluginReward CreateInstance()
        {
            return (UI_UIPanel_SystemPluginReward)UIPackage.CreateObject("UIPackage_Main", "UIPanel_SystemPluginReward");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_list = (GList)GetChildAt(1);
            m_Button_Close = (GButton)GetChildAt(2);
            m_Button_Refresh = (GButton)GetChildAt(3);
            m_Button_Confirm = (GButton)GetChildAt(4);
            OnCreate();
        }
    
        private void OnCreate()
        {
            m_list.onClickItem.Add(OnClicked_Item);
            m_list.onClickItem.Add(OnClicked_Item);
            m_list.onRightClickItem.Add(OnClicked_Item);
            m_Button_Confirm.onClick.Add(OnClick_BtnConfirm);
            m_Button_Refresh.onClick.Add(OnClick_BtnRefresh);
            m_Button_Close.visible = false;
        }

        private Game_Construction Construction => Main.Game.Construction;
        private Game_Construction.SaveData ConstructionData => Main.Game.Data.ConstructionData;
        private int MaxSelectCount { get; set; }
        private int MinSelectCount { get; set; }
        private int SelectedCount => SelectedButtons.Count;
        private readonly List<GButton> SelectedButtons = new List<GButton>();
        private void OnClick_BtnRefresh(EventContext context)
        {
            // The chance is spent before the view is shown again and the plugins are
            // re-initialised; UpdateUI keeps this button enabled only while chances are above
            // zero.
            Main.Game.Data.SystemPluginRefreshChances--;
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.ShowUI_PluginReward();
            Construction.Plugin_Init();
        }
        private void OnClicked_Item(EventContext context)
        {
            // The selected flag is flipped in code, and SelectedButtons mirrors it in click order,
            // so the first entry is always the oldest pick.
            if (context.data is GButton gButton)
            {
                if (gButton.selected == true)
                {
                    gButton.selected = false;
                    SelectedButtons.Remove(gButton);
                }
                else
                {
                    gButton.selected = true;
                    SelectedButtons.Add(gButton);
                }
            }

            // With a maximum of 3, a fourth pick deselects and drops the earliest one; a negative
            // maximum counts as 0.
            if (SelectedCount > Mathf.Max(MaxSelectCount, 0))
            {
                var first = SelectedButtons.First();
                first.selected = false;
                SelectedButtons.Remove(first);
            }
            EnableBySelectCountLimit();
        }
        private void OnClick_BtnConfirm(EventContext context)
        {
            // Each reward index comes from the button's position among the list's children, and
            // plugins are taken in selection order.
            foreach (var gButton in SelectedButtons)
            {
                int idx = m_list.GetChildIndex(gButton);
                Construction.Plugin_Take(idx);
            }
            Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Success);
        }

        public void UpdateUI()
        {
            Construction.Plugin_CheckHasReward();
            var pluginReward = ConstructionData.PluginRewardList;
            // 展示
            m_list.numItems = pluginReward.Count;
            m_list.ClearSelection();
            for (int i = 0; i < m_list.numItems; i++)
            {
                // Children that are not plugin items, or that have no reward at their index, keep
                // their previous content.
                var typeData = ConstructionData.PluginRewardList.TryGet(i);
                if (m_list.GetChildAt(i) is UI_SystemPlugin systemPlugin && typeData != null)
                {
                    systemPlugin.UpdateUI(typeData);
                }
            }
            // Refresh needs at least one chance left and at least one reward on offer.
            m_Button_Refresh.enabled = Main.Game.Data.SystemPluginRefreshChances > 0 && pluginReward.Count > 0;
        }

        public void Show(int minSelectCount = 0, int maxSelectCount = 3)
        {
            visible = true;
            MinSelectCount = minSelectCount;
            MaxSelectCount = maxSelectCount;
            // Tracking is cleared before Confirm is evaluated, so with a minimum of 0 Confirm
            // starts enabled.
            SelectedButtons.Clear();
            EnableBySelectCountLimit();
            // Shortcuts and the options button stay disabled until Hide turns them back on.
            ShortcutManager.Inst.enableShortcut = false;
            UIManager.Inst.UIView_Game.m_Btn_Option.enabled = false;
        }

        public void Hide()
        {
            visible = false;
            ShortcutManager.Inst.enableShortcut = true;
            UIManager.Inst.UIView_Game.m_Btn_Option.enabled = true;
        }

        [UsedImplicitly]
        private void OnClicked_Btn_Close()
        {
            Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel);
        }
        private void EnableBySelectCountLimit()
        {
            // Both bounds are capped by the item count. Example: with 2 rewards and min = max = 3,
            // Confirm is enabled only when exactly 2 are selected; with no rewards, selecting
            // nothing enables it.
            m_Button_Confirm.enabled = SelectedCount >= Mathf.Min(m_list.numItems, MinSelectCount) &&
                    SelectedCount <= Mathf.Min(m_list.numItems, MaxSelectCount);
        }
    }
}
