/*
 * Keeps the terrain's runtime state: placed tile groups and their tiles per layer, buildings
 * indexed by coordinate, type, setting and turret type, spawner ranking by path length, connection
 * triggers and war fog. Tile groups enter through CanAddTileGroup/AddTileGroup, which register
 * each tile in the layer and top-tile dictionaries and then any buildings the group carries.
 * Buildings can also be added on their own, and attach to the tile group under the coordinate.
 * Edits can skip the pathfinder refresh through their updatePathfinder flag, so batch work such as
 * Clear or loading runs it once or not at all. Only saveData and the fog set are written to JSON;
 * everything else is rebuilt from saveData after loading.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

using StreamingContext = System.Runtime.Serialization.StreamingContext;
using OnSerializingAttribute = System.Runtime.Serialization.OnSerializingAttribute;
using OnSerializedAttribute = System.Runtime.Serialization.OnSerializedAttribute;
using OnDeserializingAttribute = System.Runtime.Serialization.OnDeserializingAttribute;
using OnDeserializedAttribute = System.Runtime.Serialization.OnDeserializedAttribute;

using Utility;
using Utility.DataStructure;
using Utility.PoolSystem;
using Utility.Math;
using Utility.Geometry;

using UnityEngine.SceneManagement;
using DataSystem;
using TerrainSystem;
using BuildingSystem;
using UISystem;

namespace TerrainSystem
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TerrainData
    {
        /// <summary>
        /// Owning terrain object, used for path fields and the path indicator; not serialized and
        /// reassigned from Main.Terrain after deserialization.
        /// </summary>
        private TerrainObject terrain;

        /// <summary>
        /// Snapshot built just before serialization and dropped right after; on load it is the
        /// input that the indexes are rebuilt from.
        /// </summary>
        [JsonProperty] private SaveData saveData;
        public class SaveData
        {
            /// <summary>
            /// Tile groups are listed before buildings and restored first, so a loaded building can
            /// find the tile group under its coordinate.
            /// </summary>
            public List<TileGroup.SaveData> tilegroups = new List<TileGroup.SaveData>();
            public List<Building.SaveData> buildings = new List<Building.SaveData>();
        }




        public IEnumerable<Vector2Int> Coords => tileDict_top.Keys;
        public IEnumerable<UPRef<Tile>> TileRefs => tileDict_top.Values;

        /// <summary>
        /// Read-only view over tileGroups, created once in the constructor.
        /// </summary>
        public ReadOnlyCollection<UPRef<TileGroup>> TileGroupRefs { get; }

        /// <summary>
        /// Every placed tile group, in the order it was added; Clear walks it backwards because
        /// RemoveTileGroup removes entries from it.
        /// </summary>
        private List<UPRef<TileGroup>> tileGroups = new List<UPRef<TileGroup>>();
        /// <summary>
        /// Tile groups and buildings flagged as newly added. The flag is saved with each item and
        /// restored on load. RefillCoord asks the tile groups in this set to fill coordinates that
        /// a removed group leaves empty.
        /// </summary>
        public HashSet<IBuildable> NewAddedBuildable = new HashSet<IBuildable>();


        /// <summary>
        /// the data structure in tileGroup: the world coords of the grid where the TileGroup exists, the TileGroups that trigger when player attach to that world coord.
        /// <para>since now we don't have to cast off tile groups after connecting to the spawner (which is a bad idea for classic mode),</para>
        /// <para>we need this data structures to reduce the computation cost and make it more elegant.</para>
        /// </summary>
        private Dictionary<Vector2Int, HashSet<UPRef<TileGroup>>> tileGroups_triggerDict = new Dictionary<Vector2Int, HashSet<UPRef<TileGroup>>>();

        /// <summary>
        /// Result of the last UpdateCannotAddTileCoordList call, cleared at the start of each call;
        /// it lists world coords where the checked group could not go.
        /// </summary>
        public readonly List<Vector2Int> cannotAddTileCoordList = new List<Vector2Int>();
        
        /// <summary>
        /// Every placed tile keyed by layer and world coord, so one coord can hold a Ground tile
        /// and a Platform tile at once.
        /// </summary>
        private Dictionary<(TileSetting.TerrainLayers, Vector2Int), UPRef<Tile>> tileDict = new Dictionary<(TileSetting.TerrainLayers, Vector2Int), UPRef<Tile>>();
        /// <summary>
        /// The single visible tile per coord: Platform when present, otherwise Ground; kept in step
        /// with tileDict by AddTile and RemoveTile.
        /// </summary>
        private Dictionary<Vector2Int, UPRef<Tile>> tileDict_top = new Dictionary<Vector2Int, UPRef<Tile>>();



        /// <summary>
        /// One building per coordinate; AddBuilding uses Dictionary.Add, which throws if the coord
        /// already holds a building.
        /// </summary>
        private Dictionary<Vector2Int, UPRef<Building>> buildingDict = new Dictionary<Vector2Int, UPRef<Building>>();
        public IEnumerable<UPRef<Building>> BuildingRefs => buildingDict.Values;

        /// <summary>
        /// Index keyed by the building's type, read from its setting through the selector; updated
        /// together with buildingDict in AddBuilding and RemoveBuilding.
        /// </summary>
        private SetDictionary<BuildingSetting.BuildingTypes, UPRef<Building>> buildings_byType = new SetDictionary<BuildingSetting.BuildingTypes, UPRef<Building>>(bref => bref.Component.Setting.BuildingType);
        private SetDictionary<BuildingSetting, UPRef<Building>> buildings_bySetting = new SetDictionary<BuildingSetting, UPRef<Building>>(bref => bref.Component.Setting);
        public ReadOnlySetDictionary<BuildingSetting, UPRef<Building>> BuildingRefs_BySetting { get; }
        public ReadOnlySetDictionary<BuildingSetting.BuildingTypes, UPRef<Building>> BuildingRefs_ByType { get; }
        public ReadOnlySet<UPRef<Building>> BuildingRefs_Core => BuildingRefs_ByType.GetReadonlySet(BuildingSetting.BuildingTypes.Core, true);
        public ReadOnlySet<UPRef<Building>> BuildingRefs_Spawner => BuildingRefs_ByType.GetReadonlySet(BuildingSetting.BuildingTypes.Spawner, true);
        public ReadOnlySet<UPRef<Building>> BuildingRefs_Turret => BuildingRefs_ByType.GetReadonlySet(BuildingSetting.BuildingTypes.Turret, true);
        public ReadOnlySet<UPRef<Building>> BuildingRefs_Teleporter => BuildingRefs_ByType.GetReadonlySet(BuildingSetting.BuildingTypes.Teleporter, true);

        /// <summary>
        /// Only filled for Building_Turret instances, keyed by the turret type from the setting.
        /// </summary>
        private SetDictionary<Building_TurretSetting.TurretTypes, UPRef<Building>> turrets_byType = new SetDictionary<Building_TurretSetting.TurretTypes, UPRef<Building>>(bref => bref.Component.Setting.TurretSetting.TurretType);
        private ReadOnlySetDictionary<Building_TurretSetting.TurretTypes, UPRef<Building>> TurretRefs_byType { get; }
        public ReadOnlySet<UPRef<Building>> TurretRefs_Beacon => TurretRefs_byType.GetReadonlySet(Building_TurretSetting.TurretTypes.Beacon, true);


        // spawner building -> index (0 is the closest, N-1 is the farthest)
        // return -1 if > path cannot be found.
        private Dictionary<UPRef<Building>, int> spawnersOrderDict = new Dictionary<UPRef<Building>, int>();





        /// <summary>
        /// Coords still hidden by fog. Serialized directly, so revealed areas survive a save; a
        /// coord is visible only when it is inside the map and absent from this set.
        /// </summary>
        [JsonProperty] private HashSet<Vector2Int> foggedTiles = new HashSet<Vector2Int>();
        public IEnumerable<Vector2Int> WarFogCoords => foggedTiles;


        #region Main
        /// <summary>
        /// The read-only views are built here once, over the same private collections that later
        /// edits change.
        /// </summary>
        public TerrainData(TerrainObject terrain)
        {
            this.terrain = terrain;

            TileGroupRefs = tileGroups.ToReadOnly();
            BuildingRefs_BySetting = buildings_bySetting.ToReadOnly();
            BuildingRefs_ByType = buildings_byType.ToReadOnly();
            TurretRefs_byType = turrets_byType.ToReadOnly();
        }

        public void OnEnterGame()
        {
            WarFog_Init();
        }
        public void OnExitGame()
        {
            Clear();
        }

        /// <summary>
        /// Removes every tile group one by one without pathfinder refreshes, then recomputes the
        /// path field once and clears the spawner ranking.
        /// </summary>
        public void Clear()
        {
            // Clear tiles.
            for (int i = tileGroups.Count - 1; i >= 0; i--)
            {
                // Walking from the end keeps the remaining indices valid while RemoveTileGroup
                // removes the entry from tileGroups.
                var tileGroupRef = tileGroups[i];
                RemoveTileGroup(tileGroupRef, false);
                tileGroupRef.Despawn();
            }
            NewAddedBuildable.Clear();

            terrain.UpdatePathField();
            spawnersOrderDict.Clear();
            terrain.PathIndicator.Update();
        }

        /// <summary>
        /// The order matters: the path field is rebuilt first, because the spawner ranking reads
        /// each spawner's path length. Only then are the indicator, spawner facing and the UI
        /// connect/disconnect event updated.
        /// </summary>
        public void UpdatePathfinder()
        {
            terrain.UpdatePathField();
            UpdateSpawnersList();
            terrain.PathIndicator.Update();
            
            foreach(var bref in BuildingRefs_Spawner)
            {
                (bref.Component as Building_Spawner).LookAtPath();

            }
            // The UI gets the connecting event only when at least one spawner exists and every
            // spawner has a path.
            if(AllSpawnerConnected())
                UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnConnecting);
            else
                UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnDisconnecting);
        }


        /// <summary>
        /// The map is a square from -MapRadius to +MapRadius on both axes, edges included; with
        /// radius 5, (5,-5) is inside and (6,0) is outside.
        /// </summary>
        public bool IsInMap(Vector2Int coord)
        {
            int range = Main.GameSetting.MapRadius;
            return !(coord.x < -range || coord.x > range || coord.y < -range || coord.y > range);
        }


        /// <summary>
        /// 保存所有不能放置 tileGroup 的 tile，将其 coord 保存在 cannotAddTileCoordList 中
        /// <remarks>
        /// 注意并不会将 tile group 从其原本的位置移动到 coord，而只是检查它在 coord 处是否可以放置
        /// </remarks>
        /// </summary>
        public bool UpdateCannotAddTileCoordList(Vector2Int coord, UPRef<TileGroup> tileGroupRef, bool visibleOnly = true)
        {
            // Cleared first, so readers only ever see the result of this call, including after the
            // early return for a missing group.
            cannotAddTileCoordList.Clear();


            // Checks the group's tiles as if its origin were at coord, using the group's current
            // orientation.
            var tileGroup = tileGroupRef.Component;
            if (!tileGroup)
                return false;

            foreach (var tileRef in tileGroup.Tiles)
            {
                var tile = tileRef.Component;
                if (!tile) continue;

                // world coord of the tile
                Vector2Int tileCoord = CoordUtility.LocalToWorldCoord(tile.LocalCoord, coord, tileGroup.Orientation);
                // Checks run from the first failing reason on, so each failing tile coord is
                // listed once.
                if (!IsInMap(tileCoord))
                { // tile could not exist out of range of the terrain
                    cannotAddTileCoordList.Add(tileCoord);
                }
                else if (!IsVisible(tileCoord))
                { // You may not construct on unvisible tiles.
                    cannotAddTileCoordList.Add(tileCoord);
                }
                else if (!CanAddTile(tileCoord, tileRef, visibleOnly) && !tileGroup.CanOverlap)
                {
                    cannotAddTileCoordList.Add(tileCoord);
                }
                else if(tile.BuildingRef && GetBuilding(tileCoord))
                { // another building is already contructed here
                    cannotAddTileCoordList.Add(tileCoord);
                }
            }

            return false; 
        }

        /// <summary> Not counting grids outside the map or in unvisible areas.</summary>
        public bool CanAddTileGroup(Vector2Int coord, UPRef<TileGroup> tileGroupRef, bool visibleOnly = true)
        {
            // Refreshes cannotAddTileCoordList as a side effect, so placement previews can show
            // the blocked coords.
            UpdateCannotAddTileCoordList(coord, tileGroupRef, visibleOnly);

            TileGroup tileGroup = tileGroupRef.Component;
            if (tileGroup)
            {
                int addedTileCounter = 0;
                foreach (var tileRef in tileGroup.Tiles)
                {
                    var tile = tileRef.Component;
                    if (!tile) continue;

                    // world coord of the tile
                    Vector2Int tileCoord = CoordUtility.LocalToWorldCoord(tile.LocalCoord, coord, tileGroup.Orientation);
                    if (!IsInMap(tileCoord))
                    { //如果有一个坐标在玩家能见范围之外，则不能放块。也不能放在地图以外的地方
                        return false;
                    }
                    else if (!IsVisible(tileCoord))
                    {
                        return false;
                    }
                    else if (tile.BuildingRef && GetBuilding(tileCoord))
                    { // 一个格子上只能放一个建筑
                        return false;
                    }
                    // 如果已经有了，返回地块重叠的信息
                    else if (CanAddTile(tileCoord, tileRef, visibleOnly))
                    {
                        addedTileCounter++;
                    }
                    else if (!tileGroup.CanOverlap)
                    {
                        return false;
                    }
                }

                // Example: a CanOverlap group whose 3 tiles all land on occupied slots counts 0
                // and is refused, unless its setting allows complete overlap.
                if (addedTileCounter == 0 && tileGroupRef.Component?.Setting?.CanCompleteOverlap != true)
                {
                    return false; // no area change, won't place
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the group without any placement checks; callers that need them use
        /// TryAddTileGroup. Tiles whose layer slot is already taken are dropped from the group and
        /// despawned, so an overlapping group keeps only the tiles it adds.
        /// </summary>
        public void AddTileGroup(Vector2Int coord, UPRef<TileGroup> tileGroupRef, bool updatePathfinder = true)
        {
            TileGroup tileGroup = tileGroupRef.Component;
            if (tileGroup != null)
            {
                // Binds the group to the terrain at coord before reading tile coords, because
                // TryAddTile below uses each tile's world Coord.
                TileGroup.SetTerrainObject(tileGroupRef, terrain, coord);
                tileGroups.Add(tileGroupRef);

                // Trigger regions are recorded from the group's full tile set, before overlapping
                // tiles are dropped.
                Trigger_RecordRegion(tileGroupRef);

                // Add map block to map data list.
                using (var cleanupTileRefBuffer = BufferList<UPRef<Tile>>.Spawn())
                {
                    foreach (var tileRef in tileGroup.Tiles)
                    {
                        if (!tileRef) continue;
                        // visibleOnly is false here: visibility was already checked by the caller
                        // if needed, and loading a save must restore tiles under fog.
                        if(!TryAddTile(tileRef.Component.Coord, tileRef, false))
                        {
                            // Failed tiles are collected first and removed after the loop, so the
                            // group's tile collection is not changed while it is being enumerated.
                            cleanupTileRefBuffer.Add(tileRef);
                        }
                    }
                    foreach (var tileRef in cleanupTileRefBuffer)
                    {
                        tileGroup.RemoveTile(tileRef);
                        tileRef.Despawn();
                    }
                }


                foreach (var buildingRef in tileGroup.Buildings)
                {
                    // A building the group carries is only indexed if no building already sits at
                    // its coord.
                    if (GetBuilding(buildingRef.Component.Coord) == null)
                        AddBuilding(buildingRef.Component.Coord, buildingRef, false, false);
                }


                if (updatePathfinder)
                    UpdatePathfinder();
            }

        }

        public bool TryAddTileGroup(Vector2Int coord, UPRef<TileGroup> tileGroupRef, bool updatePathfinder = true, bool visibleOnly = true)
        {
            //如果有一个坐标在地图以外，则不能新建块
            if (CanAddTileGroup(coord, tileGroupRef, visibleOnly))
            {
                AddTileGroup(coord, tileGroupRef, updatePathfinder);
                
                return true;
            }
            return false;
        }


        /// <summary>
        /// Finds the group through the top tile at coord, so on a coord with a Platform over Ground
        /// the Platform's group wins.
        /// </summary>
        public UPRef<TileGroup> GetTileGroup(Vector2Int coord)
        {
            var tileRef = GetTopTile(coord);
            var tile = tileRef.Component;
            if (tile)
            {
                return tile.TileGroupRef;
            }
            return null;
        }

        /// <summary>
        /// Linear scan for a group whose origin coord and setting both match; returns the first
        /// match, or null.
        /// </summary>
        public UPRef<TileGroup> GetTileGroup(Vector2Int coord, TileGroupSetting setting)
        {
            foreach(var tileGroupRef in tileGroups)
            {
                var tileGroup = tileGroupRef.Component;
                if (tileGroup.Coord == coord && tileGroup.Setting == setting)
                    return tileGroupRef;
            }
            return null;
        }

        /// <summary>
        /// Buildings go first, then tiles. Each vacated coord is refilled from NewAddedBuildable
        /// groups before the group leaves the list and the trigger map.
        /// </summary>
        public void RemoveTileGroup(UPRef<TileGroup> tileGroupRef, bool updatePathfinder = true)
        {
            TileGroup tileGroup = tileGroupRef.Component;
            if (tileGroup)
            {
                NewAddedBuildable.Remove(tileGroupRef.Component);

                // Loops over copies, so changes to the group's collections during removal do not
                // break the enumeration.
                foreach (var buildingRef in tileGroup.Buildings.ToArray())
                {
                    RemoveBuilding(buildingRef, false, false);
                }
                foreach (var tileRef in tileGroup.Tiles.ToArray())
                {
                    if (tileRef)
                    {
                        Vector2Int tileCoord = tileRef.Component.Coord;
                        RemoveTile(tileRef, false);
                        // Lets a newly added group claim the coord after this group's tile is
                        // removed.
                        RefillCoord(tileCoord);
                    }
                }
                tileGroups.Remove(tileGroupRef);
                Trigger_RemoveRegion(tileGroupRef);
                
                if (updatePathfinder)
                    UpdatePathfinder();
            }
            
        }

        /// <summary>
        /// The first tile group in NewAddedBuildable that spawns a tile for the coord wins, and the
        /// loop stops there. Other buildables are ignored.
        /// </summary>
        private void RefillCoord(Vector2Int coord)
        {
            foreach(var buildable in NewAddedBuildable)
            {
                if(buildable is TileGroup tileGroup && tileGroup.TrySpawnTile(coord, out var tileRef))
                {
                    AddTile(coord, tileRef);
                    break;
                }
            }
        }

        #endregion
        #region TileTrigger

        /// <summary>
        /// Registers the group under every coord of its trigger region, so Trigger_TestRegions can
        /// find it when the pathfinder reaches any of them; groups that are not TriggerAble are
        /// skipped.
        /// </summary>
        public void Trigger_RecordRegion(UPRef<TileGroup> tileGroupRef)
        {
            var tileGroup = tileGroupRef.Component;
            if (!tileGroup)
                return;

            if (!tileGroup.TriggerAble)
                return;
            
            using (var setBuffer = BufferSet<Vector2Int>.Spawn())
            {
                Trigger_FillRegionBuffer(tileGroupRef, setBuffer);
                foreach(var coord in setBuffer)
                {
                    tileGroups_triggerDict.GetOrNew(coord).Add(tileGroupRef);
                }
            }
        }

        /// <summary>
        /// Takes the group out of the sets for each coord of its region; coords are recomputed from
        /// the group's current tiles.
        /// </summary>
        public void Trigger_RemoveRegion(UPRef<TileGroup> tileGroupRef)
        {
            var tileGroup = tileGroupRef.Component;
            if (!tileGroup)
                return;

            if (!tileGroup.TriggerAble)
                return;

            using (var setBuffer = BufferSet<Vector2Int>.Spawn())
            {
                Trigger_FillRegionBuffer(tileGroupRef, setBuffer);
                foreach (var coord in setBuffer)
                {
                    tileGroups_triggerDict.GetOrNew(coord).Remove(tileGroupRef);
                }
            }
        }

        /// <summary>
        /// A region is each tile's coord plus its four orthogonal neighbours; example: a single
        /// tile at (2,3) yields (2,3), (2,4), (2,2), (1,3) and (3,3). The set removes duplicates
        /// from adjacent tiles.
        /// </summary>
        private void Trigger_FillRegionBuffer(UPRef<TileGroup> tileGroupRef, HashSet<Vector2Int> set)
        {
            var tileGroup = tileGroupRef.Component;
            if (tileGroup)
            {
                foreach(var tileRef in tileGroup.Tiles)
                {
                    var tile = tileRef.Component;
                    if (tile)
                    {
                        var coord = tile.Coord;
                        set.Add(coord);
                        set.Add(coord + Vector2Int.up);
                        set.Add(coord + Vector2Int.down);
                        set.Add(coord + Vector2Int.left);
                        set.Add(coord + Vector2Int.right);
                    }
                }
                foreach (var coord in set)
                {
                    tileGroups_triggerDict.GetOrNew(coord).Add(tileGroupRef);
                }
            }
        }

        /// <summary>
        /// Fires OnConnected on each group whose region has at least one coord with a Standard
        /// path, then unregisters it, so each recorded group fires once.
        /// </summary>
        public void Trigger_TestRegions()
        {
            // Groups are collected before any are notified, because Trigger_RemoveRegion changes
            // tileGroups_triggerDict and would break the enumeration over it.
            using (var connectedBuffer = BufferSet<UPRef<TileGroup>>.Spawn())
            {
                foreach (var pair in tileGroups_triggerDict)
                {
                    if (terrain.HasPath(TerrainObject.PathfinderTypes.Standard, pair.Key))
                    {
                        foreach (var tileGroupRef in pair.Value)
                        {
                            connectedBuffer.Add(tileGroupRef);
                        }
                    }
                }
                foreach (var tileGroupRef in connectedBuffer)
                {
                    tileGroupRef.Component?.OnConnected();
                    Trigger_RemoveRegion(tileGroupRef);
                }
            }
        }

        #endregion
        #region TileDictionarys

        /// <summary>
        /// A tile fits when its own layer slot at coord is empty. A Platform tile is also refused
        /// on a coord that already holds a building, while a Ground tile is not. Example: a Ground
        /// tile under an existing Platform fits if no Ground tile is there yet.
        /// </summary>
        private bool CanAddTile(Vector2Int coord, UPRef<Tile> tileRef, bool visibleOnly)
        {
            if(!tileRef || visibleOnly && !IsVisible(coord))
                return false;

            var layer = tileRef.Component.TerrainLayer;
            // A stored reference that no longer resolves counts as an empty slot.
            if(!tileDict.TryGetValue((layer, coord), out var _tileRef) || !_tileRef)
                return layer != TileSetting.TerrainLayers.Platform || !GetBuilding(coord);
            
            return false;
        }

        /// <summary>
        /// No checks here: Dictionary.Add throws if the layer slot is already taken, so callers
        /// check CanAddTile first or fill a slot just vacated.
        /// </summary>
        private void AddTile(Vector2Int coord, UPRef<Tile> tileRef)
        {
            if (!tileRef)
                return;

            var layer = tileRef.Component.TerrainLayer;
            tileDict.Add((layer, coord), tileRef);
            // An existing top tile is only replaced when a Platform arrives over Ground; a Ground
            // tile added under a Platform does not become the top.
            if (tileDict_top.TryGetValue(coord, out UPRef<Tile> topTileRef) && topTileRef)
            {
                //除非一定能添加，没必要替换下层tile
                if (topTileRef.Component.TerrainLayer == TileSetting.TerrainLayers.Ground && layer == TileSetting.TerrainLayers.Platform)
                    tileDict_top[coord] = tileRef;
            }
            else
            {
                tileDict_top[coord] = tileRef;
            }
        }

        private bool TryAddTile(Vector2Int coord, UPRef<Tile> tileRef, bool visibleOnly)
        {
            if (CanAddTile(coord, tileRef, visibleOnly))
            {
                AddTile(coord, tileRef);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With removeFromTileGroup false, the group's own tile list is left alone; RemoveTileGroup
        /// uses this while it handles the group itself.
        /// </summary>
        private void RemoveTile(UPRef<Tile> tileRef, bool removeFromTileGroup)
        {
            if (!tileRef)
                return;

            var tile = tileRef.Component;
            var layer = tile.TerrainLayer;
            var coord = tile.Coord;

            if (removeFromTileGroup)
                tileRef.Component.TileGroupRef.Component?.RemoveTile(tileRef);

            // wipe out the ref itself
            if (tileDict.TryGetValue((layer, coord), out var _tileRef) && _tileRef == tileRef)
            {
                tileDict.Remove((layer, coord));
            }

            // wipe out the ref from the top tiles
            if(tileDict_top.TryGetValue(coord, out var topTileRef) && topTileRef == tileRef)
            {
                tileDict_top.Remove(coord);
                // After the top tile goes, the remaining tile at the coord is promoted, Platform
                // first, then Ground; the coord has no top entry if none is left.
                var newTopTileRef =_GetTopTile(coord);
                if (newTopTileRef)
                    tileDict_top[coord] = newTopTileRef;
            }
        }

        /// <summary>
        /// Looks the top tile up directly in tileDict with Platform taking priority; RemoveTile
        /// uses it to rebuild tileDict_top.
        /// </summary>
        private UPRef<Tile> _GetTopTile(Vector2Int coord)
        {
            UPRef<Tile> tileRef = null;
            if (tileDict.TryGetValue((TileSetting.TerrainLayers.Platform, coord), out tileRef) && tileRef)
                return tileRef;
            if (tileDict.TryGetValue((TileSetting.TerrainLayers.Ground, coord), out tileRef) && tileRef)
                return tileRef;

            return null;
        }

        /// <summary>
        /// Reads the cached top tile; null when the coord has no tile.
        /// </summary>
        public UPRef<Tile> GetTopTile(Vector2Int coord)
        {
            if(!tileDict_top.TryGetValue(coord, out var tileRef))
            {
                return null;
            }

            return tileRef;
        }

        public UPRef<Tile> GetTile(TileSetting.TerrainLayers layer, Vector2Int coord)
        {
            if(!tileDict.TryGetValue((layer, coord), out var tileRef))
            {
                return null;
            }
            return tileRef;
        }

        #endregion
        #region Buildings

        /// <summary>
        /// Refused for a missing building or a fogged coord when visibleOnly. Otherwise the
        /// decision goes to the tile group under the top tile, in that group's local coordinates.
        /// </summary>
        public bool CanAddBuilding(Vector2Int coord, UPRef<Building> buildingRef, bool visibleOnly = true)
        {
            if (!buildingRef)
                return false;

            if(visibleOnly && !IsVisible(coord))
                return false;

            var tileGroup = GetTileGroup(coord).Component;
            if (tileGroup != null)
            {
                var local_coord = tileGroup.WorldToLocalCoord(coord);
                return tileGroup.CanAddBuilding(local_coord, buildingRef);
            }
            return false;
        }

        /// <summary>
        /// A building that has no tile group yet is attached to the group under the top tile at
        /// coord. It is then added to the coordinate, type and setting indexes, and to the turret
        /// index for turrets. Callers check placement first, because the coordinate dictionary
        /// throws on a duplicate coord.
        /// </summary>
        public void AddBuilding(Vector2Int coord, UPRef<Building> buildingRef, bool preserveWorldOrientation = false, bool updatePathfinder = true)
        {
            if (!buildingRef)
                return;

            Building building = buildingRef.Component;
            if (!building.TileGroupRef)
            {
                TileGroup tileGroup = GetTileGroup(coord).Component;
                if (tileGroup != null)
                {
                    Vector2Int local_coord = tileGroup.WorldToLocalCoord(coord);

                    // With preserveWorldOrientation, the stored orientation is treated as
                    // world-space and converted to group-local by subtracting the group's
                    // orientation.
                    Rotation4 local_rotation = preserveWorldOrientation ?
                    building.LocalOrientation - tileGroup.Orientation
                    : building.LocalOrientation;

                    
                    // The group takes the building before its local orientation is written back.
                    tileGroup.AddBuilding(local_coord, buildingRef);
                    building.LocalOrientation = local_rotation;
                }
            }

            buildingDict.Add(coord, buildingRef);
            buildings_byType.Add(buildingRef);
            if(building is Building_Turret)
            {
                turrets_byType.Add(buildingRef);
            }

            buildings_bySetting.Add(buildingRef);

            if (updatePathfinder)
                UpdatePathfinder();
        }

        public bool TryAddBuilding(Vector2Int coord, UPRef<Building> buildingRef, bool preserveWorldOrientation = false, bool updatePathfinder = true, bool visibleOnly = true)
        {
            if (CanAddBuilding(coord, buildingRef, visibleOnly))
            {
                AddBuilding(coord, buildingRef, preserveWorldOrientation, updatePathfinder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The coordinate index entry is removed by the building's own Coord, and the building also
        /// leaves NewAddedBuildable.
        /// </summary>
        public void RemoveBuilding(UPRef<Building> buildingRef, bool removeFromTileGroup, bool updatePathfinder = true)
        {
            if (!buildingRef)
                return;

            Building building = buildingRef.Component;
            Vector2Int coord = building.Coord;

            if (removeFromTileGroup)
            {
                TileGroup tileGroup = building.TileGroupRef.Component;
                if (tileGroup)
                {
                    tileGroup.RemoveBuilding(buildingRef);
                }
            }

            NewAddedBuildable.Remove(building);
            buildingDict.Remove(coord);
            buildings_byType.Remove(buildingRef);
            buildings_bySetting.Remove(buildingRef);
            if (building is Building_Turret)
            {
                turrets_byType.Remove(buildingRef);
            }

            if (updatePathfinder)
                UpdatePathfinder();
        }

        public UPRef<Building> GetBuilding(Vector2Int coord)
        {
            if(!buildingDict.TryGetValue(coord, out var buildingRef))
            {
                return null;
            }
            return buildingRef;
        }

        /// <summary> Recalculate path length and sort all the spawners to spawnersOrderDict. Call after modifying the path. </summary>
        private void UpdateSpawnersList()
        {
            spawnersOrderDict.Clear();
            // Gold spawners and spawners with a negative path length (no path) are left out, and
            // the rest are ranked from shortest to longest path. Example: lengths 12, -1 and 7
            // give index 0 to the 7 spawner and 1 to the 12 spawner; the -1 spawner gets no entry.
            var list_path = from bref in BuildingRefs_Spawner
                            let spawner = bref.Component as Building_Spawner
                            select new
                            {
                                buildingRef = bref,
                                spawner = spawner,
                            } into a
                            let pathLength = a.spawner?.GetPathLength() ?? -1f
                            where !a.spawner.Setting.IsGoldSpawner && pathLength >= 0
                            orderby pathLength
                            select a.buildingRef;

            int i = 0;
            foreach(var bref in list_path)
            {
                spawnersOrderDict[bref] = i;
                i++;
            }
        }

        /// <summary>
        /// Return the order index number of the spawner, where 0 is the closest.
        /// <br/>N-1 means it's the farthest spanwer, and -1 means it's not connecting to the castle.
        /// </summary>
        public int GetSpawnerIndex(UPRef<Building> buildingRef)
        {
            // Spawners that were left out of the ranking, or that are not spawners, return -1.
            if(!spawnersOrderDict.TryGetValue(buildingRef, out var idx))
                return -1;

            return idx;
        }

        /// <summary>
        /// Counts only ranked spawners, so gold spawners and spawners without a path are not
        /// included.
        /// </summary>
        public int GetValidSpawnerCount()
        {
            return spawnersOrderDict.Count;
        }

        public int GetBuildingCount(BuildingSetting setting)
        {
            // A null setting counts as zero buildings.
            return setting == null ? 0 : BuildingRefs_BySetting.GetCount(setting);
        }

        /// <summary>
        /// False when there are no spawners at all. Entries whose component is not a
        /// Building_Spawner are skipped, and any real spawner without a path makes the result
        /// false.
        /// </summary>
        public bool AllSpawnerConnected()
        {
            if (BuildingRefs_Spawner.Count == 0)
                return false;

            foreach(var bref in BuildingRefs_Spawner)
            {
                var spawner = bref.Component as Building_Spawner;
                if (spawner != null && spawner.GetPath() == null)
                    return false;
            }
            return true;
        }

        #endregion
        #region Turret Method

        /// <summary>
        /// Get all turrets in range with given center and rangeTable, natural orientation.
        /// </summary>
        public IEnumerable<Building_Turret> GetTurretsInRange(Vector2Int center, Rotation4 rotation, RangeTable rangeTable)
        {
            // Each range-table offset is rotated and moved to center. Only coords holding a
            // building that is a Building_Turret and whose TurretSetting says IsTurret are
            // returned.
            return from _coord in rangeTable
                   let coord = CoordUtility.LocalToWorldCoord(_coord, center, rotation)
                   let building = GetBuilding(coord).Component as Building_Turret
                   where building && building.TurretSetting.IsTurret
                   select building;
        }

        /// <summary>
        /// Uses a circular range table of the given size with the default rotation, since a circle
        /// does not depend on facing.
        /// </summary>
        public IEnumerable<Building_Turret> GetTurretsInRange(Vector2Int center, int range)
        {
            var rangeSet = RangeTableData.GetRangeSet(Building_TurretSetting.RangeTypes.Circle, range);
            return GetTurretsInRange(center, default(Rotation4), rangeSet);
        }

        #endregion

        #region War Fog
        /// <summary>
        /// Fog only exists when random map objects are enabled; otherwise the set stays empty and
        /// every in-map coord is visible. The fogged square goes one cell past the map edge: with
        /// MapRadius 3 it spans -4..4, which is 81 coords.
        /// </summary>
        private void WarFog_Init()
        {
            foggedTiles.Clear();
            if (Main.Game.Data.EnableRandomMapObjects)
            {
                int range = Main.GameSetting.MapRadius + 1;
                for (int i = -range; i <= range; ++i)
                {
                    for (int j = -range; j <= range; ++j)
                    {
                        foggedTiles.Add(new Vector2Int(i, j));
                    }
                }
            }
        }

        /// <summary>
        /// Clears a square, not a circle, of side 2*radius+1 around center. Radius 0 clears only
        /// center, and a negative radius clears nothing.
        /// </summary>
        public void OpenFog(Vector2Int center, int radius)
        {
            for (int i = -radius; i <= radius; ++i)
            {
                for (int j = -radius; j <= radius; ++j)
                {
                    var newVec = new Vector2Int(center.x + i, center.y + j);
                    foggedTiles.Remove(newVec);
                }
            }
        }

        public void OpenFog(IEnumerable<Vector2Int> centers, int radius)
        {
            foreach(var coord in centers)
            {
                OpenFog(coord, radius);
            }
        }


        /// <summary>
        /// Reveals the square around every tile of the group.
        /// </summary>
        public void OpenFog(UPRef<TileGroup> tileGroupRef, int radius)
        {
            TileGroup tileGroup = tileGroupRef.Component;
            if (tileGroup)
            {
                foreach (var tileRef in tileGroup.Tiles)
                {
                    var tile = tileRef.Component;
                    OpenFog(tile.Coord, radius);
                }
            }
        }

        public bool IsVisible(Vector2Int coord)
        {
            return IsInMap(coord) && !foggedTiles.Contains(coord);
        }

        public bool IsVisible(UPRef<Building> buildingRef)
        {
            Building building = buildingRef.Component;
            return building && IsVisible(building.Coord);
        }

        /// <summary>
        /// With fullyVisible, the result is true only if every live tile is visible; an empty group
        /// gives true. Without it, the result is true if any tile is visible. Example: tiles at one
        /// visible and one fogged coord give false for fully visible and true otherwise.
        /// </summary>
        public bool IsVisible(UPRef<TileGroup> tileGroupRef, bool fullyVisible)
        {
            TileGroup tileGroup = tileGroupRef.Component;
            if (tileGroup)
            {
                foreach (var tileRef in tileGroup.Tiles)
                {
                    var tile = tileRef.Component;
                    if (tile)
                    {
                        Vector2Int coord = tile.Coord;
                        if (IsVisible(coord))
                        {
                            if (!fullyVisible)
                                return true;
                        }
                        else
                        {
                            if (fullyVisible)
                                return false;
                        }
                    }
                }
                return fullyVisible;
            }
            return false;
        }

        #endregion


        #region Serialization

        /// <summary>
        /// Builds saveData from the live indexes just before the JSON writer reads it, skipping
        /// references whose component no longer exists.
        /// </summary>
        [OnSerializing]
        void OnSerializingMethod(StreamingContext context)
        {
            saveData = new SaveData();
            foreach (var tileGroupRef in this.TileGroupRefs)
            {
                var tileGroup = tileGroupRef.Component;
                if(tileGroup)
                    saveData.tilegroups.Add(new TileGroup.SaveData(tileGroup));
            }
            foreach (var buildingRef in this.BuildingRefs)
            {
                var building = buildingRef.Component;
                if (building)
                    saveData.buildings.Add(new Building.SaveData(building));
            }
        }

        /// <summary>
        /// Drops the snapshot after writing, so it does not hold save data between saves.
        /// </summary>
        [OnSerialized]
        void OnSerializedMethod(StreamingContext context)
        {
            saveData = null;
        }

        [OnDeserializing]
        void OnDeserializingMethod(StreamingContext context)
        {
            
        }

        /// <summary>
        /// Rebuilds everything from saveData. It rebinds the terrain and clears the current groups
        /// first, then restores groups before buildings and the newly-added flags. Pathfinder
        /// updates are switched off here.
        /// </summary>
        [OnDeserialized]
        void OnDeserializedMethod(StreamingContext context)
        {
            terrain = Main.Terrain;
            Clear();
            foreach (var tileGroupSaveData in saveData.tilegroups)
            {
                var tileGroupRef = TileGroup.Spawn(tileGroupSaveData);
                // Added without placement checks, so fogged or overlapping saved layouts are
                // restored as they were.
                AddTileGroup(tileGroupSaveData.coord, tileGroupRef, false);
                if (tileGroupSaveData.isNewAdded)
                    NewAddedBuildable.Add(tileGroupRef.Component);
            }
            foreach (var buildingSaveData in saveData.buildings)
            {
                var buildingRef = Building.Spawn(buildingSaveData);
                // Saved buildings are added with preserveWorldOrientation set to true.
                AddBuilding(buildingSaveData.coord, buildingRef, true, false);
                if (buildingSaveData.isNewAdded)
                    NewAddedBuildable.Add(buildingRef.Component);
            }
        }
        #endregion
    }
}
