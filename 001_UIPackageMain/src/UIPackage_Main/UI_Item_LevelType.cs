/*
 * Label with a level-type controller and two images bound from children 0 and 1 after the base XML
 * build, for callers to switch between. CreateInstance loads it by package and item name.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public partial class UI_Item_LevelType : GLabel
    {
        public Controller m_Controller_LevelType;
        public GImage m_GImage_Standard;
        public GImage m_GImage_Elite;
        public const string URL = "ui://oky0ubd1lrge7r";

        public static UI_Item_LevelType CreateInstance()
        {
            return (UI_Item_LevelType)UIPackage.CreateObject("UIPackage_Main", "Item_LevelType");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_LevelType = GetControllerAt(0);
            m_GImage_Standard = (GImage)GetChildAt(0);
            m_GImage_Elite = (GImage)GetChildAt(1);
        }
    }
}
