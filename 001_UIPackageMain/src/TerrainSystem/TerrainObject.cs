/*
 * Runs one grid-based terrain and walks paths across it. TerrainObject is a Unity component that
 * owns a TerrainData and converts between grid coordinates and world positions. It answers
 * per-cell passability and build queries, generates the random map when a game starts, and keeps
 * one path graph per pathfinder type. Awake must run before anything else, because it creates Data
 * and fills the graph dictionary that every path query reads. OnEnterGame then prepares Data and
 * runs Map_Init, which places tile groups and finally refreshes the pathfinder. Path is a pooled
 * list of nodes carrying step and cumulative distances, and Path.Position is a cursor that moves
 * along it by distance and interpolates a world position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DataSystem;
using Utility.Math;
using Utility.Random;
using Utility.DataSystem;
using Utility;
using Fields;

namespace TerrainSystem
{
    public class TerrainObject : MonoBehaviour
    {
        public TerrainData Data { get; private set; }


        /// <summary>
        /// The null-conditional makes a null core list give false, because null &gt; 0 is false.
        /// </summary>
        public bool HasCore => Data.BuildingRefs_Core?.Count > 0;
        /// <summary>
        /// Unlike HasCore, this reads Count directly, so it needs the spawner list to be non-null.
        /// </summary>
        public int SpawnerCount => Data.BuildingRefs_Spawner.Count;

        /// <summary>
        /// Resolved through Main.Game on every access rather than cached.
        /// </summary>
        private Game Game => Main.Game;

        public PathIndicator PathIndicator { get; private set; }

        #region MonoBehaviour

        /// <summary>
        /// Data is created first so that PathIndicator and the graphs are built against a terrain
        /// that already has its data. InitPathfind must fill both dictionary entries, because
        /// GetPathGraph indexes the dictionary with no fallback.
        /// </summary>
        private void Awake()
        {
            Data = new TerrainData(this);
            PathIndicator = new PathIndicator(this);

            InitPathfind();
        }

        private void InitPathfind()
        {
            pathGraphs[PathfinderTypes.Standard] = new PathGraph();
            pathGraphs[PathfinderTypes.Fly] = new PathGraph_Fly();
        }

        


        /// <summary>
        /// Data.OnEnterGame runs before Map_Init so that generation writes tile groups into data
        /// that is already prepared for the game.
        /// </summary>
        public void OnEnterGame()
        {
            Data.OnEnterGame();

            Map_Init();
        }

        public void OnExitGame()
        {
            Data.OnExitGame();
        }

        public void OnEnterBattle()
        {
            
        }

        public void OnExitBattle()
        {

        }

        private void Update()
        {
            // Fog is redrawn every frame from the current fog coordinates, offset by this
            // terrain's world position.
            WarFogManager.Draw(Data.WarFogCoords, transform.position);
        }

        #endregion

        #region Coord and position

        /// <summary>
        /// Works in local space, so the terrain's rotation and scale are undone. Adding 0.5 before
        /// flooring rounds to the nearest cell: local x 2.49 gives 2, 2.5 gives 3, and -0.5 gives
        /// 0. Local z becomes the coordinate's y.
        /// </summary>
        public Vector2Int PositionToCoord(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            int x = Mathf.FloorToInt(local.x + 0.5f);
            int y = Mathf.FloorToInt(local.z + 0.5f);
            return new Vector2Int(x, y);
        }

        public Vector3 CoordToPosition(Vector2Int coord)
        {
            // Adds the coordinate as unit offsets on world x and z to the world position, without
            // going through the transform as PositionToCoord and GetSurfacePosition do.
            return transform.position + new Vector3(coord.x, 0, coord.y);
        }

        /// <summary>
        /// 表层的中心坐标，Y 是表面高度
        /// </summary>
        public Vector3 GetSurfacePosition(Vector2Int coord)
        {
            var top = Data.GetTopTile(coord);
            // A top tile with no component gives height 0, so the point sits on the terrain's
            // local plane.
            float y = top.Component?.SurfaceHeight ?? 0;
            return transform.TransformPoint(new Vector3(coord.x, y, coord.y));
        }
        #endregion

        #region passability

        /// <summary>
        /// 一个 Tile 的可通行性.
        /// </summary>
        public TilePassability GroundPassability(Vector2Int coord)
        {
            // A missing tile makes the cell Blocked regardless of any building there.
            var tile = Data.GetTopTile(coord).Component;
            var passability = tile == null ? TilePassability.Blocked : tile.GetGroundPassability();
            var buildingP = Data.GetBuilding(coord).Component?.GetGroundPassability();
            // The tile's and the building's passability are combined by bitwise AND; with no
            // building, FreePass is the second operand.
            return passability & (buildingP == null ? TilePassability.FreePass : buildingP.Value);
        }

        public TilePassability AirPassability(Vector2Int coord)
        {
            // Air passability first requires that a tile exists on the Ground layer at this cell;
            // only then does it combine tile and building flags the same way GroundPassability
            // does.
            bool valid = Data.GetTile(TileSetting.TerrainLayers.Ground, coord);
            if (!valid) return TilePassability.Blocked;
            var tile = Data.GetTopTile(coord).Component;
            var passability = tile == null ? TilePassability.Blocked : tile.GetAirPassability();

            var buildingP = Data.GetBuilding(coord).Component?.GetAirPassability();
            return passability & (buildingP == null ? TilePassability.FreePass : buildingP.Value);
        }

        #endregion

        #region Map Helpers

        /// <summary>
        /// 坐标是否可以建造
        /// </summary>
        public bool CanBuild(Vector2Int coord)
        {
            // A void cell yields false through the null-coalescing operator, and any building on
            // the cell also forbids building.
            return (Data.GetTopTile(coord).Component?.CanBuild ?? false) && !Data.GetBuilding(coord);
        }

        /// <summary>
        /// 这个坐标是不是虚空的
        /// </summary>
        public bool IsVoid(Vector2Int coord)
        {
            return !Data.GetTopTile(coord);
        }

        /// <summary>
        /// 判断坐标是不是包含在地面层的. 如果是空则返回 false
        /// </summary>
        public bool IsGround(Vector2Int coord)
        {
            return Data.GetTopTile(coord).Component?.IsGround ?? false;
        }

        /// <summary>
        /// 判断坐标是不是平台. 
        /// </summary>
        public bool IsPlatform(Vector2Int coord)
        {
            return Data.GetTopTile(coord).Component?.IsPlatform ?? false;
        }

        /// <summary>
        /// 判断目标是否是有效地图边缘格子<br/>
        /// 如果传入空 tile, 返回false
        /// </summary>
        public bool IsEdge(Vector2Int coord)
        {
            // A cell is an edge when it is itself non-void and at least one of its four orthogonal
            // neighbours is void; diagonal neighbours are not checked.
            return (!IsVoid(coord)) && (IsVoid(coord + Vector2Int.up) || IsVoid(coord + Vector2Int.down) || IsVoid(coord + Vector2Int.left) || IsVoid(coord + Vector2Int.right));
        }

        /// <summary>
        /// 判断目标是否是传送器
        /// </summary>
        /// <param name="groupId">当目标是传送器时才可能有效</param>
        public bool IsTeleporter(Vector2Int coord, out int groupId)
        {
            var building = Data.GetBuilding(coord).Component;
            if (building && (building.Setting.BuildingType == BuildingSetting.BuildingTypes.Teleporter))
            {
                groupId = building.Setting.GroupId;
                return true;
            }
            // -1 marks "no group" whenever the cell holds no teleporter building.
            groupId = -1;
            return false;
        }
        #endregion

        #region Map Generation

        /// <summary>
        /// 初始化地图系统
        /// </summary>
        private void Map_Init()
        {
            // Builds the map in three stages: an optional centre ground, then each setting's
            // MinCount objects, then weighted random objects that steer the running difficulty.
            // Each placed group records a margin region in map_invalidTiles so later groups keep
            // their distance. The pathfinder is refreshed only after every group has been placed.
            var diffSetting = Game.PerDifficultySetting;
            var rnd = Game.Rnd;
            var mapRadius = Game.GameSetting.MapRadius;
            var mapObjSettings = diffSetting.MapObjectSettings;

            // 无效格子集合
            BufferSet<Vector2Int> map_invalidTiles = BufferSet<Vector2Int>.Spawn();

            // 中心场地
            if (Game.Data.EnableCenterGround)
            {
                // The centre ground setting's name comes from the game context; if no setting
                // matches, the centre ground is skipped.
                TileGroupSetting setting = SettingCenter.GetSetting<TileGroupSetting>(Game.Context.GetValue(F_Game.Game_CenterGroundTileGroupSettingName, FieldComponents.All, false).AsString());
                if (setting != null)
                {
                    var tilegroup = TileGroup.Spawn(setting);
                    Data.AddTileGroup(Vector2Int.zero, tilegroup, false);
                    markInvalidTiles(tilegroup.Component, Game.Data.CenterGroundMargin);
                    // Fog is opened around the centre ground using the map's visual range.
                    Data.OpenFog(tilegroup, Game.GameSetting.MapVisualRange);
                }
            }

            // 生成 地图对象
            if (Game.Data.EnableRandomMapObjects)
            {
                // The dictionary counts successful placements per setting. Settings with a
                // non-negative DifficultyScore go to the positive pool and the rest go to the
                // negative pool, so each setting is in exactly one pool.
                var mapObjectPool = BufferDict<MapObjectSetting, int>.Spawn();
                var mapObj_posPool = BufferList<MapObjectSetting>.Spawn();
                var mapObj_negPool = BufferList<MapObjectSetting>.Spawn();
                foreach (var setting in mapObjSettings)
                {
                    mapObjectPool.Add(setting, 0);
                    if (setting.DifficultyScore >= 0) mapObj_posPool.Add(setting);
                    if (setting.DifficultyScore < 0) mapObj_negPool.Add(setting);
                }

                // MinCount 对象
                foreach (var setting in mapObjSettings)
                {
                    if (setting.MinCount != null)
                    {
                        for (int i = 0; i < setting.MinCount.Value; i++)
                        {
                            // MinCount objects get 30 attempts each and never change the running
                            // difficulty, though they do count toward MaxCount.
                            Map_TryPlaceTerrainPiece(setting, 30);
                        }
                    }
                }

                // 地图对象生成策略
                float difficulty = Game.Data.MapDifficultyScore;
                // This is a number of attempts, not of placed objects; failed attempts still use
                // up iterations.
                for (int i = 0; i < Game.GameSetting.MapRandomTilegroupMaxCount; i++)
                {
                    // Draws from the positive pool while difficulty is at or below zero and from
                    // the negative pool otherwise, and each success adds the setting's score.
                    // Example: from 0, a +2 object gives 2, then two -1 objects give 1 and 0, and
                    // the next draw is positive again. A null draw is rejected by
                    // Map_TryPlaceTerrainPiece.
                    var setting = rnd.GetWeightedElement((difficulty <= 0) ? mapObj_posPool : mapObj_negPool, setting => setting.Weight);
                    if (Map_TryPlaceTerrainPiece(setting, 3))
                    {
                        difficulty += setting.DifficultyScore;
                    }
                }

                // 生成一个地图对象
                bool Map_TryPlaceTerrainPiece(MapObjectSetting setting, int chances)
                {
                    if (setting == null) return false;
                    bool success = false;

                    // One tile group is spawned per call and reused across every attempt; it is
                    // despawned only if all attempts fail.
                    var tg = TileGroup.Spawn(setting.TileGroupSetting);
                    int margin = setting.MapMargin;
                    Vector2Int RndCoord()
                    {
                        // Picks a Manhattan distance, ceil(clamp01(weighted value) × radius × 2),
                        // and splits it into x + y with random signs. Example: radius 10 and a
                        // value of 0.35 give 7; an x of 3 gives y = 4, and the result could be
                        // (-3, 4).
                        int distance = Mathf.CeilToInt(Mathf.Clamp01(rnd.LinearWeightedFloat(setting.PositionWeight, setting.PositionRange)) * mapRadius * 2f);
                        int x = rnd.GetInt(0, distance);
                        int y = distance - x;
                        return new Vector2Int(rnd.GetSign(0.5) * x, rnd.GetSign(0.5) * y);
                    }
                    bool TryPlaceTileGroup()
                    {
                        // A new orientation is chosen before every attempt so that the tiles'
                        // coordinates checked by canPlace reflect it.
                        tg.Component.Orientation = (Rotation4)Game.Rnd.GetInt(0, 3);
                        var cp = RndCoord();
                        // The group is positioned at the candidate coordinate before the check,
                        // because canPlace reads each tile's Coord.
                        TileGroup.SetTerrainObject(tg, null, cp);
                        if (canPlace(tg.Component, margin))
                        {
                            Data.AddTileGroup(cp, tg, false);
                            markInvalidTiles(tg.Component, margin);
                            return true;
                        }
                        return false;
                    }

                    for (int i = 0; i < chances; i++)
                    {
                        if (TryPlaceTileGroup())
                        {
                            success = true;
                            break;
                        }
                    }
                    if (success)
                    {
                        // When the count reaches MaxCount, the setting leaves its pool so later
                        // weighted draws cannot pick it.
                        mapObjectPool[setting]++;
                        if (setting.MaxCount != null)
                        {
                            if (mapObjectPool[setting] >= setting.MaxCount.Value)
                            {
                                ((setting.DifficultyScore >= 0) ? mapObj_posPool : mapObj_negPool).Remove(setting);
                            }
                        }
                    }
                    else
                        tg.Despawn();

                    return success;
                }

                // The pools are returned after the random stage; the local functions below can
                // still be called because they are captured closures.
                mapObjectPool.Dispose();
                mapObj_posPool.Dispose();
                mapObj_negPool.Dispose();


            }

            #region helpers

            // For every non-void tile, adds the diamond of cells within Manhattan distance margin
            // to map_invalidTiles. The diamonds are gathered in a temporary set first, so
            // overlapping diamonds add each cell once.
            void markInvalidTiles(TileGroup tilegroup, int margin)
            {
                using (BufferSet<Vector2Int> buffer = BufferSet<Vector2Int>.Spawn())
                {
                    foreach (var tile in tilegroup.Tiles)
                    {
                        if (!tile) continue; // 如果是 void tile 直接跳过
                        var xy = tile.Component.Coord;

                        // 根据 margin, 将保留一定距离的格子加入 invalidTiles
                        FillBuffer_Region(buffer, xy, margin);
                    }

                    map_invalidTiles.AddRange(buffer);
                }
            }

            // 判定目标是否可以放置
            bool canPlace(TileGroup tileGroup, int margin)
            {
                using (BufferSet<Vector2Int> buffer = BufferSet<Vector2Int>.Spawn())
                {
                    foreach (var tile in tileGroup.Tiles)
                    {
                        if (!tile) continue; // 如果是 void tile 直接跳过
                        var xy = tile.Component.Coord;
                        FillBuffer_Region(buffer, xy, margin);

                        // 首先，如果目标坐标在无效区中了，则返回
                        if (map_invalidTiles.Contains(xy)) return false;
                    }

                    // 首先判定放置区域中是否存在已放置的 tile 或者超出地图
                    foreach (var xy in buffer)
                    {
                        if (!Data.IsInMap(xy)) return false;
                        var tile = Data.GetTopTile(xy);
                        if (tile) return false;
                    }
                }
                return true;
            }

            // Adds every cell within Manhattan distance margin of coord. Margin 0 adds 1 cell,
            // margin 1 adds 5 and margin 2 adds 13; a negative margin adds nothing because the
            // loop bounds never overlap.
            void FillBuffer_Region(HashSet<Vector2Int> set, Vector2Int coord, int margin)
            {
                for (int i = -margin; i <= margin; i++)
                {
                    for (int j = -margin; j <= margin; j++)
                    {
                        if (Mathf.Abs(i) + Mathf.Abs(j) <= margin)
                            set.Add(coord + new Vector2Int(i, j));
                    }
                }
            }

            #endregion

            // Runs once after all placement, so pathfinding sees the finished map.
            Data.UpdatePathfinder();

            map_invalidTiles.Dispose();
        }

        #endregion


        public void LoadData(TerrainData data)
        {
            // Only swaps the data reference; it neither calls Data.OnEnterGame nor clears the path
            // graphs.
            Data = data;
        }

        #region path

        /// <summary>
        /// Holds one graph per PathfinderTypes value, filled in Awake.
        /// </summary>
        private Dictionary<PathfinderTypes, PathGraph> pathGraphs = new Dictionary<PathfinderTypes, PathGraph>();

        private PathGraph GetPathGraph(PathfinderTypes type)
        {
            // Indexing throws if the type was never registered, and Init is called on every fetch,
            // so each HasPath and GetPath query re-initialises the graph against this terrain.
            var graph = pathGraphs[type];
            graph.Init(this);
            return graph;
        }

        /// <summary>
        /// Only clears the graphs; they are initialised again by the next HasPath or GetPath query
        /// through GetPathGraph.
        /// </summary>
        public void UpdatePathField()
        {
            // clear pathGraphs
            foreach (var pathGraph in pathGraphs.Values)
            {
                pathGraph.Clear();
            }
        }

        public bool HasPath(PathfinderTypes pathfinderType, Vector2Int coord)
        {
            var graph = GetPathGraph(pathfinderType);
            return graph.HasPath(coord);
        }

        /// <summary>
        /// null:  unreachable
        /// </summary>
        public Path GetPath(PathfinderTypes pathfinderType, Vector2Int coord)
        {
            var graph = GetPathGraph(pathfinderType);
            return graph.GetPath(coord);
        }
        #endregion
        public enum PathfinderTypes
        {
            Standard,
            Fly
        }
    }

    /// <summary>
    /// Pooled path; the private constructor means instances come only from Spawn, and Dispose
    /// returns them to the pool, which clears the nodes and drops the terrain reference.
    /// </summary>
    public class Path : Utility.PoolSystem.IPoolCallback, System.IDisposable
    {
        #region pool

        private static Utility.PoolSystem.SimplePool<Path> Pool { get; } = new Utility.PoolSystem.SimplePool<Path>(() => new Path());
        #endregion

        #region static Spawn
        /// <summary>
        /// Each tuple is a coordinate and the step length from the previous node, and d_fromStart
        /// accumulates these lengths. Example: (A,0), (B,1), (C,1.4) give 0, 1 and 2.4. The first
        /// tuple's length is added too, so a non-zero first step offsets every total.
        /// </summary>
        public static Path Spawn(TerrainObject terrain, IEnumerable<(Vector2Int, float)> datas)
        {
            var path = Pool.Spawn();
            path.terrain = terrain;
            float s = 0;
            foreach (var data in datas)
            {
                s += data.Item2;
                var node = new PathNode()
                {
                    coord = data.Item1,
                    d_fromStart = s,
                    d_fromLast = data.Item2,
                };

                path.nodes.Add(node);
            }

            return path;
        }
        /// <summary>
        /// Returns an empty path that callers fill, as SpawnSubPath does.
        /// </summary>
        public static Path Spawn(TerrainObject terrain)
        {
            var path = Pool.Spawn();
            path.terrain = terrain;
            return path;
        }
        #endregion

        #region callbacks
        void Utility.PoolSystem.IPoolCallback.OnSpawn()
        {
            // Clearing again on spawn keeps a pooled instance from carrying nodes over even if it
            // was filled after despawn.
            nodes.Clear();
        }

        void Utility.PoolSystem.IPoolCallback.OnDespawn()
        {
            nodes.Clear();
            terrain = null;
        }
        #endregion

        #region Path
        public struct PathNode
        {
            public Vector2Int coord;
            public float d_fromLast;

            /// <summary>
            /// 从起点到当前 node 的的路径长度
            /// </summary>
            public float d_fromStart;
        }
        #endregion

        #region instance

        public TerrainObject terrain;

        public float TileSize { get; set; } = 1;

        public List<PathNode> nodes = new List<PathNode>();

        /// <summary>
        /// Throws on an empty path, as TotalLength does, because both index the node list directly.
        /// </summary>
        public Vector2Int StartCoord => nodes[0].coord;

        private Path() { }

        public bool Contains(Vector2Int coord)
        {
            // Linear scan over all nodes.
            return nodes.Any(node => node.coord == coord);
        }

        public float TotalLength => nodes[nodes.Count - 1].d_fromStart;

        public void Dispose()
        {
            Pool.Despawn(this);
        }

        /// <summary>
        /// The other path's first coordinate must equal this path's last one, and the joint node is
        /// appended again, so that coordinate appears twice. Example: this path ends at X with
        /// total 5 and the other is X(0), Y(1); the appended nodes are X(5) and Y(6).
        /// </summary>
        public void Concat(Path other)
        {
            if (nodes.Count == 0)
            {
                float offset = 0;
                foreach (var node in other.nodes)
                {
                    var c = node;
                    c.d_fromStart += offset;
                    nodes.Add(c);
                }
            }
            else
            {
                var lastNode = nodes[nodes.Count - 1];
                if (lastNode.coord == other.nodes[0].coord)
                {
                    lastNode.d_fromLast = other.nodes[0].d_fromLast;
                    var offset = lastNode.d_fromStart;
                    foreach (var node in other.nodes)
                    {
                        var c = node;
                        c.d_fromStart += offset;
                        nodes.Add(c);
                    }

                }
                else
                {
                    // Thrown whenever the endpoints differ; an empty other path fails earlier with
                    // an index error.
                    throw new System.Exception("Cannot concat path, the fist coord of the other path must be the same of the last coord");
                }
            }
        }

        /// <summary>
        /// Returns null for a position on another path. Otherwise copies from the position's node
        /// to the end, rebasing totals so that node starts at 0 while each node keeps its step
        /// length. Example: totals 0, 1, 2.4 from index 1 become 0, 1.4. The caller owns and must
        /// dispose the result.
        /// </summary>
        public Path SpawnSubPath(Position startPos)
        {
            if (startPos.Path != this) return null;
            var subPath = Path.Spawn(terrain);
            var sd = nodes[startPos.Index].d_fromStart;
            for (int i = startPos.Index; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var nn = new PathNode()
                {
                    coord = node.coord,
                    d_fromStart = node.d_fromStart - sd,
                    d_fromLast = node.d_fromLast
                };
                subPath.nodes.Add(nn);
            }
            return subPath;
        }

        public Position NewPosition()
        {
            return new Position(this, 0);
        }
        #endregion

        /// <summary>
        /// A value type, so copies advance independently. index is the last node reached and
        /// d_fromLastCoord is the distance travelled beyond it toward the next node.
        /// </summary>
        public struct Position
        {
            private Path path;
            private int index;
            private float d_fromLastCoord;
            private Vector2 direction;

            private Vector3 position;
            public Position(Path path, int index) : this()
            {
                this.path = path;
                this.index = index;


                // The world position starts at the path's first coordinate whatever index is
                // passed, and direction stays zero until the first Move.
                position = path.terrain.GetSurfacePosition(path.StartCoord);
            }

            /// <summary>
            /// null: 无效
            /// </summary>
            public Path Path => path;

            public bool IsValid => (path != null);

            public bool IsDone
            {
                get
                {
                    if (!IsValid) return true;
                    // An invalid position counts as done, so loops that wait on IsDone end at
                    // once.
                    return index == path.nodes.Count - 1;
                }
            }
            /// <summary>
            /// 相对于上一个坐标的距离
            /// </summary>
            public float DistanceFromLastCoord => d_fromLastCoord;

            /// <summary>
            /// 从路径起点开始已经走过了的距离
            /// </summary>
            public float DistanceFromStart
            {
                get
                {
                    if (!IsValid) return 0;
                    return path.nodes[index].d_fromStart + DistanceFromLastCoord;
                }
            }

            /// <summary>
            /// 还有多少可以走到目标
            /// </summary>
            public float DistanceRemain
            {
                get
                {
                    if (!IsValid) return 0;
                    return path.TotalLength - DistanceFromStart;
                }
            }

            /// <summary>
            /// 上次到的坐标
            /// </summary>
            public Vector2Int CoordOfLastNode => path.nodes.TryGet(index, Utility.ListEX.ClampOption.Both).coord;

            /// <summary>
            /// 当前坐标的节点
            /// </summary>
            public int Index => index;

            public Vector3 Pos => position;

            public Vector2 Dir => direction;

            /// <summary>
            /// Positive d moves forward and negative d moves back, crossing whole segments until
            /// the remainder fits inside one. Forward overshoot past the last node is discarded.
            /// Move(0) skips the loop but still refreshes the position and direction.
            /// </summary>
            public void Move(float d)
            {
                if (path == null) return;
                // 从坐标计算实际距离

                while (d != 0)
                {
                    var node = path.nodes[index];

                    if (d > 0)
                    {
                        // 如果已经到达最后的坐标，那么推进距离设定为 0
                        if (IsDone)
                        {
                            d = 0; break;
                        }

                        // 如果可以产生坐标移动
                        float d_nextNode = path.nodes[index + 1].d_fromLast;
                        // Example: steps 0, 1, 1.4 at index 0 with 0.5 travelled, and Move(1.2).
                        // Since 1.7 ≥ 1, d becomes 0.7 at index 1, and 0.7 < 1.4 leaves it 0.7
                        // into the next segment.
                        if (d + d_fromLastCoord >= d_nextNode)
                        {
                            d = d + d_fromLastCoord - d_nextNode;
                            d_fromLastCoord = 0;

                            index++;
                            continue;

                        }
                        else
                        {
                            d_fromLastCoord += d;
                            d = 0;
                            break;
                        }

                    }
                    else
                    {
                        // 若已经是第一个坐标，则归零
                        if (index == 0 && d + d_fromLastCoord <= 0)
                        {
                            d_fromLastCoord = 0;
                            d = 0;
                            break;
                        }

                        // 可能产生坐标退位
                        if (d + d_fromLastCoord < 0)
                        {
                            d += d_fromLastCoord;
                            d_fromLastCoord = path.nodes[index].d_fromLast;
                            index--;
                        }
                        else
                        {
                            d_fromLastCoord += d;
                            d = 0;
                            break;
                        }
                    }
                }

                // position 和 direction 更新
                var terrain = path.terrain; 
                // At the last node the position snaps to that node's surface and the direction is
                // reset to zero.
                if(IsDone)
                {

                    direction = default;
                    position = terrain.GetSurfacePosition(path.nodes[index].coord);
                }
                else
                {
                    var node_1 = path.nodes[index];
                    var node_2 = this.path.nodes[index + 1];

                    // The direction is the raw coordinate difference, not normalised. The
                    // interpolation fraction is the distance travelled over the next segment's
                    // length, applied between the two nodes' surface positions.
                    direction = node_2.coord - node_1.coord;
                    float f = d_fromLastCoord / node_2.d_fromLast;
                   
                    position = Vector3.Lerp(terrain.GetSurfacePosition(node_1.coord), terrain.GetSurfacePosition(node_2.coord), f);
                }
            }
        }
    }

}
