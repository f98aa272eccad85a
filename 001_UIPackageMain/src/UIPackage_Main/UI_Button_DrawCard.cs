using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Draw-card button: m_Controller_Notification is 1 once this level's flip is done; t0 plays
    /// when the draw panel opens, t1 when it closes.
    /// </summary>
    public class UI_Button_DrawCard : GButton
    {
        public Controller m_Controller_Notification;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1ucls14";

        public static UI_Button_DrawCard CreateInstance()
        {
            return (UI_Button_DrawCard)UIPackage.CreateObject("UIPackage_Main", "Button_DrawCard");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_Notification = GetControllerAt(1);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);
        }
    }
}
