/*
 * Shows a multi-arm boss: a segmented main health bar for the first battle monster, plus up to
 * eight small bars for its minions. OnCreate gathers the first eight per-hand bars into a list and
 * hides them. Each OnUpdate finds the boss if needed and initializes the main bar once. It then
 * sets the boss's HP, hides every minion bar, and shows again only those whose minion at the same
 * position is alive, filled from its HP proportion. OnExit hides the panel and clears the boss, so
 * the next update looks it up afresh.
 */
using System.Collections.Generic;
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
	public class UI_BossHPBar_Hands8 : GComponent
	{
		public GProgressBar m_BossHPBar_PerHand_0;
		public GProgressBar m_BossHPBar_PerHand_1;
		public GProgressBar m_BossHPBar_PerHand_2;
		public GProgressBar m_BossHPBar_PerHand_3;
		public GProgressBar m_BossHPBar_PerHand_4;
		public GProgressBar m_BossHPBar_PerHand_5;
		public GProgressBar m_BossHPBar_PerHand_6;
		public GProgressBar m_BossHPBar_PerHand_7;
		public GProgressBar m_BossHPBar_PerHand_0_2;
		public GProgressBar m_BossHPBar_PerHand_1_2;
		public GProgressBar m_BossHPBar_PerHand_2_2;
		public GProgressBar m_BossHPBar_PerHand_3_2;
		public GProgressBar m_BossHPBar_PerHand_4_2;
		public GProgressBar m_BossHPBar_PerHand_5_2;
		public GProgressBar m_BossHPBar_PerHand_6_2;
		public GProgressBar m_BossHPBar_PerHand_7_2;
		public UI_BossHPBar m_BossHPBar;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1j4kr9td";

		public static UI_BossHPBar_Hands8 CreateInstance()
		{
			return (UI_BossHPBar_Hands8)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Hands8");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// The child indices follow the editor layout, so reordering children there breaks
			// these casts.
			m_BossHPBar_PerHand_0 = (GProgressBar)GetChildAt(7);
			m_BossHPBar_PerHand_1 = (GProgressBar)GetChildAt(8);
			m_BossHPBar_PerHand_2 = (GProgressBar)GetChildAt(9);
			m_BossHPBar_PerHand_3 = (GProgressBar)GetChildAt(10);
			m_BossHPBar_PerHand_4 = (GProgressBar)GetChildAt(11);
			m_BossHPBar_PerHand_5 = (GProgressBar)GetChildAt(12);
			m_BossHPBar_PerHand_6 = (GProgressBar)GetChildAt(13);
			m_BossHPBar_PerHand_7 = (GProgressBar)GetChildAt(14);
			m_BossHPBar_PerHand_0_2 = (GProgressBar)GetChildAt(16);
			m_BossHPBar_PerHand_1_2 = (GProgressBar)GetChildAt(17);
			m_BossHPBar_PerHand_2_2 = (GProgressBar)GetChildAt(18);
			m_BossHPBar_PerHand_3_2 = (GProgressBar)GetChildAt(19);
			m_BossHPBar_PerHand_4_2 = (GProgressBar)GetChildAt(20);
			m_BossHPBar_PerHand_5_2 = (GProgressBar)GetChildAt(21);
			m_BossHPBar_PerHand_6_2 = (GProgressBar)GetChildAt(22);
			m_BossHPBar_PerHand_7_2 = (GProgressBar)GetChildAt(23);
			m_BossHPBar = (UI_BossHPBar)GetChildAt(24);
			m_t0 = GetTransitionAt(0);
			OnCreate();
		}

		private void OnCreate()
		{
			InitChildHPBar();
			HideAllChildHPBar();
		}

		private List<GProgressBar> childHPBar_List;
		/// <summary>
		/// The list is created on first access, so InitChildHPBar needs no prior allocation.
		/// </summary>
		private List<GProgressBar> ChildHPBar_List => childHPBar_List ??= new List<GProgressBar>();

		private void InitChildHPBar()
		{
			// List position i is the bar for minion i in MinionList.
			ChildHPBar_List.Add(m_BossHPBar_PerHand_0);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_1);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_2);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_3);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_4);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_5);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_6);
			ChildHPBar_List.Add(m_BossHPBar_PerHand_7);
		}

		private void HideAllChildHPBar()
		{
			foreach (var hpBar in ChildHPBar_List)
			{
				hpBar.visible = false;
			}
		}

		private void FindBossOrElite()
		{
			if (monsterBossOrElite == null)
			{
				var monsterRef = Game.Battle.Monsters
					?.FirstOrDefault();
				// If no monster exists yet, the field stays null and the search repeats on the
				// next update.
				monsterBossOrElite = monsterRef.HasValue ? (MonsterSystem.Monster)monsterRef.Value : null;
				if (monsterBossOrElite != null)
				{
					//获取怪物名称
					DataSystem.TextSetting monster_name = null;
					Game.LanguageSetting?.Texts_Monster.TryGetValue(monsterBossOrElite.Setting.SettingName,out monster_name);
					// Falls back to the raw setting name when no localized text exists.
					m_BossHPBar.m_TextField_Name.text = monster_name?.ShowName ?? monsterBossOrElite.Setting.SettingName;
					
					//血条多少格
					var hpBarCount = monsterBossOrElite.Context
						.GetValue(F_Monster.Monster_HPBarTotalCount, Utility.DataSystem.FieldComponents.Base)
						.AsInt();

					m_BossHPBar.Init(monsterBossOrElite.HP_Max, hpBarCount);
					// Init runs once per boss, and later updates only set values.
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

				// Hiding every bar first clears bars for minions that died or are gone since the
				// last update.
				HideAllChildHPBar();
				//更新Base怪物血条
				for (var i = 0; i < monsterBossOrElite.MinionList.Count; i++)
				{
					var childMonster = monsterBossOrElite.MinionList.TryGet(i).Component;
					// Minions past the eighth have no bar, so TryGet returns false and they are
					// skipped.
					if(childMonster != null && childMonster.Alive && ChildHPBar_List.TryGet(i, out var gProgressBar))
                    {
						gProgressBar.visible = true;
						// The proportion is scaled by 100; for example, 0.4 sets the bar value to
						// 40.
						gProgressBar.value = (double)childMonster.HP_Proportion * 100;
					}
				}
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
