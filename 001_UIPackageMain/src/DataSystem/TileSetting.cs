/*
 * Describes one kind of terrain tile as an asset: its prefab, which terrain layer it sits on, its
 * surface height, how passable it is for ground and for air movement, and whether it may be built
 * on. TileSetting passes each field through unchanged as a read-only property.
 */
using TerrainSystem;
using UnityEngine;
using Utility.DataSystem;

namespace DataSystem
{
    public class TileSettingObject : SettingScriptableObject<TileSetting>
    {
        /// <summary>
        /// The prefab carries a Tile component whose settingObject refers back to this asset.
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// A new asset starts on the Ground layer.
        /// </summary>
        public TileSetting.TerrainLayers terrainLayer = TileSetting.TerrainLayers.Ground;

        public float surfaceHeight;

        public TilePassability groundPassability;

        public TilePassability airPassability;

        /// <summary>
        /// Building is allowed unless an asset turns it off.
        /// </summary>
        public bool canBuild = true;
    }

    public class TileSetting : Setting<TileSettingObject>
    {
        public enum TerrainLayers
        {
            Ground,
            Platform
        }

        public GameObject Prefab => SettingObject.prefab;

        public TerrainLayers TerrainLayer => SettingObject.terrainLayer;

        public float SurfaceHeight => SettingObject.surfaceHeight;

        public TilePassability GroundPassability => SettingObject.groundPassability;

        public TilePassability AirPassability => SettingObject.airPassability;

        public bool CanBuild => SettingObject.canBuild;
    }
}
