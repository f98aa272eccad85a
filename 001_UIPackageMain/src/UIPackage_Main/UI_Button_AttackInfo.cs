using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Opens and closes the attack ranking; the view flips m_Image_BG (scaleY -1 while open).
    /// </summary>
    public class UI_Button_AttackInfo : GButton
    {
        public GImage m_Image_BG;
        public const string URL = "ui://oky0ubd1ucls17";

        public static UI_Button_AttackInfo CreateInstance()
        {
            return (UI_Button_AttackInfo)UIPackage.CreateObject("UIPackage_Main", "Button_AttackInfo");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Image_BG = (GImage)GetChildAt(0);
        }
    }
}
