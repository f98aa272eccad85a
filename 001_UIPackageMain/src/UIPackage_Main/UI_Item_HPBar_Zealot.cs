/*
 * Component holding two transitions for callers to play. After the base XML build, transition 0 is
 * bound as m_Transition_Die and transition 1 as m_Transition_Reset. CreateInstance loads it from
 * the main package.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public partial class UI_Item_HPBar_Zealot : GComponent
    {
        public Transition m_Transition_Die;
        public Transition m_Transition_Reset;
        public const string URL = "ui://oky0ubd1rogf9ny";

        public static UI_Item_HPBar_Zealot CreateInstance()
        {
            return (UI_Item_HPBar_Zealot)UIPackage.CreateObject("UIPackage_Main", "Item_HPBar_Zealot");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Transition_Die = GetTransitionAt(0);
            m_Transition_Reset = GetTransitionAt(1);
        }
    }
}
