/*
 * Binds the HandfulItemPanel scroll bar's parts by child index after the base scroll bar is built:
 * the bar graph at 1, the two arrow buttons at 2 and 3, and the grip at 4. Child 0 is left
 * unbound.
 */
namespace UIPackage_Main
{
    public class UI_ScrollBar_HandfulItemPanel : FairyGUI.GScrollBar
    {
        public FairyGUI.GGraph m_bar;
        public FairyGUI.GButton m_arrow1;
        public FairyGUI.GButton m_arrow2;
        public FairyGUI.GButton m_grip;
        public const string URL = "ui://oky0ubd1ttxghy";

        public static UI_ScrollBar_HandfulItemPanel CreateInstance()
        {
            return (UI_ScrollBar_HandfulItemPanel)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "ScrollBar_HandfulItemPanel");
        }

        public UI_ScrollBar_HandfulItemPanel()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            this.m_bar = (FairyGUI.GGraph)this.GetChildAt(1);
            this.m_arrow1 = (FairyGUI.GButton)this.GetChildAt(2);
            this.m_arrow2 = (FairyGUI.GButton)this.GetChildAt(3);
            this.m_grip = (FairyGUI.GButton)this.GetChildAt(4);
        }
    }
}
