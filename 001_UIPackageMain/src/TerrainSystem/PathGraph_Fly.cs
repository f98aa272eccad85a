/*
 * The same routing graph, but links follow each tile's air passability instead of its ground
 * passability, and every coordinate is kept as a node.
 */
using UnityEngine;

namespace TerrainSystem
{
    public class PathGraph_Fly : PathGraph
    {
        protected override bool CanAddAsNeighbor(Vector2Int from, Vector2Int to)
        {
            var from_passability = terrain.AirPassability(from);
            var to_passability = terrain.AirPassability(to);
            return from_passability.CanExit(from, to) && to_passability.CanEnter(from, to);
        }

        protected override bool KeepNode(Vector2Int coord)
        {
            return true;
        }
    }
}
