/*
 * Builds a grid graph over the terrain's coordinates and finds least-cost routes to the core
 * buildings. Init creates one pooled node per kept coordinate and links neighbours through
 * CanAddAsNeighbor, checking each direction on its own. It also adds zero-cost links between
 * teleporters of the same group, then floods backwards from the first core to mark which nodes can
 * reach it. GetPath(from, to) runs a cost-ordered search over exit links, and the multi-target
 * overloads chain such searches leg by leg. GetPath(from) tries the visiting orders over up to
 * three cores and caches the shortest. Clear must run before Init can rebuild, since Init returns
 * at once while inited is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.DataStructure;
using Utility.PoolSystem;

namespace TerrainSystem
{
    public class PathGraph
    {
        /// <summary>
        /// Shared by every graph instance; Clear returns nodes to it, and OnSpawn resets them when
        /// they come back out.
        /// </summary>
        static SimplePool<PathNode> Pool { get; } = new SimplePool<PathNode>();

        /// <summary>
        /// Set by Init and reset only by Clear; while it is true, further Init calls do nothing.
        /// </summary>
        protected bool inited;

        /// <summary>
        /// One node per coordinate accepted by KeepNode, keyed by world coordinate.
        /// </summary>
        protected Dictionary<Vector2Int, PathNode> nodes = new Dictionary<Vector2Int, PathNode>();

        /// <summary>
        /// Core building coordinates in the order the terrain lists them; GetPath(from) routes
        /// through all of them.
        /// </summary>
        protected List<Vector2Int> distinations = new List<Vector2Int>();

        /// <summary>
        /// Cache for GetPath(from) that also stores null results, so a failed start is not searched
        /// again until Clear. The graph owns these paths and disposes them in Clear.
        /// </summary>
        protected Dictionary<Vector2Int, Path> paths = new Dictionary<Vector2Int, Path>();

        protected TerrainObject terrain;

        /// <summary>
        /// Priority queue reused by every search on this graph, keyed by accumulated cost.
        /// </summary>
        SortedLinkedList<float, PathNode> sortedLinkedList = new SortedLinkedList<float, PathNode>();

        protected class PathNode : IPoolCallback
        {
            public Vector2Int coord;

            /// <summary>
            /// exits are nodes this one can move into; enters are nodes that can move into this
            /// one.
            /// </summary>
            public List<NeighborData> exits = new List<NeighborData>();

            public List<NeighborData> enters = new List<NeighborData>();

            /// <summary>
            /// True when the node can reach the first core, as marked by the flood at the end of
            /// Init.
            /// </summary>
            public bool connectToCore;

            void IPoolCallback.OnDespawn()
            {
                exits.Clear();
                enters.Clear();
            }

            void IPoolCallback.OnSpawn()
            {
                exits.Clear();
                enters.Clear();
                connectToCore = false;
            }
        }

        protected struct NeighborData
        {
            public PathNode node;

            /// <summary>
            /// 1 for a grid step, 0 for a teleporter jump.
            /// </summary>
            public float pathCost;

            public NeighborData(PathNode node, float pathCost)
            {
                this.node = node;
                this.pathCost = pathCost;
            }
        }

        public void Clear()
        {
            inited = false;
            // Nodes go back to the shared pool before the dictionary is emptied, so no entry is
            // left pointing at a recycled node.
            foreach (var item in nodes.Values) Pool.Despawn(item);
            nodes.Clear();
            distinations.Clear();
            // Cached entries can be null for starts that had no route, hence the null check.
            foreach (var item in paths) item.Value?.Dispose();
            paths.Clear();
        }

        public void Init(TerrainObject terrain)
        {
            if (inited) return;
            inited = true;
            this.terrain = terrain;

            foreach (var item in terrain.Data.BuildingRefs_Core)
            {
                distinations.Add(item.Component.Coord);
            }

            // With no core there is nothing to route to: the graph stays empty, HasPath is false
            // everywhere, and inited still stays set.
            if (distinations.Count <= 0) return;

            foreach (var coord in terrain.Data.Coords)
            {
                var tileRef = terrain.Data.GetTopTile(coord);
                if (KeepNode(coord))
                {
                    var node = Pool.Spawn();
                    node.coord = coord;
                    nodes[coord] = node;
                }
            }
            using (var buffer = BufferSet<Vector2Int>.Spawn())
            {
                foreach (var node in nodes.Values)
                {
                    CollectCoord(node.coord, buffer);
                    foreach (var target in buffer)
                    {
                        if (nodes.TryGetValue(target, out var targetNode))
                        {
                            // Each direction is tested on its own because passability can be
                            // one-way; a one-way tile can give A an exit into B while B gets no
                            // exit back into A.
                            if (CanAddAsNeighbor(node.coord, target))
                            {
                                node.exits.Add(new NeighborData(targetNode, 1f));
                            }
                            if (CanAddAsNeighbor(target, node.coord))
                            {
                                node.enters.Add(new NeighborData(targetNode, 1f));
                            }
                        }
                    }
                    // The buffer is reused for the next node, so it must be emptied here.
                    buffer.Clear();

                    // Every other teleporter with the same group id becomes both an exit and an
                    // enter at cost 0, so a jump adds nothing to a route's cost.
                    if (terrain.IsTeleporter(node.coord, out var groupId))
                    {
                        foreach (var item in terrain.Data.BuildingRefs_Teleporter)
                        {
                            var building = item.Component;
                            if (building.Setting.GroupId == groupId)
                            {
                                var otherCoord = building.Coord;
                                // Skipping the teleporter itself avoids a self-link.
                                if (otherCoord == node.coord) continue;
                                node.exits.Add(new NeighborData(nodes[otherCoord], 0f));
                                node.enters.Add(new NeighborData(nodes[otherCoord], 0f));
                            }
                        }
                    }
                }
            }

            // Breadth-first flood from the first core that follows enters, that is, moves taken
            // backwards. Any node it marks can therefore walk forward to that core, and the set
            // keeps each node from being queued twice.
            using (var set = BufferSet<PathNode>.Spawn())
            using (var queue = BufferQueue<PathNode>.Spawn())
            {
                var node = nodes[distinations[0]];
                queue.Enqueue(node);
                set.Add(node);
                while (queue.Count > 0)
                {
                    var n = queue.Dequeue();
                    n.connectToCore = true;
                    foreach (var item in n.enters)
                    {
                        var foreNode = item.node;
                        if (!set.Contains(foreNode))
                        {
                            queue.Enqueue(item.node);
                            set.Add(foreNode);
                        }
                    }
                }
            }
        }

        protected virtual void CollectCoord(Vector2Int coord, HashSet<Vector2Int> set)
        {
            set.Add(coord + Vector2Int.up);
            set.Add(coord + Vector2Int.down);
            set.Add(coord + Vector2Int.left);
            set.Add(coord + Vector2Int.right);
        }

        /// <summary>
        /// 判断一个方向是否可以作为一个节点的目标
        /// </summary>
        protected virtual bool CanAddAsNeighbor(Vector2Int from, Vector2Int to)
        {
            var from_passability = terrain.GroundPassability(from);
            var to_passability = terrain.GroundPassability(to);
            return from_passability.CanExit(from, to) && to_passability.CanEnter(from, to);
        }

        protected virtual bool KeepNode(Vector2Int coord)
        {
            return true;
        }

        public bool HasPath(Vector2Int from)
        {
            // Coordinates without a node have no path; when no core exists, that covers every
            // coordinate.
            var node = nodes.TryGetValue(from);
            if (node == null) return false;
            return node.connectToCore;
        }

        public Path GetPath(Vector2Int from, Vector2Int to)
        {
            // visited maps each reached node to its best known cost, the node it was reached from,
            // and the cost of that last step. For example, a step from the start onto a teleporter
            // costs 1 and the jump to its partner costs 0, so the partner is recorded at cost 1
            // with the first teleporter as its predecessor.
            using (var visited = BufferDict<PathNode, (float, PathNode, float)>.Spawn())
            {
                bool found = false;
                var startNode = nodes[from];
                // The start has cost 0 and no predecessor; the null predecessor is what ends the
                // walk-back below.
                sortedLinkedList.Add(0, startNode);
                visited[startNode] = (0, null, 0f);
                while (sortedLinkedList.Count > 0)
                {
                    var data = sortedLinkedList.Pop();
                    var node = data.Value;
                    // Entries come out lowest cost first, so the search can stop as soon as the
                    // target is popped.
                    if (node.coord == to)
                    {
                        found = true;
                        break;
                    }
                    foreach (var item in node.exits)
                    {
                        // A node's cost is set when it is first reached and lowered whenever a
                        // cheaper route to it is found.
                        var cost = visited[node].Item1 + item.pathCost;
                        if (!visited.ContainsKey(item.node) || cost < visited[item.node].Item1)
                        {
                            visited[item.node] = (cost, node, item.pathCost);
                            sortedLinkedList.Add(cost, item.node);
                        }
                    }
                }
                // An early break leaves entries in the shared list, and clearing it keeps them out
                // of the next search.
                sortedLinkedList.Clear();

                if (found)
                {
                    // Predecessors are followed from the target back to the start, and the stack
                    // reverses that order so the start comes first. Each coordinate is paired with
                    // the cost of the step into it, which is 0 for the start.
                    using (var stack = BufferStack<(Vector2Int, float)>.Spawn())
                    {
                        var curNode = nodes[to];
                        do
                        {
                            var data = visited[curNode];
                            stack.Push((curNode.coord, data.Item3));
                            curNode = data.Item2;
                        }
                        while (curNode != null);
                        return Path.Spawn(terrain, stack);
                    }
                }
                else
                {
                    // An unreachable target yields null; a caller that gets a non-null path owns
                    // it and must dispose it.
                    return null;
                }
            }
        }

        public Path GetPath(Vector2Int coord_0, Vector2Int coord_1, Vector2Int coord_2)
        {
            // Legs are joined in order. The second leg is disposed once it has been appended, and
            // the first is disposed if the second fails, so a null result leaves nothing
            // undisposed.
            var path = GetPath(coord_0, coord_1);
            if (path == null) return null;
            var path2 = GetPath(coord_1, coord_2);
            if (path2 == null)
            {
                path.Dispose();
                return null;
            }
            path.Concat(path2);
            path2.Dispose();
            return path;
        }

        public Path GetPath(Vector2Int from, params Vector2Int[] targets)
        {
            // Each later leg starts at the previous target, so the route visits the targets in
            // array order.
            if (targets.Length == 0) return null;
            var path = GetPath(from, targets[0]);
            if (path == null) return null;
            for (int i = 1; i < targets.Length; i++)
            {
                var path2 = GetPath(targets[i - 1], targets[i]);
                if (path2 == null)
                {
                    path.Dispose();
                    return null;
                }
                path.Concat(path2);
                path2.Dispose();
            }
            return path;
        }

        public Path GetPath(Vector2Int from)
        {
            // A cached result, whether null or not, is returned without searching again.
            if (!paths.TryGetValue(from, out var path))
            {
                if (!HasPath(from))
                {
                    path = null;
                }
                else if (distinations.Count == 1)
                {
                    path = GetPath(from, distinations[0]);
                }
                else if (distinations.Count == 2)
                {
                    // Both visiting orders are tried and the shorter is kept. A null path always
                    // loses, and equal lengths pick the order that starts at the second core,
                    // because the comparison is strict.
                    var target_0 = distinations[0];
                    var target_1 = distinations[1];
                    var path_0 = GetPath(from, target_0, target_1);
                    var path_1 = GetPath(from, target_1, target_0);
                    if (path_0 == null && path_1 == null) path = null;
                    else if (path_1 == null || path_0?.TotalLength < path_1?.TotalLength)
                    {
                        path = path_0;
                        path_1?.Dispose();
                    }
                    else
                    {
                        path = path_1;
                        path_0?.Dispose();
                    }
                }
                else if (distinations.Count == 3)
                {
                    // All six visiting orders of three cores are tried. The strict comparison
                    // keeps the earliest of equally short routes, and every route not chosen is
                    // disposed.
                    var target_0 = distinations[0];
                    var target_1 = distinations[1];
                    var target_2 = distinations[2];
                    using (var list = BufferList<Path>.Spawn())
                    {
                        list.Add(GetPath(from, target_0, target_1, target_2));
                        list.Add(GetPath(from, target_0, target_2, target_1));
                        list.Add(GetPath(from, target_1, target_0, target_2));
                        list.Add(GetPath(from, target_1, target_2, target_0));
                        list.Add(GetPath(from, target_2, target_0, target_1));
                        list.Add(GetPath(from, target_2, target_1, target_0));

                        int? shortestIndex = null;
                        for (int i = 0; i < list.Count; i++)
                        {
                            var item = list[i];
                            if (item == null) continue;
                            if (!shortestIndex.HasValue ||
                                list[shortestIndex.Value].TotalLength > item.TotalLength)
                            {
                                shortestIndex = i;
                            }
                        }

                        for (int i = 0; i < list.Count; i++)
                        {
                            if (i != shortestIndex) list[i]?.Dispose();
                        }

                        path = shortestIndex.HasValue ? list[shortestIndex.Value] : null;
                    }
                }
                else path = null;
                // More than three cores get no route; whatever the result is, it is cached per
                // start coordinate.
                paths[from] = path;
            }
            return path;
        }
    }
}
