/*
 * Holds the effect prefabs a tile group shows when it is placed and when it is removed, each with
 * its own duration; the setting side only reads these asset fields through properties.
 */
using UnityEngine;
using Utility.DataSystem;

namespace DataSystem
{
    /// <summary>
    /// Effects of a tile group, found by the tile group's setting name.
    /// </summary>
    public class TileGroupAdditionalSettingObject : SettingScriptableObject<TileGroupAdditionalSetting>
    {
        public GameObject vfx_Place;
        /// <summary>
        /// Starts at 2 on a new asset, as does duration_vfx_Remove.
        /// </summary>
        public float duration_vfx_Place = 2;
        public GameObject vfx_Remove;
        public float duration_vfx_Remove = 2;
    }

    public class TileGroupAdditionalSetting : Setting<TileGroupAdditionalSettingObject>
    {
        public GameObject VFX_Place => SettingObject.vfx_Place;
        public float duration_vfx_Place => SettingObject.duration_vfx_Place;
        public GameObject VFX_Remove => SettingObject.vfx_Remove;
        public float duration_vfx_Remove => SettingObject.duration_vfx_Remove;
    }
}
