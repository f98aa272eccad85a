/*
 * Creates the higher elite's HP bar by package and component name and binds its single bar child.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Layered HP bar of the elite that flies higher.
    /// </summary>
    public class UI_BossHPBar_Higher : BossHPBarPanel
    {
        public const string URL = "ui://oky0ubd1ucls20";

        public static UI_BossHPBar_Higher CreateInstance()
        {
            return (UI_BossHPBar_Higher)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Higher");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Child 0 must be a UI_BossHPBar, or this cast throws while the component is built.
            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
        }
    }
}
