/*
 * Drives the full attack info panel: a list of turret damage rankings plus a separate acid damage
 * summary showing share, total and damage per second. OnCreate wires the list renderer and the
 * close button. Update sets the list length from the battle data, which makes the list call
 * Renderer_AttackInfo for each row, then recomputes the acid figures. Reset empties the list and
 * the acid display.
 */
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility;
using Utility.PoolSystem;

namespace UIPackage_Main
{
	using static Main;
	public class UI_UIPanel_AttackInfo : FairyGUI.GComponent
	{
		public FairyGUI.GList m_list;
		public FairyGUI.GButton m_Button_Close;
		public UI_AttackInfo_Acid m_AttackInfo_Acid;
		public const string URL = "ui://oky0ubd1vaul1a";

		public static UI_UIPanel_AttackInfo CreateInstance()
		{
			return (UI_UIPanel_AttackInfo)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "UIPanel_AttackInfo");
		}

		public UI_UIPanel_AttackInfo()
		{
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_list = (FairyGUI.GList)this.GetChildAt(1);
			this.m_Button_Close = (FairyGUI.GButton)this.GetChildAt(2);
			this.m_AttackInfo_Acid = (UI_AttackInfo_Acid)this.GetChildAt(3);
			OnCreate();
		}

		private void OnCreate()
		{
			// 1. 列表渲染
			m_list.itemRenderer = Renderer_AttackInfo;

			// 2. 关闭按钮
			m_Button_Close.onClick.Add(() =>
			{
				// Closing goes through the game view, which owns showing and hiding this panel.
				UIManager.Inst.UIView_Game.HidePanel_AttackInfo();
			});
		}

		private void Renderer_AttackInfo(int index, GObject obj)
		{
			// Rows that are not UI_AttackInfo are skipped; each matching row takes the ranked
			// entry at its index and redraws itself.
			if (obj is UI_AttackInfo ui_Item)
			{
				ui_Item.BuildingRef_Damage_tuple = Main.Game.Data.BattleData.TurretDamageRankList.TryGet(index);
				ui_Item.Refresh();
			}
		}

		private decimal TotalDamage { get; set; }

		public void Update()
		{
			// 基本原则：有 Game 就更新
			if (Main.FSMAgent?.State?.Script is FSM_Main.State_Game_Battle || Main.Game.IsLoaded)
			{
				// Setting numItems makes the list call Renderer_AttackInfo for every shown row, so
				// rows refresh on every Update even when the count is unchanged.
				m_list.numItems = Main.Game.Data.BattleData.TurretDamageRankList.Count;

				Update_AcidInfo();
			}
		}

		private void Update_AcidInfo()
		{
			float totalTimeRecord = Main.Game.Data.BattleData.BattleTimeRecord;
			TotalDamage = Main.Game.Data.BattleData.TotalDamage + Main.Game.Data.BattleData.TotalAcidDamage;

			decimal acidDamage = decimal.Ceiling(Main.Game.Data.BattleData.TotalAcidDamage);
			// The time check keeps a zero-length battle from dividing by zero; the total check
			// below does the same for the share. Example: total 300 with acid 75 gives 75 / 300 *
			// 100 = 25, clamped to 0–100.
			var acidDamagePerSec = totalTimeRecord > 0 ? acidDamage / (decimal)totalTimeRecord : decimal.Zero;
			var acidProgress = Mathf.Clamp((float)(TotalDamage > decimal.Zero ? acidDamage / TotalDamage * 100m : decimal.Zero), 0, 100f);

			// 酸伤百分比
			m_AttackInfo_Acid.m_ProgressBar_AttackInfoAcid.value = acidProgress;

			// 酸总伤
			m_AttackInfo_Acid.m_textField_Damage.text = acidDamage > decimal.Zero ? acidDamage.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "";

			// 酸dps
			m_AttackInfo_Acid.m_textField_DPS.text = acidDamagePerSec > decimal.Zero ? acidDamagePerSec.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "";
		}

		/// <summary>
		/// Clears only the acid summary; the list is emptied by Reset.
		/// </summary>
		private void Reset_AcidInfo()
		{
			// 酸伤百分比
			m_AttackInfo_Acid.m_ProgressBar_AttackInfoAcid.value = 0f;

			// 酸总伤
			m_AttackInfo_Acid.m_textField_Damage.text = "";

			// 酸dps
			m_AttackInfo_Acid.m_textField_DPS.text = "";
		}

		/// <summary>
		/// Show and Hide only play the button sounds; the panel's visibility is handled elsewhere.
		/// </summary>
		public void Show()
		{
			UIManager.Inst.PlaySound_ButtonDown();
		}

		public void Hide()
		{
			UIManager.Inst.PlaySound_ButtonUp();
		}

		public void Reset()
		{
			m_list.numItems = 0;

			Reset_AcidInfo();
		}
	}
}
