/*
 * Builds and manages a pooled group of tiles and buildings that sit at local coordinates relative
 * to the group's Coord and Orientation. Both Spawn overloads clone a hidden, inactive template
 * object through PoolManager, set the group's own UPRef and Setting, and then fill the tiles (and,
 * from a setting, the buildings) dictionaries. Anything the group refuses is despawned at once.
 * SetTerrainObject later attaches the group to a terrain and positions it. The IBuildable members
 * drive the placement preview, rotation and final placement. Despawning the group through the pool
 * also despawns every tile and building it still holds.
 */
using BuildingSystem;
using DataSystem;
using System.Collections.Generic;
using System.Linq;
using TerrainSystem;
using UnityEngine;
using Utility.DataSystem;
using Utility.Math;
using Utility.PoolSystem;
using static Utility.DictionaryEX;

namespace TerrainSystem
{
    public class TileGroup : MonoBehaviour, IPoolCallback, IBuildable
    {
        /// <summary>
        /// Snapshot used for saving; isNewAdded records whether the group is in the terrain's
        /// NewAddedBuildable collection at the moment the snapshot is taken.
        /// </summary>
        public class SaveData
        {
            public Vector2Int coord;
            public Rotation4 orientation;
            public string settingName;
            public bool isNewAdded;

            public SaveData() { }

            public SaveData(TileGroup tilegroup)
            {
                coord = tilegroup.Coord;
                orientation = tilegroup.Orientation;
                settingName = tilegroup.Setting.SettingName;
                isNewAdded = Main.Terrain.Data.NewAddedBuildable.Contains(tilegroup);
            }
        }

        static GameObject _prefab;
        /// <summary>
        /// Lazily creates one template object that is kept across scene loads, hidden from the
        /// hierarchy and set inactive, so that PoolManager clones it instead of a prefab asset.
        /// </summary>
        static GameObject Prefab
        {
            get
            {
                if (_prefab == null)
                {
                    _prefab = new GameObject("TileGroupPrefab");
                    DontDestroyOnLoad(_prefab);
                    _prefab.hideFlags = HideFlags.HideInHierarchy;
                    _prefab.AddComponent<TileGroup>();
                    _prefab.SetActive(false);
                }
                return _prefab;
            }
        }

        /// <summary>
        /// Returns null for a null setting. Coord stays unset here and is given later by
        /// SetTerrainObject. Tiles are added before buildings because CanAddBuilding needs a tile
        /// at the same local coordinate.
        /// </summary>
        public static UPRef<TileGroup> Spawn(TileGroupSetting setting)
        {
            if (setting == null) { return null; }

            //　生成TileGroup
            var tileGroupRef = PoolManager.Spawn(Prefab, null).GetComponent<TileGroup>();
            var tileGroup = tileGroupRef.Component;
            // UPRef must be set before any tile is added, because AddTile passes it to
            // Tile.SetTileGroup.
            tileGroup.UPRef = tileGroupRef;
            tileGroup.Setting = setting;
            tileGroup.Orientation = default;
            tileGroup.gameObject.name = setting.SettingName;

            // 生成瓷砖
            foreach (var tileSettingPair in setting.TileSettings)
            {
                var tileRef = Tile.Spawn(tileSettingPair.Value);
                if (!tileGroup.TryAddTile(tileSettingPair.Key, tileRef))
                {
                    tileRef.Despawn();
                }
            }

            // 生成建筑
            foreach (var buildingSP in setting.BuildingSettings)
            {
                var buildingRef = Building.Spawn(buildingSP.Value);
                // The local orientation is set before the building is attached, and it is looked
                // up under the same key as the building setting.
                buildingRef.Component.LocalOrientation = setting.BuildingOrientations[buildingSP.Key];
                // This succeeds only if a tile at this key has CanBuild set and its TerrainLayer
                // equals the building's CanBuildOn. A refused building is despawned so it does not
                // stay outside any group.
                if (!tileGroup.TryAddBuilding(buildingSP.Key, buildingRef))
                {
                    buildingRef.Despawn();
                }
            }

            return tileGroupRef;
        }

