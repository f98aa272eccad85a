/*
 * Draws attack range cells as instanced meshes in blue or orange on the AttackRange layer. The
 * static constructor copies each indicator prefab's mesh, material and local-to-world matrix into
 * a drawer once. DrawRange then turns each range table coordinate into a world position around a
 * center, rotated by an orientation, and gives the drawer a matrix for each cell inside the map.
 */
using Utility;
using UnityEngine;
using Utility.Math;
using Utility.Graphic;
using TerrainSystem;

namespace BuildingSystem
{
	public static class RangeIndicatorManager
	{
		static string layer = "AttackRange";

		static RangeIndicatorManager()
		{
			var inst_blue = InternalResources.RangeIndicator_Blue;
			m_inst_blue = inst_blue.transform.localToWorldMatrix;
			drawer_blue = new MashInstanceDrawer()
			{
				mesh = inst_blue.GetComponent<MeshFilter>().sharedMesh,
				material = inst_blue.GetComponent<Renderer>().sharedMaterial,
				castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
				recieveShadows = false,
				lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off,
				layer = LayerMask.NameToLayer(layer),
			};

			var inst_orange = InternalResources.RangeIndicator_Orange;
			m_inst_orange = inst_orange.transform.localToWorldMatrix;
			drawer_orange = new MashInstanceDrawer()
			{
				mesh = inst_orange.GetComponent<MeshFilter>().sharedMesh,
				material = inst_orange.GetComponent<Renderer>().sharedMaterial,
				castShadows = UnityEngine.Rendering.ShadowCastingMode.Off,
				recieveShadows = false,
				lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off,
				layer = LayerMask.NameToLayer(layer),
			};
		}

		static Vector3 CoordToPosition(Vector2Int coord, Vector3 center, Rotation4 orientation)
		{
			// Example: if the orientation leaves coord (1, 2) unchanged and center is (10, 5, 20),
			// the result is (11, 0, 22); center.y is ignored and y is always 0.
			var _coord = orientation * coord;
			return new Vector3(center.x + _coord.x, 0, center.z + _coord.y);
		}

		static Matrix4x4 m_inst_blue;
		static MashInstanceDrawer drawer_blue;
		static Matrix4x4 m_inst_orange;
		static MashInstanceDrawer drawer_orange;


		static void DrawRange(MashInstanceDrawer drawer, Matrix4x4 m_inst, RangeTable rangeTable, Vector3 center, Rotation4 orientation)
		{
			var terrain = Main.Game.Terrain;
			drawer.Draw(
				rangeTable,
				coord =>
				{
					var pos = CoordToPosition(coord, center, orientation);
					if (terrain.Data.IsInMap(terrain.PositionToCoord(pos)))
						return Matrix4x4.Translate(pos) * m_inst;
					return null;
				}
			);
		}

		public static void DrawRange_Blue(RangeTable rangeTable, Vector3 center, Rotation4 orientation)
		{
			DrawRange(drawer_blue, m_inst_blue, rangeTable, center, orientation);
		}

		public static void DrawRange_Orange(RangeTable rangeTable, Vector3 center, Rotation4 orientation)
		{
			DrawRange(drawer_orange, m_inst_orange, rangeTable, center, orientation);
		}
	}
}
