using TerrainSystem;
using UnityEngine;

namespace BuildingSystem
{
    /// <summary>
    /// What the construction phase places on the terrain: a building or a tile group. Between
    /// Build_Start and placement it is a preview that follows the mouse.
    /// </summary>
    public interface IBuildable
    {
        void Despawn();

        /// <summary>A null coord hides the preview.</summary>
        void UpdatePosition(TerrainObject terrain, Vector2Int? coord);

        /// <summary>Turns by this many quarter turns.</summary>
        void Rotate(int rotation = 1);

        bool TryPlace(TerrainObject terrain, Vector2Int? coord);

        bool CanViewPlace(TerrainObject terrain, Vector2Int? coord);
    }
}
