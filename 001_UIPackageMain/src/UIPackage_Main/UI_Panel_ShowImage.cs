/*
 * Wraps the Panel_ShowImage label from the UIPackage_Main package and, once the base class has
 * built its children from XML, keeps child 0 as the background graph m_Graph_BG.
 */
namespace UIPackage_Main
{
    public class UI_Panel_ShowImage : FairyGUI.GLabel
    {
        public FairyGUI.GGraph m_Graph_BG;
        public const string URL = "ui://oky0ubd1rpvf9u9";

        public static UI_Panel_ShowImage CreateInstance()
        {
            return (UI_Panel_ShowImage)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "Panel_ShowImage");
        }

        public UI_Panel_ShowImage()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Graph_BG = (FairyGUI.GGraph)this.GetChildAt(0);
        }
    }
}
