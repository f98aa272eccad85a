/*
 * Creates the backpack button and exposes its exclamation-mark child as a public field.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Backpack button; its exclamation mark tells of newly gained equipment.
    /// </summary>
    public class UI_Button_Backpack : GButton
    {
        public UI_Component_ExclamationMark m_Component_ExclamationMark;
        public const string URL = "ui://oky0ubd1ucls15";

        public static UI_Button_Backpack CreateInstance()
        {
            return (UI_Button_Backpack)UIPackage.CreateObject("UIPackage_Main", "Button_Backpack");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The mark is read from child 1, not child 0, and child 0 is not bound; if the package
            // reorders its children, this cast breaks.
            m_Component_ExclamationMark = (UI_Component_ExclamationMark)GetChildAt(1);
        }
    }
}
