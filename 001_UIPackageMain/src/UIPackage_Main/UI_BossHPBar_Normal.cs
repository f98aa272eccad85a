using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Layered HP bar of monsters without a panel of their own.
    /// </summary>
    public class UI_BossHPBar_Normal : BossHPBarPanel
    {
        public const string URL = "ui://oky0ubd1ucls18";

        public static UI_BossHPBar_Normal CreateInstance()
        {
            return (UI_BossHPBar_Normal)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Normal");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
        }
    }
}
