/*
 * Creates the illustration entry of the main menu and, during construction, binds its sub-item
 * controller, inner button, difficulty picker and two transitions by package index.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Main-menu entry with the layout of Button_Start; the menu listens to m_Btn_ConcreteItem.
    /// </summary>
    public class UI_Button_Illustration : GButton
    {
        public Controller m_Controller_SubItem;
        public GButton m_Btn_ConcreteItem;
        public UI_MainMenu_SubRightItem m_Label_Difficulty;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1ucls03";

        public static UI_Button_Illustration CreateInstance()
        {
            return (UI_Button_Illustration)UIPackage.CreateObject("UIPackage_Main", "Button_Illustration");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Controller 1 is taken, not controller 0; the indexes here and below must follow the
            // package's order, or a cast throws or the wrong object is bound.
            m_Controller_SubItem = GetControllerAt(1);
            m_Btn_ConcreteItem = (GButton)GetChildAt(1);
            // The shared UI_MainMenu_SubRightItem type brings along the picker's two arrow
            // buttons.
            m_Label_Difficulty = (UI_MainMenu_SubRightItem)GetChildAt(2);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);
        }
    }
}
