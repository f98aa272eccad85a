/*
 * Panel with one type controller, bound from the layout's first controller when the component is
 * constructed.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public class UI_UIPanel_LevelArrivalNotification : GComponent
    {
        public Controller m_Controller_Type;
        public const string URL = "ui://oky0ubd1vccg9mf";

        public static UI_UIPanel_LevelArrivalNotification CreateInstance()
        {
            return (UI_UIPanel_LevelArrivalNotification) UIPackage.CreateObject("UIPackage_Main", "UIPanel_LevelArrivalNotification");
        }

        public UI_UIPanel_LevelArrivalNotification()
        {
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Callers switch the panel's look through this controller's selected page.
            m_Controller_Type = GetControllerAt(0);
        }
    }
}
