/*
 * Binds the SupplyInfo progress bar's increase image, decrease image and value text field to
 * children 1 to 3 after the base class builds it; child 0 is left unbound.
 */
namespace UIPackage_Main
{
    public class UI_ProgressBar_SupplyInfo : FairyGUI.GProgressBar
    {
        public FairyGUI.GImage m_Gimage_Increase;
        public FairyGUI.GImage m_Gimage_Decrease;
        public FairyGUI.GTextField m_TextField_Value;
        public const string URL = "ui://oky0ubd1ijcs6q";

        public static UI_ProgressBar_SupplyInfo CreateInstance()
        {
            return (UI_ProgressBar_SupplyInfo)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "ProgressBar_SupplyInfo");
        }

        public UI_ProgressBar_SupplyInfo()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // A change in the layout's child order makes these casts throw or bind the wrong
            // child.
            this.m_Gimage_Increase = (FairyGUI.GImage)this.GetChildAt(1);
            this.m_Gimage_Decrease = (FairyGUI.GImage)this.GetChildAt(2);
            this.m_TextField_Value = (FairyGUI.GTextField)this.GetChildAt(3);
        }
    }
}
