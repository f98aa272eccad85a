/*
 * Shows red cross markers over terrain cells where placement is refused. A single lazily created
 * marker covers a building coordinate, and a pooled list holds one marker per blocked tile of a
 * tile group, taken from terrain.Data.cannotAddTileCoordList after CanAddTileGroup runs. The
 * Update methods hide the markers whenever the hovered coordinate differs from the last one, and
 * the Show methods place them again. Marker scale follows camera height through
 * CalculateScaleByHeight.
 */
using UnityEngine;
using FairyGUI;
using System.Collections.Generic;
using Utility.PoolSystem;
using System;
using UIPackage_Main;
using UISystem;
using Utility;
using TerrainSystem;

namespace BuildingSystem
{
	public class ConstructionTipManager : SingletonBehaviour<ConstructionTipManager>
	{
		private const float miniScale = 0.1f;
		private const float maxScale = 10f;


		/// <summary>
		/// Starts at (0,0), so a first update at (0,0) is treated as unchanged and hides nothing.
		/// </summary>
		private Vector2Int lastBuildingCoord;

		private UI_Component_RedCrossTip _ui_Component_RedCrossTip;
		private UI_Component_RedCrossTip UI_Component_RedCrossTip { get { return _ui_Component_RedCrossTip ?? (_ui_Component_RedCrossTip = UI_Component_RedCrossTip.CreateInstance()); } }

		public void ShowRedCrossTip(TerrainObject terrain, Vector2Int? buildingCoord, UPRef<Building> UPRef)
		{
			// A null coordinate leaves the marker exactly as it was.
			if (buildingCoord.HasValue)
			{
				if (!terrain.Data.CanAddBuilding(buildingCoord.Value, UPRef, true))
				{
					GRoot.inst.AddChild(UI_Component_RedCrossTip);
					UI_Component_RedCrossTip.position = terrain.GetSurfacePosition(buildingCoord.Value).WorldToUILocalPos();
					UI_Component_RedCrossTip.m_t0.Play();
					UI_Component_RedCrossTip.scale = Vector2.one * CalculateScaleByHeight();
					UI_Component_RedCrossTip.visible = true;
				}
				else
					UI_Component_RedCrossTip.visible = false;
			}
		}

		public void HideRedCrossTip()
		{
			UI_Component_RedCrossTip.visible = false;
		}

		public void UpdateRedCrossTip(Vector2Int? buildingCoord)
		{
			if (buildingCoord.HasValue && buildingCoord.Value != lastBuildingCoord)
			{
				lastBuildingCoord = buildingCoord.Value;
				HideRedCrossTip();
			}
		}




		private readonly List<UI_Component_RedCrossTip> redCrossTipList = new List<UI_Component_RedCrossTip>();
		private static GObjectPool pool;
		Vector2Int lastTileGroupCoord;

		private static GObjectPool Pool { get { return pool ?? (pool = new GObjectPool(Main.Inst.transform)); } }


		public void ShowSeveralRedCrossTip(TerrainObject terrain, Vector2Int? tileGroupCoord, UPRef<TileGroup> UPRef)
		{
			if (tileGroupCoord.HasValue)
			{
				if (!terrain.Data.CanAddTileGroup(tileGroupCoord.Value, UPRef, true))
				{
					// Resizes redCrossTipList to the blocked tile count first, so the loop below
					// pairs marker i with blocked coordinate i.
					PoolLoadBalance(terrain.Data.cannotAddTileCoordList.Count);
					for (int i = 0; i < redCrossTipList.Count; i++)
					{
						var ui = redCrossTipList.TryGet(i);
						var coord = terrain.Data.cannotAddTileCoordList.TryGet(i);
						if (ui != null)
						{
							GRoot.inst.AddChild(ui);
							ui.position = terrain.GetSurfacePosition(coord).WorldToUILocalPos();
							ui.m_t0.Play();
							ui.scale = Vector2.one * CalculateScaleByHeight();
							ui.visible = true;
						}
					}
				}
				else
					HideSeveralRedCrossTip();
			}
		}

		public void HideSeveralRedCrossTip()
		{
			for (int i = 0; i < redCrossTipList.Count; i++)
			{
				var ui = redCrossTipList.TryGet(i);
				if (ui != null)
					ui.visible = false;
			}
		}

		public void UpdateSeveralRedCrossTip(Vector2Int? tileGroupCoord)
		{
			if (tileGroupCoord.HasValue && tileGroupCoord.Value != lastTileGroupCoord)
			{
				lastTileGroupCoord = tileGroupCoord.Value;
				HideSeveralRedCrossTip();
			}
		}


		/// <summary>
		/// 保证pool中对象数量和序列长度正确
		/// </summary>
		/// <param name="cannotAddTileCoordCount"> 目标负载</param>
		private void PoolLoadBalance(int cannotAddTileCoordCount)
		{
			// Example: with 3 markers and 5 blocked tiles, 2 are taken from the pool. With 5
			// markers and 2 tiles, the last 3 are removed, returned to the pool and detached from
			// GRoot. Either way the list ends at the target length.
			bool supply = cannotAddTileCoordCount > redCrossTipList.Count;
			int start = Mathf.Abs(cannotAddTileCoordCount - redCrossTipList.Count);
			for (int i = 0; i < start; i++)
				// 太轻，补仓
				if (supply)
				{
					UI_Component_RedCrossTip ui = Pool.GetObject(UI_Component_RedCrossTip.URL) as UI_Component_RedCrossTip;
					redCrossTipList.Add(ui);
					GRoot.inst.AddChild(ui);
				}
				// 太重，回收
				else
				{
					UI_Component_RedCrossTip ui = redCrossTipList.TryGet(redCrossTipList.Count - 1);
					redCrossTipList.Remove(ui);
					Pool.ReturnObject(ui);
					GRoot.inst.RemoveChild(ui);
				}
		}

		private static float CalculateScaleByHeight()
		{
			// The ratio is 6 divided by camera height, falling back to 1 when the height is within
			// 0.1 of zero or is NaN, then clamped to [0.1, 10]. Height 3 gives 2, height 100 gives
			// 0.06 raised to 0.1, and a negative height gives a negative ratio raised to 0.1.
			float radio = Math.Abs(Main.GameCamera.height) <= miniScale ? 1 : 6 / Main.GameCamera.height;
			if (float.IsNaN(radio))
				radio = 1;
			return Mathf.Clamp(radio, miniScale, maxScale);
		}
	}
}