        /// <summary>
        /// Resolves the setting by its saved name and returns null when none is found. Coord and
        /// Orientation are restored directly from the save, and only tiles are spawned here.
        /// </summary>
        public static UPRef<TileGroup> Spawn(SaveData data)
        {
            // 建造设置
            var setting = SettingCenter.GetSetting<TileGroupSetting>(data.settingName);
            if (setting == null) { return null; }

            //　生成TileGroup
            var tileGroupRef = PoolManager.Spawn(Prefab, null).GetComponent<TileGroup>();
            var tileGroup = tileGroupRef.Component;
            tileGroup.UPRef = tileGroupRef;
            tileGroup.Setting = setting;
            tileGroup.Coord = data.coord;
            tileGroup.Orientation = data.orientation;
            tileGroup.gameObject.name = setting.SettingName;

            // 生成瓷砖
            foreach (var tileSettingPair in setting.TileSettings)
            {
                var tileRef = Tile.Spawn(tileSettingPair.Value);
                if (!tileGroup.TryAddTile(tileSettingPair.Key, tileRef))
                {
                    tileRef.Despawn();
                }
            }

            return tileGroupRef;
        }

        /// <summary>
        /// The "Tiles" and "Buildings" child containers are created on first access and parented
        /// without keeping world position, so they inherit the group's transform.
        /// </summary>
        public Transform Transform_Tiles
        {
            get
            {
                if (_transform_tiles == null)
                {
                    var go = new GameObject("Tiles");
                    go.transform.SetParent(transform, false);
                    _transform_tiles = go.transform;
                }
                return _transform_tiles;
            }
        }
        Transform _transform_tiles;
        public Transform Transform_Buildings
        {
            get
            {
                if (_transform_buildings == null)
                {
                    var go = new GameObject("Buildings");
                    go.transform.SetParent(transform, false);
                    _transform_buildings = go.transform;
                }
                return _transform_buildings;
            }
        }
        Transform _transform_buildings;

        public TileGroupSetting Setting { get; private set; }

        public bool CanOverlap => Setting.CanOverlap;

        public bool CanCompleteOverlap => Setting.CanCompleteOverlap;

        public TerrainObject TerrainObject { get; private set; }

        /// <summary>
        /// 与Coord相对的坐标，即每个瓷砖的相对坐标
        /// </summary>
        Dictionary<Vector2Int, UPRef<Tile>> tiles = new Dictionary<Vector2Int, UPRef<Tile>>();
        public IEnumerable<UPRef<Tile>> Tiles => tiles.Values;

        /// <summary>
        /// Keyed by the same local coordinates as tiles, so a building's key is the coordinate of
        /// the tile it stands on.
        /// </summary>
        Dictionary<Vector2Int, UPRef<Building>> buildings = new Dictionary<Vector2Int, UPRef<Building>>();
        public IEnumerable<UPRef<Building>> Buildings => buildings.Values;

        public Vector2Int Coord { get; private set; }
        /// <summary>
        /// Does nothing when the ref's component is not alive. A null terrainObject unparents the
        /// group. Grid x maps to local x and grid y maps to local z, so coord (3,5) gives
        /// localPosition (3,0,5).
        /// </summary>
        public static void SetTerrainObject(UPRef<TileGroup> tileGroupRef, TerrainObject terrainObject, Vector2Int groupCoord)
        {
            TileGroup tilegroup = tileGroupRef.Component;
            if (tilegroup)
            {
                tilegroup.TerrainObject = terrainObject;
                tilegroup.Coord = groupCoord;
                tilegroup.transform.SetParent(terrainObject?.transform);
                tilegroup.transform.localPosition = new Vector3(groupCoord.x, 0, groupCoord.y);
            }
        }

