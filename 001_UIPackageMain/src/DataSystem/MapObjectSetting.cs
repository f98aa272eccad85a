using Utility.DataSystem;
using Utility.Serializable;

namespace DataSystem
{
    /// <summary>
    /// A tile group scattered on the map at generation.
    /// </summary>
    public class MapObjectSettingObject : SettingScriptableObject<MapObjectSetting>
    {
        public TileGroupSettingObject tileGroup;

        public int requiredMinDifficulty;

        public float weight = 1;

        /// <summary>
        /// Zero or more makes the map harder, below zero easier.
        /// </summary>
        public float difficultyScore;

        public NullableInt minCount = null;

        public NullableInt maxCount = null;

        /// <summary>
        /// Free cells kept around the object.
        /// </summary>
        public int mapMargin = 1;

        /// <summary>
        /// Distance from the centre, as a fraction of twice the map radius: positionWeight plus a
        /// random spread of up to positionRange either way.
        /// </summary>
        public float positionWeight = 0.5f;

        public float positionRange = 0.5f;
    }

    public class MapObjectSetting : Setting<MapObjectSettingObject>
    {
        public TileGroupSetting TileGroupSetting => SettingObject.tileGroup?.GetSetting();

        public int RequiredMinDifficulty => SettingObject.requiredMinDifficulty;

        public float Weight => SettingObject.weight;

        public float DifficultyScore => SettingObject.difficultyScore;

        public int? MinCount => (int?)SettingObject.minCount;

        public int? MaxCount => (int?)SettingObject.maxCount;

        public int MapMargin => SettingObject.mapMargin;

        public float PositionWeight => SettingObject.positionWeight;

        public float PositionRange => SettingObject.positionRange;
    }
}
