/*
 * Builds the codex panel hidden and wires the scroll pane's close button to Hide. Show hides all
 * five info panels, refreshes the scroll pane and only then makes the panel visible, so each
 * opening starts with no info panel showing and with current rows. Hide changes only the panel's
 * own visibility and leaves the info panels as they are until the next Show.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// The codex of the main menu: the scroll pane of everything met, and the info panels its rows
    /// show on hover.
    /// </summary>
    public class UI_Panel_Illustration : GComponent
    {
        public UI_ScrollPane_Illustration m_ScrollPane_Illustration;
        public UI_Tooltip_BackpackItem m_EquipmentInfo;
        public UI_Tooltip_SystemPluginItem m_SystemPluginInfo;
        public UI_UIPanel_Building_Upgrade m_BuildingInfo;
        public UI_MonsterInfo m_MonsterInfo;
        public UI_Tooltip_BattlePreparation m_Tooltip_BattlePreparationItem;
        public const string URL = "ui://oky0ubd1ucls06";

        public static UI_Panel_Illustration CreateInstance()
        {
            return (UI_Panel_Illustration)UIPackage.CreateObject("UIPackage_Main", "Panel_Illustration");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children 1 to 6 are bound in package order, and child 0 is not kept; a reordered
            // package breaks these casts.
            m_ScrollPane_Illustration = (UI_ScrollPane_Illustration)GetChildAt(1);
            m_EquipmentInfo = (UI_Tooltip_BackpackItem)GetChildAt(2);
            m_SystemPluginInfo = (UI_Tooltip_SystemPluginItem)GetChildAt(3);
            m_BuildingInfo = (UI_UIPanel_Building_Upgrade)GetChildAt(4);
            m_MonsterInfo = (UI_MonsterInfo)GetChildAt(5);
            m_Tooltip_BattlePreparationItem = (UI_Tooltip_BattlePreparation)GetChildAt(6);
            OnCreate();
        }

        private void OnCreate()
        {
            // The panel starts hidden and stays out of view until Show is called.
            visible = false;
            // The close button is a child of the scroll pane, so the panel reaches it through that
            // component.
            m_ScrollPane_Illustration.m_Button_Close.onClick.Add(Hide);
        }

        public void Show()
        {
            m_EquipmentInfo.visible = false;
            m_SystemPluginInfo.visible = false;
            m_BuildingInfo.visible = false;
            m_MonsterInfo.visible = false;
            m_Tooltip_BattlePreparationItem.visible = false;
            // The rows are refreshed before the panel becomes visible, so it never appears with
            // stale rows.
            m_ScrollPane_Illustration.Refresh();
            visible = true;
        }

        public void Hide()
        {
            // Only visibility is reset here; the next Show hides the info panels again.
            visible = false;
        }
    }
}
