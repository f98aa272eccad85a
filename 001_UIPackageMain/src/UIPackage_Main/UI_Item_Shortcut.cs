/*
 * Button that shows an action and its key binding in the text fields at children 3 and 4, bound
 * after the base XML build. Callers write both texts; OnCreate runs after binding.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public partial class UI_Item_Shortcut : GButton
    {
        public GTextField m_TextField_Action;
        public GTextField m_TextField_KeyConfig;
        public const string URL = "ui://oky0ubd1nb7t9ug";

        public static UI_Item_Shortcut CreateInstance()
        {
            return (UI_Item_Shortcut)UIPackage.CreateObject("UIPackage_Main", "Item_Shortcut");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_TextField_Action = (GTextField)GetChildAt(3);
            m_TextField_KeyConfig = (GTextField)GetChildAt(4);

            OnCreate();
        }

        private void OnCreate()
        {
            
        }
    }
}
