/*
 * Holds the loot tuning for one loot level: quality weights and a chance table, both of which Init
 * wraps read-only.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    public class LootLevelSettingObject : SettingScriptableObject<LootLevelSetting>
    {
        public List<float> lootQualityWeights = new List<float>();
        public List<float> lootChances = new List<float>();
    }

    public class LootLevelSetting : Setting<LootLevelSettingObject>
    {
        protected override void Init() {
            LootQualityWeights = SettingObject.lootQualityWeights.ToReadOnly();
            LootChances = SettingObject.lootChances.ToReadOnly();
        }
        public ReadOnlyCollection<float> LootQualityWeights { get; private set; }
        public ReadOnlyCollection<float> LootChances { get; private set; }

        /// <summary>
        /// noLootCounter selects the entry from the raw list using ClampOption.Max. When TryGet
        /// reports failure, the chance is 1.
        /// </summary>
        public float GetLootChance(int noLootCounter) {
            if(!SettingObject.lootChances.TryGet(noLootCounter, out float result, ListEX.ClampOption.Max)) {
                return 1;
            }
            return result;
        }
    }
}
