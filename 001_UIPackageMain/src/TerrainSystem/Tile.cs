/*
 * Represents one pooled terrain tile whose behaviour comes from a serialized setting object. Spawn
 * takes an instance from the pool through the setting's prefab, and SetTileGroup places it inside
 * a tile group. The group's orientation and coordinate mapping then give the tile its world
 * orientation and coordinate, and its passability is the setting's passability rotated by that
 * orientation.
 */
using UnityEngine;
using Utility.PoolSystem;
using Utility.Math;
using BuildingSystem;
using DataSystem;

namespace TerrainSystem
{
    public class Tile : MonoBehaviour
    {
        [SerializeField]
        TileSettingObject settingObject;

        public static void SetSetting(Tile obj, TileSettingObject setting) => obj.settingObject = setting;

        public static UPRef<Tile> Spawn(TileSetting setting)
        {
            var result = PoolManager.Spawn(setting.Prefab).GetComponent<Tile>();
            // The tile stores its own reference so other code can get it back from the component.
            result.Component.UPRef = result;
            return result;
        }

        public static void SetTileGroup(UPRef<Tile> tileRef, UPRef<TileGroup> tileGroupRef, Vector2Int localCoord)
        {
            var tile = tileRef.Component;
            if (tile != null)
            {
                tile.TileGroupRef = tileGroupRef;
                tile.LocalCoord = localCoord;
                // Each local grid unit is one world unit, with the grid's y on the transform's z
                // axis; local (2,3) sits at (2,0,3) under the group's tile container.
                tile.transform.SetParent(tileGroupRef.Component?.Transform_Tiles);
                tile.transform.localPosition = new Vector3(localCoord.x, 0, localCoord.y);
                tile.transform.localRotation = Quaternion.identity;
            }
        }

        public TileSetting Setting => settingObject.GetSetting(false);

        public TileSetting.TerrainLayers TerrainLayer => Setting.TerrainLayer;

        /// <summary>
        /// 地表海拔
        /// </summary>
        public float SurfaceHeight => Setting.SurfaceHeight;

        /// <summary>
        /// 获取进出信息
        /// </summary>
        public TilePassability GetGroundPassability() => Setting.GroundPassability.Rotate(Orientation);

        /// <summary>
        /// Air rules are rotated the same way as ground rules, so a tile turned with its group
        /// keeps its openings facing the right way.
        /// </summary>
        public TilePassability GetAirPassability() => Setting.AirPassability.Rotate(Orientation);

        /// <summary>
        /// 朝向
        /// </summary>
        public Rotation4 Orientation => (TileGroupRef.Component?.Orientation ?? Rotation4.Forward) + LocalOrientation;

        /// <summary>
        /// 局部朝向
        /// </summary>
        public Rotation4 LocalOrientation => Rotation4.Forward;

        /// <summary>
        /// 该地块是否能被建筑覆盖
        /// </summary>
        public bool CanBuild => Setting.CanBuild;

        public bool IsGround => TerrainLayer == TileSetting.TerrainLayers.Ground;

        public bool IsPlatform => TerrainLayer == TileSetting.TerrainLayers.Platform;

        public UPRef<Tile> UPRef { get; private set; }

        public UPRef<TileGroup> TileGroupRef { get; private set; }

        /// <summary>
        /// Without a group component this yields null.
        /// </summary>
        public UPRef<Building> BuildingRef => TileGroupRef.Component?.GetBuilding(LocalCoord) ?? null;

        public Vector2Int LocalCoord { get; private set; }

        /// <summary>
        /// Without a group component, the local coordinate is used as the world coordinate.
        /// </summary>
        public Vector2Int Coord => TileGroupRef.Component?.LocalToWorldCoord(LocalCoord) ?? LocalCoord;
    }
}
