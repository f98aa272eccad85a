/*
 * Binds a supply info panel's children to typed fields: six supply progress bars, six weight text
 * fields and one list. The code here only captures references to these children and sets no
 * values.
 */
using FairyGUI;

namespace UIPackage_Main
{
    public class UI_UIPanel_SupplyInfo : GComponent
    {
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo1;
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo2;
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo3;
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo4;
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo5;
        public UI_ProgressBar_SupplyInfo m_ProgressBar_SupplyInfo6;
        public GTextField m_TextField_Weight1;
        public GTextField m_TextField_Weight2;
        public GTextField m_TextField_Weight3;
        public GTextField m_TextField_Weight4;
        public GTextField m_TextField_Weight5;
        public GTextField m_TextField_Weight6;
        public GList m_list;
        public const string URL = "ui://oky0ubd1ijcs6o";

        public static UI_UIPanel_SupplyInfo CreateInstance()
        {
            return (UI_UIPanel_SupplyInfo)UIPackage.CreateObject("UIPackage_Main", "UIPanel_SupplyInfo");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Positions 1 to 6 hold the bars and 7 to 12 the weight fields, both numbered in the
            // same order; position 0 is left unbound.
            m_ProgressBar_SupplyInfo1 = (UI_ProgressBar_SupplyInfo)GetChildAt(1);
            m_ProgressBar_SupplyInfo2 = (UI_ProgressBar_SupplyInfo)GetChildAt(2);
            m_ProgressBar_SupplyInfo3 = (UI_ProgressBar_SupplyInfo)GetChildAt(3);
            m_ProgressBar_SupplyInfo4 = (UI_ProgressBar_SupplyInfo)GetChildAt(4);
            m_ProgressBar_SupplyInfo5 = (UI_ProgressBar_SupplyInfo)GetChildAt(5);
            m_ProgressBar_SupplyInfo6 = (UI_ProgressBar_SupplyInfo)GetChildAt(6);
            m_TextField_Weight1 = (GTextField)GetChildAt(7);
            m_TextField_Weight2 = (GTextField)GetChildAt(8);
            m_TextField_Weight3 = (GTextField)GetChildAt(9);
            m_TextField_Weight4 = (GTextField)GetChildAt(10);
            m_TextField_Weight5 = (GTextField)GetChildAt(11);
            m_TextField_Weight6 = (GTextField)GetChildAt(12);
            // The list is the last bound child, at position 13; a child inserted earlier in the
            // layout shifts every index after it and breaks the casts.
            m_list = (GList)GetChildAt(13);
        }
    }
}
