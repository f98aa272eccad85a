using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// HP bar of the zealot boss; the boss can be killed outright, and then OnMonsterDie empties
    /// the bar at once and plays the bar's death effect.
    /// </summary>
    public class UI_BossHPBar_Zealot : BossHPBarPanel
    {
        public UI_Item_HPBar_Zealot m_Item_HPBar_Zealot;
        public const string URL = "ui://oky0ubd1ucls21";

        private bool _dead;

        public static UI_BossHPBar_Zealot CreateInstance()
        {
            return (UI_BossHPBar_Zealot)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Zealot");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
            m_Item_HPBar_Zealot = (UI_Item_HPBar_Zealot)GetChildAt(1);
        }

        public override void OnUpdate()
        {
            // Once emptied by hand, the dead boss's leftover HP is not shown again.
            if (!_dead)
                base.OnUpdate();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            _dead = false;
            m_Item_HPBar_Zealot.m_Transition_Reset.Play();
        }

        /// <summary>
        /// Any monster killed in the battle calls this; only a shown bar with its boss found reacts.
        /// </summary>
        public void OnMonsterDie()
        {
            if (!visible || Boss == null || _dead)
                return;
            _dead = true;
            m_BossHPBar.SetValue(0);
            m_Item_HPBar_Zealot.m_Transition_Die.Play();
        }
    }
}
