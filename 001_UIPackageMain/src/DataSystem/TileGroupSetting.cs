/*
 * Defines a tile group as an asset: its category, its build rules, and a layout of tiles and
 * buildings in coordinates local to the group. At Init the setting turns the two layout lists into
 * read-only tables keyed by coordinate, so callers look up a cell directly instead of scanning
 * entries. The building list yields two tables, settings and orientations, that share their keys.
 * The other properties pass the asset's fields through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Utility.DataSystem;
using Utility.Math;

namespace DataSystem
{
    public class TileGroupSettingObject : SettingScriptableObject<TileGroupSetting>
    {
        public TileGroupSetting.Categorys category;

        public int requiredMinDifficulty;

        /// <summary>
        /// True on a new asset unless the designer turns it off.
        /// </summary>
        public bool canGainAsSupply = true;

        public bool canOverlap;

        public bool canCompleteOverlap;

        /// <summary>
        /// The layout, in coordinates local to the group.
        /// </summary>
        public List<TileEntry> tiles = new List<TileEntry>();

        public List<BuildingEntry> buildings = new List<BuildingEntry>();

        [Serializable]
        public class TileEntry
        {
            public Vector2Int coord;
            public TileSettingObject tile;
        }

        [Serializable]
        public class BuildingEntry
        {
            public Vector2Int coord;
            public BuildingSettingObject building;
            /// <summary>
            /// Copied at Init into BuildingOrientations under the same coordinate as the building.
            /// </summary>
            public Rotation4 orientation;
        }
    }

    public class TileGroupSetting : Setting<TileGroupSettingObject>, IBuildableSetting
    {
        /// <summary>
        /// Items treat every category but Platform as ground.
        /// </summary>
        public enum Categorys
        {
            General,
            Ground,
            Ground_1x1,
            Platform
        }

        /// <summary>
        /// Entries with a missing setting are left out; a later entry on the same coordinate
        /// replaces an earlier one.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            var tiles = new Dictionary<Vector2Int, TileSetting>();
            foreach (var entry in SettingObject.tiles)
            {
                // The null-conditional check skips both a null list element and an entry with no
                // tile asset; GetSetting turns the asset into its TileSetting.
                if (entry?.tile != null) tiles[entry.coord] = entry.tile.GetSetting();
            }
            var buildings = new Dictionary<Vector2Int, BuildingSetting>();
            var orientations = new Dictionary<Vector2Int, Rotation4>();
            foreach (var entry in SettingObject.buildings)
            {
                // Skipping before either write keeps the two building tables in step: a coordinate
                // gets an orientation only when it also gets a building, which is what guarantees
                // BuildingOrientations shares BuildingSettings' keys.
                if (entry?.building == null) continue;
                buildings[entry.coord] = entry.building.GetSetting();
                orientations[entry.coord] = entry.orientation;
            }
            // The tables are built only here, so these properties stay null until Init has run;
            // wrapping them read-only stops callers from changing the layout.
            TileSettings = new ReadOnlyDictionary<Vector2Int, TileSetting>(tiles);
            BuildingSettings = new ReadOnlyDictionary<Vector2Int, BuildingSetting>(buildings);
            BuildingOrientations = new ReadOnlyDictionary<Vector2Int, Rotation4>(orientations);
        }

        public Categorys Category => SettingObject.category;

        public int RequiredMinDifficulty => SettingObject.requiredMinDifficulty;

        public bool CanGainAsSupply => SettingObject.canGainAsSupply;

        public bool CanOverlap => SettingObject.canOverlap;

        public bool CanCompleteOverlap => SettingObject.canCompleteOverlap;

        public ReadOnlyDictionary<Vector2Int, TileSetting> TileSettings { get; private set; }

        public ReadOnlyDictionary<Vector2Int, BuildingSetting> BuildingSettings { get; private set; }

        /// <summary>
        /// Holds every key of BuildingSettings.
        /// </summary>
        public ReadOnlyDictionary<Vector2Int, Rotation4> BuildingOrientations { get; private set; }
    }
}
