/*
 * Drives the battle screen's boss health bar, using one of eight bar components chosen by the
 * current monster's MonsterHpBarType. ConstructFromXML binds the bars by child index and calls
 * OnCreate, which hides the view and every bar. OnEnter picks the MonsterSetting from the level
 * data and enters the matching bar. OnUpdate then forwards each frame to that same bar type.
 * OnExit hides the view and calls OnExit on all eight bars.
 */
using System.Linq;
using DataSystem;
using FairyGUI;
using UnityEngine;

namespace UIPackage_Main
{
    /// <summary>
    /// UI_UIView_Game_Battle
    /// </summary>
    public class UI_UIView_Game_Battle : GComponent
    {
        public Controller m_c1;
        public UI_BossHPBar_Normal m_BossHPBar_Normal;
        public UI_BossHPBar_Slime m_BossHPBar_Slime;
        public UI_BossHPBar_Zealot m_BossHPBar_Zealot;
        public UI_BossHPBar_DEF m_BossHPBar_DEF;

        public UI_BossHPBar_Hands8 m_BossHPBar_Hands8;

        public UI_BossHPBar_Hero m_BossHPBar_Hero;
        public UI_BossHPBar_Higher m_BossHPBar_Higher;
        public UI_BossHPBar_Sphere m_BossHPBar_Sphere;

        public const string URL = "ui://oky0ubd1cyfm1";
        /// <summary>
        /// Set only in OnEnter and never cleared, so OnExit leaves it in place. If a level's
        /// MonsterType is neither Single nor Normal, the value from the previous level is kept.
        /// </summary>
        private MonsterSetting monsterSetting;

        public static UI_UIView_Game_Battle CreateInstance()
        {
            return (UI_UIView_Game_Battle)UIPackage.CreateObject("UIPackage_Main", "UIView_Game_Battle");
        }

        public UI_UIView_Game_Battle()
        {
        }

        private void OnCreate()
        {
            GRoot.inst.AddChild(this);
            MakeFullScreen();
            AddRelation(GRoot.inst, RelationType.Size);
            visible = false;
            fairyBatching = true;

            m_BossHPBar_Normal.visible = false;
            m_BossHPBar_Slime.visible = false;
            m_BossHPBar_Zealot.visible = false;
            m_BossHPBar_DEF.visible = false;
            m_BossHPBar_Hands8.visible = false;
            m_BossHPBar_Hero.visible = false;
            m_BossHPBar_Higher.visible = false;
            m_BossHPBar_Sphere.visible = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // The bar type is read again from the stored setting each frame. Enum values with no
            // case do nothing. When no setting was found, a warning with the level and monster
            // settings is logged on every frame.
            if (monsterSetting != null)
                switch (monsterSetting.MonsterHpBarType)
                {
                    case MonsterSetting.MonsterHPBarTypes.Normal:
                        m_BossHPBar_Normal.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Slime:
                        m_BossHPBar_Slime.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Zealot:
                        m_BossHPBar_Zealot.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.DEF:
                        m_BossHPBar_DEF.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Hands8:
                        m_BossHPBar_Hands8.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Hero:
                        m_BossHPBar_Hero.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Higher:
                        m_BossHPBar_Higher.OnUpdate();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Sphere:
                        m_BossHPBar_Sphere.OnUpdate();
                        break;
                }
            else
                Debug.LogWarning(
                    $"LevelSetting:{Main.Game?.Data?.LevelSetting}\t MonsterSetting:{Main.Game?.Data?.LevelSetting?.MonsterSetting}");
        }

        public void OnEnter()
        {
            visible = true;

            // Single levels use their one MonsterSetting. Normal levels use the first entry of
            // MonsterSettings, and an empty list gives null, so no bar is entered and the warning
            // below is logged.
            if (Main.Game.Data.LevelSetting.MonsterType == LevelSetting.MonsterTyps.Single)
                monsterSetting = Main.Game.Data.LevelSetting.MonsterSetting;
            else if (Main.Game.Data.LevelSetting.MonsterType == LevelSetting.MonsterTyps.Normal)
                monsterSetting = Main.Game.Data.LevelSetting.MonsterSettings.FirstOrDefault();

            if (monsterSetting != null)
                switch (monsterSetting.MonsterHpBarType)
                {
                    case MonsterSetting.MonsterHPBarTypes.Normal:
                        m_BossHPBar_Normal.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Slime:
                        m_BossHPBar_Slime.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Zealot:
                        m_BossHPBar_Zealot.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.DEF:
                        m_BossHPBar_DEF.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Hands8:
                        m_BossHPBar_Hands8.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Hero:
                        m_BossHPBar_Hero.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Higher:
                        m_BossHPBar_Higher.OnEnter();
                        break;
                    case MonsterSetting.MonsterHPBarTypes.Sphere:
                        m_BossHPBar_Sphere.OnEnter();
                        break;
                }
            else
                Debug.LogWarning($"monsterSetting:{monsterSetting}");
        }

        public void OnExit()
        {
            visible = false;

            // Every bar receives OnExit regardless of which one was entered, so the view never has
            // to remember the active bar.
            m_BossHPBar_Normal.OnExit();
            m_BossHPBar_Slime.OnExit();
            m_BossHPBar_Zealot.OnExit();
            m_BossHPBar_DEF.OnExit();
            m_BossHPBar_Hands8.OnExit();
            m_BossHPBar_Hero.OnExit();
            m_BossHPBar_Higher.OnExit();
            m_BossHPBar_Sphere.OnExit();
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Bars are bound by child index 0 to 7. Their order must match the package layout, or
            // the casts fail.
            m_c1 = GetControllerAt(0);
            m_BossHPBar_Normal = (UI_BossHPBar_Normal)GetChildAt(0);
            m_BossHPBar_Slime = (UI_BossHPBar_Slime)GetChildAt(1);
            m_BossHPBar_Zealot = (UI_BossHPBar_Zealot)GetChildAt(2);
            m_BossHPBar_DEF = (UI_BossHPBar_DEF)GetChildAt(3);
            m_BossHPBar_Hands8 = (UI_BossHPBar_Hands8)GetChildAt(4);
            m_BossHPBar_Hero = (UI_BossHPBar_Hero)GetChildAt(5);
            m_BossHPBar_Higher = (UI_BossHPBar_Higher)GetChildAt(6);
            m_BossHPBar_Sphere = (UI_BossHPBar_Sphere)GetChildAt(7);
            OnCreate();
        }
    }
}
