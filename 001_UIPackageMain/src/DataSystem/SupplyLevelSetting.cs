/*
 * Holds one supply level's upgrade cost and its weights, indexed by level. GetWeight looks a
 * weight up with ClampOption.Throw; the BuildingSetting overload uses the building's SupplyLevel
 * as the index.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    public class SupplyLevelSettingObject : SettingScriptableObject<SupplyLevelSetting>
    {
        public int upgradeCost;
        public List<float> weights = new List<float>();
    }

    public class SupplyLevelSetting : Setting<SupplyLevelSettingObject>
    {
        public int UpgradeCost => SettingObject.upgradeCost;
        public float GetWeight(int drawCardLevel) {
            return SettingObject.weights.TryGet(drawCardLevel, ListEX.ClampOption.Throw);
        }
        public float GetWeight(BuildingSetting setting) {
            return GetWeight(setting.SupplyLevel);
        }
    }
}
