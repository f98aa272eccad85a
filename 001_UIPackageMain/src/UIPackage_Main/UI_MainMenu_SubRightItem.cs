using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Difficulty picker beside a main-menu entry: the title holds {DifficultyLevel}, the arrows
    /// step it (the menu adds their handlers).
    /// </summary>
    public class UI_MainMenu_SubRightItem : GLabel
    {
        public GButton m_Btn_LeftArrow;
        public GButton m_Btn_RightArrow;
        public const string URL = "ui://oky0ubd1ucls05";

        public static UI_MainMenu_SubRightItem CreateInstance()
        {
            return (UI_MainMenu_SubRightItem)UIPackage.CreateObject("UIPackage_Main", "MainMenu_SubRightItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Btn_LeftArrow = (GButton)GetChildAt(1);
            m_Btn_RightArrow = (GButton)GetChildAt(2);
        }
    }
}