        public Rotation4 Orientation
        {
            get => _orientation;
            // The setter writes world-space euler angles rather than local ones, so the group's
            // yaw always equals value.Angle whatever its parent's rotation.
            set
            {
                _orientation = value;
                transform.eulerAngles = new Vector3(0, value.Angle, 0);
            }
        }
        Rotation4 _orientation;

        public UPRef<TileGroup> UPRef { get; private set; }
        /// <summary>
        /// Both conversions depend on the current Coord and Orientation, so they give different
        /// results before and after SetTerrainObject or a rotation.
        /// </summary>
        public Vector2Int WorldToLocalCoord(Vector2Int worldCoord) => CoordUtility.WorldToLocalCoord(worldCoord, Coord, Orientation);
        public Vector2Int LocalToWorldCoord(Vector2Int localCoord) => CoordUtility.LocalToWorldCoord(localCoord, Coord, Orientation);

        /// <summary>
        /// A slot counts as free when it is absent or when the ref stored in it is no longer valid.
        /// </summary>
        public bool CanAddTile(Vector2Int localCoord)
        {
            return !tiles.TryGetValue(localCoord, out var tileRef) || !tileRef;
        }
        public void AddTile(Vector2Int localCoord, UPRef<Tile> tileRef)
        {
            // Rejects an invalid ref or a slot that holds a live tile. A dead entry is replaced.
            if (tileRef && CanAddTile(localCoord))
            {
                var tile = tileRef.Component;
                Tile.SetTileGroup(tileRef, UPRef, localCoord);
                tiles[localCoord] = tileRef;
            }
        }
        /// <summary>
        /// Despawns the tile stored at the coordinate and drops its entry; any building entry at
        /// that coordinate is left as it is.
        /// </summary>
        public void RemoveTile(Vector2Int localCoord)
        {
            if (tiles.ContainsKey(localCoord))
            {
                tiles[localCoord].Despawn();
                tiles.Remove(localCoord);
            }
        }
        public bool TryAddTile(Vector2Int localCoord, UPRef<Tile> tileRef)
        {
            if (CanAddTile(localCoord))
            {
                AddTile(localCoord, tileRef);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Takes a world coordinate and converts it to this group's local frame to find the tile
        /// setting. It fails when the group defines no tile there, or when the terrain already
        /// holds a tile on that layer at that world cell. It reads TerrainObject, so
        /// SetTerrainObject must have run first.
        /// </summary>
        public bool TrySpawnTile(Vector2Int coord, out UPRef<Tile> tileRef)
        {
            tileRef = default;
            var localCoord = WorldToLocalCoord(coord);
            var tileSetting = Setting.TileSettings.TryGetValue(localCoord);
            if (tileSetting != null)
            {
                //如果原来有地块，则不生成；如果没有，则生成
                if (TerrainObject.Data.GetTile(tileSetting.TerrainLayer, coord))
                {
                    return false;
                }

                tileRef = Tile.Spawn(tileSetting);
                AddTile(localCoord, tileRef);

                return true;
            }
            return false;
        }
        /// <summary>
        /// Detaches rather than despawns. It acts only when the ref stored at the tile's LocalCoord
        /// is this same ref, so a stale ref is ignored. The building on that cell is detached
        /// first.
        /// </summary>
        public void RemoveTile(UPRef<Tile> tileRef)
        {
            if (tileRef)
            {
                var coord = tileRef.Component.LocalCoord;
                if (GetTile(coord) == tileRef)
                {
                    RemoveBuilding(coord);
                    Tile.SetTileGroup(tileRef, null, default);
                    tiles.Remove(coord);
                }
            }
        }
        public UPRef<Tile> GetTile(Vector2Int localCoord)
        {
            if (!tiles.TryGetValue(localCoord, out var tileRef))
            {
                return null;
            }
            return tileRef;
        }
        public float GetSurfaceHeight(Vector2Int localCoord)
        {
            // Returns the tile's SurfaceHeight, or 0 when the Component is null.
            return GetTile(localCoord).Component?.SurfaceHeight ?? 0;
        }
        public void CleanUpRefs_Tile()
        {
            // Drops every entry whose ref no longer evaluates as valid, which keeps the Tiles
            // enumeration free of dead refs.
            tiles.RemoveAll((key, value) => !value);
        }

        public bool CanAddBuilding(Vector2Int localCoord, UPRef<Building> buildingRef)
        {
            if (!buildingRef) { return false; }
            var tile = GetTile(localCoord).Component;
            if (tile && tile.CanBuild && !GetBuilding(localCoord) && tile.TerrainLayer == buildingRef.Component.Setting.CanBuildOn)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike TryAddBuilding, this skips the tile and layer checks and overwrites any entry
        /// already at the coordinate.
        /// </summary>
        public void AddBuilding(Vector2Int localCoord, UPRef<Building> buildingRef)
        {
            if (buildingRef)
            {
                Building.SetTileGroup(buildingRef, UPRef, localCoord);
                buildings[localCoord] = buildingRef;
            }
        }
        public bool TryAddBuilding(Vector2Int localCoord, UPRef<Building> buildingRef)
        {
            if (CanAddBuilding(localCoord, buildingRef))
            {
                AddBuilding(localCoord, buildingRef);
                return true;
            }
            return false;
        }
        public UPRef<Building> GetBuilding(Vector2Int localCoord)
        {
            if (!buildings.TryGetValue(localCoord, out var buildingRef))
            {
                return null;
            }
            return buildingRef;
        }
        /// <summary>
        /// Detaches without despawning, and only when the stored ref at the building's LocalCoord
        /// matches the given one.
        /// </summary>
        public void RemoveBuilding(UPRef<Building> buildingRef)
        {
            if (buildingRef)
            {
                var coord = buildingRef.Component.LocalCoord;
                if (GetBuilding(coord) == buildingRef)
                {
                    Building.SetTileGroup(buildingRef, null, default);
                    buildings.Remove(coord);
                }
            }
        }
        /// <summary>
        /// Detaches whatever building is stored at the coordinate; an empty coordinate does
        /// nothing.
        /// </summary>
        public void RemoveBuilding(Vector2Int localCoord)
        {
            UPRef<Building> buildingRef = GetBuilding(localCoord);
            if (buildingRef)
            {
                Building.SetTileGroup(buildingRef, null, default);
                buildings.Remove(localCoord);
            }
        }
        public void CleanUpRefs_Building()
        {
            buildings.RemoveAll((key, value) => !value);
        }

        #region IBuildable
        public bool TriggerAble => false;
        /// <summary>
        /// Returning the group to the pool runs OnDespawn, which despawns all tiles and buildings.
        /// The red-cross tips are then hidden.
        /// </summary>
        void IBuildable.Despawn()
        {
            //被移除
            UPRef.Despawn();
            ConstructionTipManager.Inst.HideSeveralRedCrossTip();
        }
        /// <summary>
        /// A null coord hides the preview. Otherwise the group is activated and moved to the world
        /// position the terrain gives for that cell.
        /// </summary>
        void IBuildable.UpdatePosition(TerrainObject terrain, Vector2Int? coord)
        {
            //单带移动按钮
            if (coord.HasValue)
            {
                gameObject.SetActive(true);
                transform.position = terrain.CoordToPosition(coord.Value);

                ConstructionTipManager.Inst.UpdateSeveralRedCrossTip(coord);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        void IBuildable.Rotate(int rotation)
        {
            //旋转按钮
            Orientation += Rotation4.Right * rotation;
        }
        bool IBuildable.TryPlace(TerrainObject terrain, Vector2Int? coord)
        {
            //确认按钮
            if (coord.HasValue)
            {
                // Tips are shown before the add is attempted, so they appear whether or not
                // placement succeeds, while the placement effect plays only on success.
                ConstructionTipManager.Inst.ShowSeveralRedCrossTip(terrain, coord, UPRef);
                bool success = terrain.Data.TryAddTileGroup(coord.Value, UPRef);
                //放置特效
                if(success)
                {
                    SpawnVFXPlace();
                }

                return success;
            }
            return false;
        }
        /// <summary>
        /// Checks only that every tile's world cell, computed with the current Orientation at the
        /// candidate coord, lies inside the map. A group with no tiles returns true.
        /// </summary>
        bool IBuildable.CanViewPlace(TerrainObject terrain, Vector2Int? coord)
        {
            //显示预览（绿色）
            if (coord.HasValue)
            {
                foreach (var localCoord in tiles.Keys)
                {
                    var worldCoord = CoordUtility.LocalToWorldCoord(localCoord, coord.Value, Orientation);
                    if (!terrain.Data.IsInMap(worldCoord))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public void OnConnected()
        {
            Main.Game.Data.InsertEliteLevel(immediately: false);
        }
        #endregion

        #region 附加特效
        /// <summary>
        /// Looks up an additional setting under the same SettingName and stops quietly if either
        /// the setting or its effect is missing. The effect copies the group's position and
        /// rotation when it spawns, and it is despawned after duration_vfx_Place.
        /// </summary>
        public void SpawnVFXPlace()
        {
            if (!UPRef.IsValid) { return; }
            var additionalSetting = SettingCenter.GetSetting<TileGroupAdditionalSetting>(UPRef.Component.Setting.SettingName);
            if (additionalSetting == null) { return; }
            var vfxPlace = additionalSetting.VFX_Place;
            if (!vfxPlace) { return; }

            var vfxRef = PoolManager.Spawn(vfxPlace, poolItem =>
            {
                var poolItemTransform = poolItem.gameObject.transform;
                var tileGroupTransform = transform;
                poolItemTransform.position = tileGroupTransform.position;
                poolItemTransform.rotation = tileGroupTransform.rotation;
            });

            SingletonBehaviour<TimedObjectsManager>.Inst.TimedDespawn(vfxRef, additionalSetting.duration_vfx_Place);
        }

        /// <summary>
        /// Works like SpawnVFXPlace but uses VFX_Remove and duration_vfx_Remove.
        /// </summary>
        public void SpawnVFXRemove()
        {
            var additionalSetting = SettingCenter.GetSetting<TileGroupAdditionalSetting>(UPRef.Component.Setting.SettingName);
            if (additionalSetting == null) { return; }
            var vfxRemove = additionalSetting.VFX_Remove;
            if (!vfxRemove) { return; }

            var vfxRef = PoolManager.Spawn(vfxRemove, poolItem =>
            {
                var poolItemTransform = poolItem.gameObject.transform;
                var tileGroupTransform = transform;
                poolItemTransform.position = tileGroupTransform.position;
                poolItemTransform.rotation = tileGroupTransform.rotation;
            });

            SingletonBehaviour<TimedObjectsManager>.Inst.TimedDespawn(vfxRef, additionalSetting.duration_vfx_Remove);
        }
        #endregion

        #region IPoolCallback
        void IPoolCallback.OnSpawn()
        {
            // A pooled instance can come back rotated, so its orientation is reset on every spawn.
            Orientation = default;
        }
        void IPoolCallback.OnDespawn()
        {
            // Buildings are despawned before tiles. Both dictionaries are cleared so a reused
            // instance starts empty.
            foreach (var buildingRef in buildings.Values)
            {
                buildingRef.Despawn();
            }
            buildings.Clear();
            foreach (var tileRef in tiles.Values)
            {
                tileRef.Despawn();
            }
            tiles.Clear();
        }
        #endregion
    }
}
