/*
 * Creates the slime boss's HP bar by package and component name and binds its only bar child.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Layered HP bar of the slime boss.
    /// </summary>
    public class UI_BossHPBar_Slime : BossHPBarPanel
    {
        public const string URL = "ui://oky0ubd1ucls19";

        public static UI_BossHPBar_Slime CreateInstance()
        {
            return (UI_BossHPBar_Slime)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Slime");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // The package must keep the bar as child 0, or the cast throws during construction.
            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
        }
    }
}
