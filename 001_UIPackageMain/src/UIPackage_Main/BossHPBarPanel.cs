using System.Linq;
using FairyGUI;
using Fields;
using MonsterSystem;
using StatusSystem;
using UISystem;
using Utility;

namespace UIPackage_Main
{
    /// <summary>
    /// What the boss panels after UI_BossHPBar_DEF share: the first monster of the battle is
    /// latched as the boss and drives the layered bar m_BossHPBar until OnExit.
    /// </summary>
    public abstract class BossHPBarPanel : GComponent
    {
        public UI_BossHPBar m_BossHPBar;

        protected Monster Boss { get; private set; }

        private void FindBoss()
        {
            if (Boss != null)
                return;
            var monsterRef = Main.Game.Battle.Monsters?.FirstOrDefault();
            Boss = monsterRef.HasValue ? (Monster)monsterRef.Value : null;
            if (Boss == null)
                return;
            DataSystem.TextSetting monster_name = null;
            Main.Game.LanguageSetting?.Texts_Monster.TryGetValue(Boss.Setting.SettingName, out monster_name);
            m_BossHPBar.m_TextField_Name.text = monster_name?.ShowName ?? Boss.Setting.SettingName;
            var hpBarCount = Boss.Context
                .GetValue(F_Monster.Monster_HPBarTotalCount, Utility.DataSystem.FieldComponents.Base)
                .AsInt();
            m_BossHPBar.Init(Boss.HP_Max, hpBarCount);
            OnBossFound();
        }

        protected virtual void OnBossFound()
        {
        }

        /// <summary>
        /// The boss's status of that setting name, or null.
        /// </summary>
        protected Status GetBossStatus(string statusName) => Boss?.StatusStorage?.GetStatus(statusName);

        protected static UIManager UIManager => SingletonBehaviour<UIManager>.Inst;

        /// <summary>
        /// Called every frame by the battle view while this panel's boss type is on.
        /// </summary>
        public new virtual void OnUpdate()
        {
            FindBoss();
            if (Boss != null)
                m_BossHPBar.SetValue(Boss.HP);
        }

        public virtual void OnEnter()
        {
            visible = true;
        }

        public virtual void OnExit()
        {
            visible = false;
            Boss = null;
        }
    }
}
