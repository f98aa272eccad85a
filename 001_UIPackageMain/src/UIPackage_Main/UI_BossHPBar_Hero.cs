/*
 * Creates the hero boss's HP bar and, on each update after the base panel's own update, shows each
 * of the three mark images exactly when GetBossStatus finds its matching status.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// HP bar of the hero boss, with a mark for each of its three hero statuses that it holds.
    /// </summary>
    public class UI_BossHPBar_Hero : BossHPBarPanel
    {
        public GImage m_Image_Hero;
        public GImage m_Image_Hero1;
        public GImage m_Image_Hero2;
        public const string URL = "ui://oky0ubd1ucls22";

        public static UI_BossHPBar_Hero CreateInstance()
        {
            return (UI_BossHPBar_Hero)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Hero");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Child 0 becomes the base panel's m_BossHPBar; children 1 to 3 must be images in this
            // order, or the casts throw.
            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
            m_Image_Hero = (GImage)GetChildAt(1);
            m_Image_Hero1 = (GImage)GetChildAt(2);
            m_Image_Hero2 = (GImage)GetChildAt(3);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Visibility is worked out again on every update, so a mark hides as soon as its
            // status is gone.
            m_Image_Hero.visible = GetBossStatus(UIManager.status_C_hero) != null;
            m_Image_Hero1.visible = GetBossStatus(UIManager.status_C_hero1) != null;
            m_Image_Hero2.visible = GetBossStatus(UIManager.status_C_hero2) != null;
        }
    }
}
