/*
 * Item component whose only bound part is its first controller, read after the base builds the
 * component from XML. CreateInstance loads it by package and item name.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public partial class UI_Item_DropLevel : GComponent
    {
        public Controller m_c1;
        public const string URL = "ui://oky0ubd1m4jf7m";

        public static UI_Item_DropLevel CreateInstance()
        {
            return (UI_Item_DropLevel)UIPackage.CreateObject("UIPackage_Main", "Item_DropLevel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c1 = GetControllerAt(0);
        }
    }
}
