using System.Collections.Generic;
using BuildingSystem;
using DataSystem;
using UnityEngine;
using Utility.Math;
using Utility.PoolSystem;

namespace TerrainSystem
{
    /// <summary>
    /// Draws the roads along every spawner's path to the core, and, while EnableArrow is on
    /// (construction), arrows on each step showing where the monsters will walk.
    /// </summary>
    public class PathIndicator
    {
        private readonly TerrainObject terrain;
        private readonly List<UPRef> pieces = new List<UPRef>();
        private bool enableArrow;

        public PathIndicator(TerrainObject terrain)
        {
            this.terrain = terrain;
        }

        public bool EnableArrow
        {
            get => enableArrow;
            set
            {
                if (enableArrow == value) return;
                enableArrow = value;
                Update();
            }
        }

        /// <summary>Redraws from the current paths; call after the paths change.</summary>
        public void Update()
        {
            foreach (var piece in pieces) piece.Despawn();
            pieces.Clear();

            // The directions each road tile connects to, over all the paths through it.
            var roads = new Dictionary<Vector2Int, HashSet<Rotation4>>();
            foreach (var spawnerRef in terrain.Data.BuildingRefs_Spawner)
            {
                var spawner = spawnerRef.Component as Building_Spawner;
                var path = spawner?.GetPath();
                if (path == null) continue;
                var drawRoad = spawner.Setting.RoadDrawType == BuildingSetting.RoadDrawTypes.Standard;
                var nodes = path.nodes;
                for (int i = 0; i < nodes.Count; i++)
                {
                    var coord = nodes[i].coord;
                    if (drawRoad && !roads.ContainsKey(coord)) roads[coord] = new HashSet<Rotation4>();
                    if (i > 0 && drawRoad) roads[coord].Add(Rotation4.FromTo_Pos(coord, nodes[i - 1].coord));
                    if (i + 1 >= nodes.Count) continue;
                    var outDir = Rotation4.FromTo_Pos(coord, nodes[i + 1].coord);
                    if (drawRoad) roads[coord].Add(outDir);
                    if (enableArrow && i > 0)
                    {
                        var turn = (outDir - Rotation4.FromTo_Pos(nodes[i - 1].coord, coord)).DirIndex;
                        var arrow = turn == 1 ? InternalResources.Prefab_PathArrow_TurnLeft
                            : turn == 3 ? InternalResources.Prefab_PathArrow_TurnRight
                            : InternalResources.Prefab_PathArrow_Forward;
                        Place(arrow, coord, outDir);
                    }
                }
            }

            foreach (var road in roads)
            {
                Place(RoadPiece(road.Value, out var rotation), road.Key, rotation);
            }
        }

        /// <summary>
        /// The piece for a set of connected directions, and how it is turned: the straight piece
        /// runs forward-back, the turn joins back and left, the T-cross has no arm at the front.
        /// </summary>
        private static GameObject RoadPiece(HashSet<Rotation4> dirs, out Rotation4 rotation)
        {
            rotation = Rotation4.Forward;
            switch (dirs.Count)
            {
                case 2:
                    foreach (var dir in dirs)
                    {
                        if (dirs.Contains(dir + Rotation4.Backward))
                        {
                            rotation = dir;
                            return InternalResources.Prefab_Road_Straight;
                        }
                        // The turn piece joins back and left: its left arm goes to dir.
                        if (dirs.Contains(dir + (Rotation4)1))
                        {
                            rotation = dir + Rotation4.Right;
                            return InternalResources.Prefab_Road_TurnLeft;
                        }
                    }
                    break;
                case 3:
                    foreach (var dir in dirs)
                    {
                        if (!dirs.Contains(dir + Rotation4.Backward)) rotation = dir + Rotation4.Backward;
                    }
                    return InternalResources.Prefab_Road_TCross;
                case 4:
                    return InternalResources.Prefab_Road_Cross;
            }
            return InternalResources.Prefab_Road_Node;
        }

        private void Place(GameObject prefab, Vector2Int coord, Rotation4 rotation)
        {
            if (prefab == null) return;
            var position = terrain.GetSurfacePosition(coord);
            pieces.Add(PoolManager.Spawn(prefab, item =>
            {
                item.transform.position = position;
                item.transform.rotation = Quaternion.Euler(0, rotation.Angle, 0);
            }));
        }
    }
}
