/*
 * Single entry in a hand card's item stack list. ConstructFromXML binds controllers 0 and 2
 * (controller 1 is skipped), the label at child 4 and two transitions. The owning card sets
 * m_Controller_CardType whenever the list renders this entry.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public partial class UI_Item_Handful_Stack : GButton
    {
        public Controller m_c_side;
        public Controller m_Controller_CardType;
        public GTextField m_Label_Name;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd111r19il";

        public static UI_Item_Handful_Stack CreateInstance()
        {
            return (UI_Item_Handful_Stack)UIPackage.CreateObject("UIPackage_Main", "Item_Handful_Stack");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_side = GetControllerAt(0);
            m_Controller_CardType = GetControllerAt(2);
            m_Label_Name = (GTextField)GetChildAt(4);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);
        }
    }
}
