using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Cost of the next supply level; m_Controller_Color is 0 when unaffordable, 1 when affordable.
    /// </summary>
    public class UI_Label_UpgradeSupplyLevelCost : GLabel
    {
        public Controller m_Controller_Color;
        public const string URL = "ui://oky0ubd1ucls13";

        public static UI_Label_UpgradeSupplyLevelCost CreateInstance()
        {
            return (UI_Label_UpgradeSupplyLevelCost)UIPackage.CreateObject("UIPackage_Main", "Label_UpgradeSupplyLevelCost");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_Color = GetControllerAt(0);
        }
    }
}
