/*
 * Wraps the main package's quit button, exposing a sub-item controller, an inner button, a
 * sub-item label and two transitions, which ConstructFromXML looks up by index after the base
 * class has built the component.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_Quit : GButton
    {
        public Controller m_Controller_SubItem;
        public GButton m_Btn_ConcreteItem;
        public UI_MainMenu_SubRightItem m_Label_Difficulty;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1qcmw7p";

        public static UI_Button_Quit CreateInstance()
        {
            return (UI_Button_Quit) UIPackage.CreateObject("UIPackage_Main", "Button_Quit");
        }

        public override void ConstructFromXML(XML xml)
        {
            // Base construction must run first, because it creates the children and controllers
            // that the indexed lookups below read.
            base.ConstructFromXML(xml);

            m_Controller_SubItem = GetControllerAt(1);
            m_Btn_ConcreteItem = (GButton)GetChildAt(1);
            m_Label_Difficulty = (UI_MainMenu_SubRightItem)GetChildAt(2);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);
        }
    }
}
