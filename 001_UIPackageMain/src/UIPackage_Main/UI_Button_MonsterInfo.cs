/*
 * Binds a button from the main UI package to its exclamation-mark controller, child component and
 * two transitions; CreateInstance builds it from the package and ConstructFromXML fills the
 * fields.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_MonsterInfo : GButton
    {
        public Controller m_Controller_ShowExclamation;
        public UI_Component_ExclamationMark m_Component_ExclamationMark;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1ckkq3j";

        public static UI_Button_MonsterInfo CreateInstance()
        {
            return (UI_Button_MonsterInfo) UIPackage.CreateObject("UIPackage_Main", "Button_MonsterInfo");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Lookups go by position, so the package must keep this order of controllers, children
            // and transitions; a reordered child makes the cast throw.
            m_Controller_ShowExclamation = GetControllerAt(1);
            m_Component_ExclamationMark = (UI_Component_ExclamationMark)GetChildAt(1);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);
        }
    }
}
