/*
 * Shows the first monster of the battle in a segmented boss health bar, plus a defense counter.
 * Each OnUpdate first looks the monster up if none is held, sets its localized name, and
 * initializes the bar with its maximum HP and segment count. It then pushes current HP to the bar
 * and reads a defense status value into the counter. OnExit hides the panel and drops the monster,
 * so the next update searches again.
 */
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using Fields;
using MonsterSystem;
using UISystem;
using Utility;
using Utility.PoolSystem;

namespace UIPackage_Main
{
	using static Main;
	public class UI_BossHPBar_DEF : GComponent
	{
		public UI_BossHPBar m_BossHPBar;
		public GTextField m_TextField_DefenseCount;
		public GGroup m_Group;
		public const string URL = "ui://oky0ubd1j4kr9tl";

		public static UI_BossHPBar_DEF CreateInstance()
		{
			return (UI_BossHPBar_DEF)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_DEF");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_BossHPBar = (UI_BossHPBar)GetChildAt(10);
			m_TextField_DefenseCount = (GTextField)GetChildAt(12);
			m_Group = (GGroup)GetChildAt(13);
			OnCreate();
		}

		private void OnCreate()
		{
		}
		
		private void FindBossOrElite()
		{
			if (monsterBossOrElite == null)
			{
				var monsterRef = Game.Battle.Monsters
					?.FirstOrDefault();
				// If there is no monster, the field stays null and the lookup repeats on the next
				// update.
				monsterBossOrElite = monsterRef.HasValue ? (MonsterSystem.Monster)monsterRef.Value : null;
				if (monsterBossOrElite != null)
				{
					//获取怪物名称
					DataSystem.TextSetting monster_name = null;
					Game.LanguageSetting?.Texts_Monster.TryGetValue(monsterBossOrElite.Setting.SettingName, out monster_name);
					// Falls back to the raw setting name when no localized text exists.
					m_BossHPBar.m_TextField_Name.text = monster_name?.ShowName ?? monsterBossOrElite.Setting.SettingName;

					//血条多少格
					var hpBarCount = monsterBossOrElite.Context
						.GetValue(F_Monster.Monster_HPBarTotalCount, Utility.DataSystem.FieldComponents.Base)
						.AsInt();

					m_BossHPBar.Init(monsterBossOrElite.HP_Max, hpBarCount);
					isHPBarInit = true;
				}
			}
		}

		private MonsterSystem.Monster monsterBossOrElite;

		private bool isHPBarInit;

		public void OnUpdate()
        {
			FindBossOrElite();

			if (isHPBarInit && monsterBossOrElite != null)
			{
				m_BossHPBar.SetValue(monsterBossOrElite.HP);
				var status = monsterBossOrElite.StatusStorage
					?.GetStatus(SingletonBehaviour<UIManager>.Inst.status_DEF);
				// A missing defense status counts as zero, which also hides the counter group.
				var value = status == null
					? 0
					: status.Context.GetValue(F_Status.Status_Value, Utility.DataSystem.FieldComponents.Base).AsInt();
				m_TextField_DefenseCount.SetVar("count", value.ToString()).FlushVars();
				m_Group.visible = value > 0;
			}
		}

		public void OnExit()
        {
			visible = false;
			isHPBarInit = false;
			monsterBossOrElite = null;
        }

		public void OnEnter()
        {
			visible = true;
        }
    }
}
