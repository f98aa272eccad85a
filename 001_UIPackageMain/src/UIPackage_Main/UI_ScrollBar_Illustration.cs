/*
 * Binds the Illustration scroll bar's bar graph and grip button to children 1 and 2 after the base
 * scroll bar is built; child 0 gets no field.
 */
namespace UIPackage_Main
{
    public class UI_ScrollBar_Illustration : FairyGUI.GScrollBar
    {
        public FairyGUI.GGraph m_bar;
        public FairyGUI.GButton m_grip;
        public const string URL = "ui://oky0ubd1c8549ta";

        public static UI_ScrollBar_Illustration CreateInstance()
        {
            return (UI_ScrollBar_Illustration)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "ScrollBar_Illustration");
        }

        public UI_ScrollBar_Illustration()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            this.m_bar = (FairyGUI.GGraph)this.GetChildAt(1);
            this.m_grip = (FairyGUI.GButton)this.GetChildAt(2);
        }
    }
}
