/*
 * Builds the game-wide configuration from one GameSettingObject. Init turns its raw lists into
 * read-only collections and derives lookup tables from them and from other settings held by
 * SettingCenter. Difficulty modes are read first, because the overall level range, the per-level
 * mode lists and one PerDifficultySetting per level all come from them. Buildings are indexed by
 * type, supply level and upgrade link, and elite and boss levels by game stage. Every property
 * with a private setter is assigned only in Init, so Init must run before any of them is read; the
 * simple getters pass straight through to the setting object.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;
using Utility.DataSystem;
namespace DataSystem
{
    public class GameSetting : Setting<GameSettingObject>
    {
        protected override void Init() {
            this.TimeScales = SettingObject.timeScales.ToReadOnly();
            this.GameModeSettings = SettingObjectUtility.TakeSettings(SettingObject.modeSettings, fromWhiteList: true).ToReadOnly();

            // Unlike the other collections, this is a plain mutable dictionary. Every level from
            // min to max is visited once, including levels that no mode covers.
            this.DifficultyLevel_ModeList_Dict = new Dictionary<int, List<DifficultySetting>>();
            // Gathers both ends of every mode's DifficultyLevelRange into a temporary buffer that
            // the using block disposes, so min and max span all modes. Example: ranges (0,3) and
            // (2,5) give min 0 and max 5.
            using (var pack = BufferSet<int>.Spawn()) {
                foreach (var mode in GameModeSettings) {
                    pack.Value.Add(mode.DifficultyLevelRange.x);
                    pack.Value.Add(mode.DifficultyLevelRange.y);
                }
                // With no modes the buffer is empty and both bounds fall back to 0. This gives a
                // single level 0 instead of the exception that Min or Max would raise on an empty
                // sequence.
                int min = pack.Value.Count == 0 ? 0 : pack.Value.Min();
                int max = pack.Value.Count == 0 ? 0 : pack.Value.Max();
                this.TotalDifficultyLevelRange = new UnityEngine.Vector2Int(min, max);
                for (int i = min; i <= max; i++) {
                    // Adds every mode whose inclusive range contains i. With ranges (0,3) and
                    // (2,5), level 2 gets both modes and level 4 gets only the second.
                    DifficultyLevel_ModeList_Dict.GetOrNew(i).AddRange(GameModeSettings.Where(mode => i >= mode.DifficultyLevelRange.x && i <= mode.DifficultyLevelRange.y));
                }
                // Creates one entry per level from min to max, so list index k holds level min +
                // k. With min 0 and max 5 there are six entries and index equals level; a nonzero
                // min shifts the index.
                this.PerDifficultySettings = Enumerable.Range(min, max - min + 1).Select(i => new PerDifficultySetting(this, i)).ToReadOnly();
            }

            SupplyLevelSettings = SettingObjectUtility.TakeSettings(SettingObject.supplyLevelSettings, fromWhiteList: false).ToReadOnly();
            SupplyLevelSettings_Advance = SettingObjectUtility.TakeSettings(SettingObject.supplyLevelSettings_advance, fromWhiteList: false).ToReadOnly();

            // Every BuildingSetting known to SettingCenter feeds the four building lookups below.
            IEnumerable<BuildingSetting> bSettings = SettingCenter.GetSettings<BuildingSetting>();
            // Grouping creates keys only for building types and supply levels that have at least
            // one building, so lookups must expect a missing key.
            BuildingSettings_ByType = bSettings.GroupBy(s => s.BuildingType).ToReadOnlyDictionary();
            BuildingSettings_BySupplyLevel = bSettings.GroupBy(s => s.SupplyLevel).ToReadOnlyDictionary();
            // Only buildings with an UpgradeTarget get an entry. The downgrade table on the next
            // line holds the same pairs with key and value swapped.
            BuildingUpgradeDict = bSettings.Where(s => s.UpgradeTarget != null).ToReadOnlyDictionary(s => s, s => s.UpgradeTarget);
            BuildingDowngradeDict = BuildingUpgradeDict.ToReadOnlyDictionary(pair => pair.Value, pair => pair.Key);

            // Only Elite and Boss levels are indexed, each keyed by GameStage. Levels of any other
            // category cannot be reached through these tables.
            LevelSettings_Elite_ByGameStage = SettingCenter.GetSettings<LevelSetting>(s => s.Category == LevelSetting.Categorys.Elite).GroupBy(s => s.GameStage).ToReadOnlyDictionary();
            LevelSettings_Boss_ByGameStage = SettingCenter.GetSettings<LevelSetting>(s => s.Category == LevelSetting.Categorys.Boss).GroupBy(s => s.GameStage).ToReadOnlyDictionary();


            UnlockSettings = SettingObjectUtility.TakeSettings(SettingObject.unlockSettings, fromWhiteList: false).ToReadOnly();
            // Highest progressPoint among the unlock settings, truncated to int, so 12.7 becomes
            // 12. It is 0 when there are none, because Max would throw on an empty list.
            ProgressPoint_Max = UnlockSettings.Count == 0 ? 0 : (int)UnlockSettings.Max(s => s.progressPoint);

            Unlock_EquipmentSettings = SettingObjectUtility.TakeSettings(SettingObject.unlock_EquipmentSettingObjects, fromWhiteList: false).ToReadOnly();
            Unlock_SystemPluginSettings = SettingObjectUtility.TakeSettings(SettingObject.unlock_SystemPluginSettingObjects, fromWhiteList: false).ToReadOnly();
            Unlock_BattlePreparationRecipes = SettingObjectUtility.TakeSettings(SettingObject.unlock_BattlePreparationRecipes, fromWhiteList: false).ToReadOnly();
            Unlock_BattlePreparationChips = SettingObjectUtility.TakeSettings(SettingObject.unlock_BattlePreparationChips, fromWhiteList: false).ToReadOnly();
            // Unlike the unlock lists above, this takes every BuildingCraftSetting from
            // SettingCenter rather than only the entries listed on the setting object.
            AllBuildingCraftSettings = SettingCenter.GetSettings<BuildingCraftSetting>().ToReadOnly();

            Effectors = SettingObjectUtility.TakeSettings(SettingObject.effectors, fromWhiteList: true).ToReadOnly();
            EventActions = SettingObjectUtility.TakeSettings(SettingObject.eventActions, fromWhiteList: true).ToReadOnly();
        }
        #region IDataFieldProvider
        protected override DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested) {
            // Set before the branch so that the flip-chances answer reports interest. The base
            // call assigns its own value through the out parameter.
            isInterested = true;
            // Only queries with component type None are answered here; everything else, and any
            // unmatched key, falls through to the base lookup.
            if (fieldQuery.Setting.ComponentType == FieldComponents.None) {
                switch (fieldQuery.Setting.ResultKey) {
                    case nameof(Fields.F_Game.Game_Supply_FlipChances):
                        return SettingObject.flipChances;

                }
            }
            return base.GetData(context, fieldQuery, out isInterested);
        }
        #endregion
        public string Version => SettingObject.version;
        public float UI_HoverTriggerTime => SettingObject.ui_HoverTriggerTime;
        public float UI_DialogueSustainTime => SettingObject.ui_DialogueSustainTime;
        public float UI_DialogueTyingEffectInterval => SettingObject.ui_DialogueTyingEffectInterval;
        public ReadOnlyCollection<float> TimeScales { get; private set; }
        public float UnlockProgressBarMoveSpeed => SettingObject.unlockProgressBarMoveSpeed;
        public FairyGUI.EaseType UnlockProgressBarMoveEase => SettingObject.unlockProgressBarMoveEase;
        public int MapRadius => SettingObject.mapRadius;
        public int MapRandomTilegroupMaxCount => SettingObject.mapRandomTilegroupMaxCount;
        public int MapVisualRange => SettingObject.mapVisualRange;
        public int MapEliteDelay => SettingObject.mapEliteDelay;
        public int InitLife => SettingObject.initLife;


        /// <summary>
        /// Records which content is available at one difficulty level. Tile groups, equipment and
        /// map objects keep the settings whose RequiredMinDifficulty is at or below the level, so a
        /// higher level never sees fewer of them.
        /// </summary>
        public class PerDifficultySetting {
            public PerDifficultySetting(GameSetting gameSetting, int difficultyIndex) {
                int level = difficultyIndex;
                this.TilegroupSettings_ByCategory = SettingCenter
                    .GetSettings<TileGroupSetting>(s => level >= s.RequiredMinDifficulty)
                    .GroupBy(s => s.Category).ToReadOnlyDictionary();

                this.EquipmentSettings = SettingCenter.GetSettings<EquipmentSetting>(s => level >= s.RequiredMinDifficulty).ToReadOnly();
                // System plugins also have an optional upper bound. A null AllowedMaxDifficulty
                // means no limit; otherwise the level must not exceed it.
                this.SystemPluginSettings_ByRarity = SettingCenter
                    .GetSettings<SystemPluginSetting>(s => level >= s.RequiredMinDifficulty && (s.AllowedMaxDifficulty == null || level <= s.AllowedMaxDifficulty))
                    .GroupBy(s => s.Rarity)
                    .ToReadOnlyDictionary();

                // Indexing the Platform key requires at least one Platform tile group available at
                // this level. Without one, the dictionary has no such key and the indexer throws
                // KeyNotFoundException.
                this.TileGroupSettings_PlatformSupply = TilegroupSettings_ByCategory[TileGroupSetting.Categorys.Platform].Where(tg => tg.CanGainAsSupply).ToReadOnly();
                this.MapObjectSettings = SettingCenter.GetSettings<MapObjectSetting>(s => level >= s.RequiredMinDifficulty).ToReadOnly();
            }
            public ReadOnlyDictionary<TileGroupSetting.Categorys, ReadOnlyCollection<TileGroupSetting>> TilegroupSettings_ByCategory { get; private set; }
            public ReadOnlyCollection<EquipmentSetting> EquipmentSettings { get; private set; }
            public ReadOnlyDictionary<SystemPluginSetting.Rarities, ReadOnlyCollection<SystemPluginSetting>> SystemPluginSettings_ByRarity { get; private set; }
            public ReadOnlyCollection<TileGroupSetting> TileGroupSettings_PlatformSupply { get; private set; }
            public ReadOnlyCollection<MapObjectSetting> MapObjectSettings { get; private set; }
        }
        public ReadOnlyCollection<PerDifficultySetting> PerDifficultySettings { get; private set; }

        public ReadOnlyCollection<DifficultySetting> GameModeSettings { get; private set; }
        public int DifficultyLevel_UnlockAll => SettingObject.difficultyLevel_UnlockAll;
        public int DifficultyLevel_UltimateChallenge => SettingObject.difficultyLevel_UltimateChallenge;
        public Dictionary<int, List<DifficultySetting>> DifficultyLevel_ModeList_Dict { get; private set; }

        /// <summary>
        /// Inclusive lowest and highest difficulty level over all modes; it is (0,0) when there are
        /// no modes.
        /// </summary>
        public UnityEngine.Vector2Int TotalDifficultyLevelRange { get; private set; }


        public ReadOnlyCollection<SupplyLevelSetting> SupplyLevelSettings { get; private set; }
        public ReadOnlyCollection<SupplyLevelSetting> SupplyLevelSettings_Advance { get; private set; }


        /// <summary>
        /// Supply levels are zero-based indexes into SupplyLevelSettings, so the top level is Count
        /// - 1, or -1 when the list is empty. JsonIgnore keeps this derived value out of JSON
        /// output.
        /// </summary>
        [JsonIgnore]
        public int MaxSupplyLevel => SupplyLevelSettings.Count - 1;
        /// <summary>
        /// When useAdvance is set, the advance list is tried first with ClampOption.None. A null
        /// result from it falls back to the standard list, whose lookup uses ClampOption.Default.
        /// </summary>
        public SupplyLevelSetting GetSupplyLevelSetting(int level, bool useAdvance) {
            SupplyLevelSetting result = null;
            if (useAdvance) {
                result = SupplyLevelSettings_Advance.TryGet(level, ListEX.ClampOption.None);
            }
            return result ?? SupplyLevelSettings.TryGet(level, ListEX.ClampOption.Default);
        }

        public ReadOnlyDictionary<BuildingSetting.BuildingTypes, ReadOnlyCollection<BuildingSetting>> BuildingSettings_ByType { get; private set; }
        public ReadOnlyDictionary<int, ReadOnlyCollection<BuildingSetting>> BuildingSettings_BySupplyLevel { get; private set; }

        public ReadOnlyDictionary<BuildingSetting, BuildingSetting> BuildingUpgradeDict { get; private set; }
        public ReadOnlyDictionary<BuildingSetting, BuildingSetting> BuildingDowngradeDict { get; private set; }

        public ReadOnlyDictionary<int, ReadOnlyCollection<LevelSetting>> LevelSettings_Elite_ByGameStage { get; private set; }
        public ReadOnlyDictionary<int, ReadOnlyCollection<LevelSetting>> LevelSettings_Boss_ByGameStage { get; private set; }

        public ReadOnlyCollection<UnlockSetting> UnlockSettings { get; private set; }

        public ReadOnlyCollection<EquipmentSetting> Unlock_EquipmentSettings { get; private set; }
        public ReadOnlyCollection<SystemPluginSetting> Unlock_SystemPluginSettings { get; private set; }
        public ReadOnlyCollection<BuildingCraftSetting> Unlock_BattlePreparationRecipes { get; private set; }
        public ReadOnlyCollection<BuildingCraftSetting> Unlock_BattlePreparationChips { get; private set; }
        public int ProgressPoint_Max { get; private set; }
        /// <summary>
        /// Public mutable list that Init neither fills nor clears; it starts empty.
        /// </summary>
        public List<EquipmentSetting> unlockedEquipmentSettingList = new List<EquipmentSetting>();
        public ReadOnlyCollection<BuildingCraftSetting> AllBuildingCraftSettings { get; private set; }

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }
    }
}
