/*
 * Shows one building's share of battle damage as a name, a damage total, a damage per second and a
 * percentage bar. The caller sets BuildingRef_Damage_tuple to a building reference and that
 * building's damage sum, then calls Refresh, which reads elapsed battle time and total damage from
 * the game state.
 */
using System.Globalization;
using BuildingSystem;
using FairyGUI;
using FairyGUI.Utils;
using Utility.PoolSystem;

namespace UIPackage_Main
{
	public class UI_AttackInfo : GButton
	{
		public GProgressBar m_ProgressBar_AttackInfoNormal;
		public GTextField m_textField_Name;
		public GTextField m_textField_Damage;
		public GTextField m_textField_DPS;
		public GTextField m_textField_Attack;
		public const string URL = "ui://oky0ubd1vaul1b";

		public static UI_AttackInfo CreateInstance()
		{
			return (UI_AttackInfo)UIPackage.CreateObject("UIPackage_Main", "AttackInfo");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_ProgressBar_AttackInfoNormal = (GProgressBar)GetChildAt(1);
			m_textField_Name = (GTextField)GetChildAt(2);
			m_textField_Damage = (GTextField)GetChildAt(3);
			m_textField_DPS = (GTextField)GetChildAt(4);
			m_textField_Attack = (GTextField)GetChildAt(5);
			OnCreate();
		}

		private void OnCreate()
		{
		}

		public (UPRef<Building>, decimal) BuildingRef_Damage_tuple { private get; set; }

		public void Refresh()
		{
			float totalTime = Main.Game.Battle.Time;
			decimal totalDamage = Main.Game.Data.BattleData.TotalDamage + Main.Game.Data.BattleData.TotalAcidDamage;
			decimal damageSum = BuildingRef_Damage_tuple.Item2;
			// If no time has elapsed, the rate is zero and no division happens; for example, 1,200
			// damage over 60 seconds shows 20.
			decimal dps = totalTime > 0 ? damageSum / (decimal)totalTime : 0;

			// An invalid building reference leaves the name blank.
			m_textField_Name.text = BuildingRef_Damage_tuple.Item1.IsValid ? BuildingRef_Damage_tuple.Item1.Component.Setting.SettingName : null;
			m_textField_DPS.text = dps.ToString("n0", CultureInfo.InvariantCulture);
			m_textField_Damage.text = damageSum.ToString("n0", CultureInfo.InvariantCulture);

			// The share is taken against normal plus acid damage and clamped to 0–100; for
			// example, 300 out of 1,200 fills 25.
			var fill = UnityEngine.Mathf.Clamp((float)(totalDamage > 0 ? damageSum / totalDamage * 100 : 0), 0, 100);
			m_ProgressBar_AttackInfoNormal.value = fill;
		}
	}
}
