/*
 * Binds the AttackInfo scroll bar's bar graph and grip button to children 0 and 1 after the base
 * scroll bar has been built from XML.
 */
namespace UIPackage_Main
{
    public class UI_ScrollBar_AttackInfo : FairyGUI.GScrollBar
    {
        public FairyGUI.GGraph m_bar;
        public FairyGUI.GButton m_grip;
        public const string URL = "ui://oky0ubd1ttxgi5";

        public static UI_ScrollBar_AttackInfo CreateInstance()
        {
            return (UI_ScrollBar_AttackInfo)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "ScrollBar_AttackInfo");
        }

        public UI_ScrollBar_AttackInfo()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            this.m_bar = (FairyGUI.GGraph)this.GetChildAt(0);
            this.m_grip = (FairyGUI.GButton)this.GetChildAt(1);
        }
    }
}
