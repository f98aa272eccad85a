/*
 * Drives the compact attack info panel: a list of turret damage rankings, each row bound to the
 * ranked entry at its index. Update sets the list length from the battle data, which makes the
 * list call Renderer_AttackInfo for each row, and Reset empties it.
 */
using FairyGUI;
using UnityEngine;
using Utility;
using Utility.PoolSystem;

namespace UIPackage_Main
{
	using static Main;
	public class UI_UIPanel_AttackInfo_Thumbnail : FairyGUI.GComponent
	{
		public FairyGUI.GList m_list;
		public const string URL = "ui://oky0ubd1l5ht9j2";

		public static UI_UIPanel_AttackInfo_Thumbnail CreateInstance()
		{
			return (UI_UIPanel_AttackInfo_Thumbnail)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "UIPanel_AttackInfo_Thumbnail");
		}

		public UI_UIPanel_AttackInfo_Thumbnail()
		{
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_list = (FairyGUI.GList)this.GetChildAt(0);
			OnCreate();
		}

		private void OnCreate()
		{
			// 1. 列表渲染
			m_list.itemRenderer = Renderer_AttackInfo;
		}

		private void Renderer_AttackInfo(int index, GObject obj)
		{
			// Rows of any other type are skipped; each matching row takes its ranked entry, then
			// redraws.
			if (obj is UI_Item_AttackInfo_Thumbnail ui_Item)
			{
				ui_Item.BuildingRef_Damage_tuple = Main.Game.Data.BattleData.TurretDamageRankList.TryGet(index);
				ui_Item.Refresh();
			}
		}

		public void Update()
		{
			// 基本原则：有 Game 就更新
			if (Main.FSMAgent?.State?.Script is FSM_Main.State_Game_Battle || Main.Game.IsLoaded)
			{
				// The row count follows the ranking list, and setting it triggers the renderer for
				// every shown row.
				m_list.numItems = Main.Game.Data.BattleData.TurretDamageRankList.Count;
			}
		}
		public void Reset()
		{
			m_list.numItems = 0;
		}
	}
}
