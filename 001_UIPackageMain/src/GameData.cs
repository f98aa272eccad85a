/*
 * Holds the state of one run: life, currency, the difficulty and mode indices, the queue of
 * upcoming levels, supply and loot levels, equipment and system-plugin drop pools,
 * battle-preparation craft lists and terrain data. Init resets a run and builds levels, supply,
 * loot and plugin pools in that order. Setters raise change events or clear Game.Context so cached
 * field values are recomputed. Newtonsoft callbacks snapshot the terrain before saving and rebuild
 * owners, terrain and battle records after loading. Through IFieldSource the object supplies base
 * values for the level-reward fields from the current LevelSetting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

using Newtonsoft.Json;

using DataSystem;
using Fields;
using Utility;
using Utility.DataSystem;
using Utility.Random;
using static DataSystem.LevelSetting;

/// <summary>
/// OptIn means only members marked [JsonProperty] are saved. _game,
/// BuildingSetting_BuildingCraftSettingList_Dict, RecipeAndChipSettingList and OldOrNewEntryList
/// are not saved, and their contents come from calls after load.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GameData : IFieldSource
{
    private Game _game;

    private Game Game
    {
        // Main.Game is read on first access and cached; later accesses reuse the cached reference.
        get => _game ?? (_game = Main.Game);
    }

    [JsonProperty]
    public int Life { get; set; }

    [JsonProperty]
    private decimal _currency = 0;
    public decimal Currency
    {
        get { return _currency; }
        // The event fires on every assignment, including one that stores the same value, and
        // Init's reset to zero is one of these.
        set
        {
            _currency = value;
            this.Game.Context.InvokeEvent(Events_Game.Game_OnChange_Currency);
        }
    }

    [JsonProperty]
    public int SystemPluginRewardCount { get; set; } = 0;

    [JsonProperty]
    public int SystemPluginRefreshChances { get; set; } = 0;

    [JsonProperty]
    public int PurchasedGroundCount { get; set; }

    [JsonProperty]
    public int DrawCardCountUsingCurrency { get; set; }

    [JsonProperty]
    public int LevelReward_Currency { get; set; } = 0;

    [JsonProperty]
    public int ShieldCount { get; set; } = 0;

    [JsonProperty]
    public int AcidActivateMode { get; set; } = 0;

    [JsonProperty]
    public String CannotDrawnCardCategory { get; set; } = null;

    /// <summary>
    /// Init creates this storage only when it is null and then clears it, so a loaded storage
    /// object is reused.
    /// </summary>
    [JsonProperty]
    public StatusSystem.StatusStorage StatusStorage { get; private set; }

    #region Game Mode & Difficulty 玩法与难度

    [JsonProperty]
    public Inventory Inventory { get; private set; } = new Inventory();

    public Vector2Int TotalDifficultyLevelRange => Game.GameSetting.TotalDifficultyLevelRange;

    [JsonProperty]
    private int _difficultyIndex;
    /// <summary>
    /// 通过控制索引实现循环的效果，这个改变会触发一次Context清空并被下一次访问时重建。
    /// </summary>
    public int DifficultyIndex
    {
        get { return _difficultyIndex; }
        set
        {
            // The raw value is compared before it is wrapped, so a value that wraps to the current
            // index, such as 3 with 3 settings and index 0, still clears the context.
            if (_difficultyIndex != value)
            {
                var count = Game.GameSetting.PerDifficultySettings.Count;
                // Wraps in both directions. With 3 settings, 4 gives (1 + 3) % 3 = 1 and -1 gives
                // (-1 + 3) % 3 = 2.
                _difficultyIndex = (value % count + count) % count;
                // Clearing drops cached context values that depend on the difficulty; they are
                // rebuilt on the next read.
                Game.Context.Clear();
            }
        }
    }

    public GameSetting.PerDifficultySetting PerDifficultySetting
        => Game.GameSetting.PerDifficultySettings.TryGet(DifficultyIndex);

    public int DifficultyLevel => DifficultyIndex;

    public List<DifficultySetting> GameModeSettingList
        => Game.GameSetting.DifficultyLevel_ModeList_Dict.TryGetValue(DifficultyIndex);

    public DifficultySetting GameModeSetting => GameModeSettingList?.TryGet(GameModeIndex);

    [JsonProperty]
    private int _gameModeIndex;
    /// <summary>
    /// 通过控制索引实现循环的效果，这个改变会触发一次Context清空并被下一次访问时重建。
    /// </summary>
    public int GameModeIndex
    {
        get { return _gameModeIndex; }
        set
        {
            // When the current difficulty has no mode list, the assignment is ignored and the
            // index keeps its old value.
            if (_gameModeIndex != value && GameModeSettingList != null)
            {
                var count = GameModeSettingList.Count;
                // Wraps like DifficultyIndex, but over the number of modes for the current
                // difficulty.
                _gameModeIndex = (value % count + count) % count;
                Game.Context.Clear();
            }
        }
    }

    #endregion Game Mode & Difficulty 玩法与难度

    #region Level & Game Stage 关卡与游戏阶段
    [JsonProperty]
    public int LevelNumber { get; private set; }

    [JsonProperty]
    public int GameStage { get; private set; }

    [JsonProperty]
    private LevelSetting _levelSetting;
    public LevelSetting LevelSetting
    {
        get { return _levelSetting; }
        private set
        {
            _levelSetting = value;
            // Clearing the field-source cache makes the reward fields that GetData reads from
            // LevelSetting return the new level's values.
            this.Game.Context.ClearCache_FieldSources();
        }
    }

    [JsonProperty]
    public List<LevelSetting> LevelQueue { get; private set; } = new List<LevelSetting>();

    /// <summary>
    /// Copies Standard, Boss and UnLocker levels from the mode in order. A BossPlaceholder becomes
    /// a random boss from the pool for the stage given by how many levels are already queued, and
    /// it is dropped when that stage has no pool. Other categories are skipped.
    /// </summary>
    private void InitLevels()
    {
        LevelQueue.Clear();

        foreach (var setting in Game.GameModeSetting.LevelSettings)
        {
            switch (setting.Category)
            {
                case LevelSetting.Categorys.Standard:
                case LevelSetting.Categorys.Boss:
                case LevelSetting.Categorys.UnLocker:
                    LevelQueue.Add(setting);
                    break;
                case LevelSetting.Categorys.BossPlaceholder:
                    // Example: with GameStages [3, 6] and 4 levels already queued, 4 exceeds 3 but
                    // not 6, so the boss comes from stage 1.
                    var stage = GetLevelStage(LevelQueue.Count);
                    if (Game.GameSetting.LevelSettings_Boss_ByGameStage.TryGetValue(stage, out var list))
                        LevelQueue.Add(Game.Rnd.GetElement(list));
                    break;
            }
        }
        // 关卡计数器：使用“下一关卡”数字。
        this.LevelNumber = 0;
        // The first queued level becomes the current one and is removed, so LevelQueue holds only
        // the levels still to come while LevelNumber stays 0.
        this.LevelSetting = LevelQueue.FirstOrDefault();
        LevelQueue.RemoveAt(0);
    }

    /// <summary>
    /// Returns the index of the first threshold that levelNumber does not exceed, or list.Count
    /// when it exceeds all of them. With [3, 6], levels 0–3 give 0, 4–6 give 1 and 7 or more give
    /// 2.
    /// </summary>
    private int GetLevelStage(int levelNumber)
    {
        var list = this.Game.GameModeSetting.GameStages;
        for (int i = 0; i < list.Count; i++)
        {
            if (levelNumber <= list[i])
                return i;
        }
        return list.Count;
    }

    /// <summary>
    /// The elite comes from the pool for the stage of the current LevelNumber and is placed before
    /// the next boss. Nothing is inserted when that stage has no elite pool.
    /// </summary>
    public void InsertEliteLevel(bool immediately = false)
    {
        var delay = immediately ? 0 : this.Game.GameSetting.MapEliteDelay;

        var stage = GetLevelStage(this.LevelNumber);
        if (Game.GameSetting.LevelSettings_Elite_ByGameStage.TryGetValue(stage, out var list))
        {
            LevelSetting setting = Game.Rnd.GetElement(list);
            InsertLevel(setting, delay, true);
        }
    }

    /// <summary>
    /// delay = 0时是第一个，delay = 1时则在第二个。
    /// </summary>
    public void InsertLevel(LevelSetting levelSetting, int delay = 0, bool insertBeforeBoss = false)
    {
        if (levelSetting == null)
            return;
        if (insertBeforeBoss)
        {
            // Caps delay at the first boss's index so the level lands no later than just before
            // that boss. Example: delay 3 with the boss at index 1 inserts at 1 and moves the boss
            // to 2.
            var bossIndex = GetNextBossLevelCounter();
            if (bossIndex >= 0)
                delay = Mathf.Min(delay, bossIndex);
        }
        LevelQueue.Insert(delay, levelSetting);
    }

    /// <summary>
    /// Returns the queue index of the first Boss (0 means the boss is the next level), or -1 when
    /// none is queued.
    /// </summary>
    public int GetNextBossLevelCounter()
    {
        for (int i = 0; i < LevelQueue.Count; i++)
        {
            if (LevelQueue[i].Category == Categorys.Boss)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Moves the next queued level into LevelSetting. When the queue is empty it returns false and
    /// changes nothing.
    /// </summary>
    public bool TryProceedLevel()
    {
        if (LevelQueue.Count == 0)
            return false;

        LevelSetting = LevelQueue[0];
        LevelQueue.RemoveAt(0);

        // Elite levels do not advance LevelNumber, so GetLevelStage counts only non-elite levels.
        if (this.LevelSetting.Category != Categorys.Elite)
            LevelNumber++;

        return true;
    }

    /// <summary>
    /// Replaces the current level with the mode's test level without touching LevelQueue or
    /// LevelNumber.
    /// </summary>
    public bool TryEnterTestLevel()
    {
        LevelSetting setting = Game.GameModeSetting.testLevelSetting;

        if (setting != null)
        {
            LevelSetting = setting;
            return true;
        }
        return false;
    }

    #endregion Level & Game Stage 关卡与游戏阶段

    #region Supply & Level 补给等级

    [JsonProperty]
    private int _supplyCount = 0;
    public int SupplyCount
    {
        get => _supplyCount;
        set
        {
            // Negative values are stored as 0.
            _supplyCount = Mathf.Max(0, value);
            this.Game.Context.InvokeEvent(Events_Game.Game_OnChange_SupplyChance);
        }
    }

    [JsonProperty]
    private int _supplyLevel = 1;
    public int SupplyLevel
    {
        get => _supplyLevel;
        set
        {
            // The stored value is kept between 1 and MaxSupplyLevel.
            _supplyLevel = Mathf.Clamp(value, 1, this.Game.GameSetting.MaxSupplyLevel);
            this.Game.Context.InvokeEvent(Events_Game.Game_OnChange_SupplyLevel);
        }
    }

    public bool IsAtMaxSupplyLevel => SupplyLevel >= this.Game.GameSetting.MaxSupplyLevel;

    /// <summary>
    /// The table used depends on the context field Game_UseAdvanceSupplyTable, so the result
    /// changes when that field changes.
    /// </summary>
    public SupplyLevelSetting SupplyLevelSetting
        => Game.GameSetting.GetSupplyLevelSetting(SupplyLevel,
            Game.Context.GetValue(F_Game.Game_UseAdvanceSupplyTable)
            .AsBool());

    private void InitSupply()
    {
        SupplyCount = 0;
        SupplyLevel = 1;
    }
    #endregion Supply & Level 补给等级

    #region Loot & Rarity 战利品表与稀有度
    [JsonProperty]
    private int _lootLevel = 0;
    public int LootLevel
    {
        get => _lootLevel;
        set
        {
            // The lower bound is 1, so InitLoot's assignment of 0 stores 1 whenever MaxLootLevel
            // is at least 1.
            _lootLevel = Mathf.Clamp(value, 1, this.Game.GameModeSetting.MaxLootLevel);
            this.Game.Context.InvokeEvent(Events_Game.Game_OnChange_LootLevel);
        }
    }

    public LootLevelSetting CurrentLootLevelSetting
        => this.Game.GameModeSetting.LootLevelSettings.TryGet(LootLevel);

    [JsonProperty]
    public int FastForwardCounter { get; set; }

    [JsonProperty]
    public int NoLootLevelCounter { get; set; }

    [JsonProperty]
    public ReadOnlyCollection<EquipmentSetting> EligibleEquipmentSettings { get; private set; }

    private void InitLoot()
    {
        LootLevel = 0;
        FastForwardCounter = 0;
        NoLootLevelCounter = 0;

        // An equipment setting is eligible when the current difficulty index meets its
        // RequiredMinDifficulty and its unlock is recorded in StatisticsManager.
        var commonSettings = SettingCenter.GetSettings<EquipmentSetting>(s => DifficultyIndex >= s.RequiredMinDifficulty && StatisticsManager.Get_PerEquipment_unlock(s.SettingName));

        using (var list = BufferSet<EquipmentSetting>.Spawn(commonSettings))
        {
            // Any eligible setting that is another eligible setting's DowngradeVersion is dropped.
            // If A.DowngradeVersion is B and both are eligible, only A remains.
            var removeSet = list.Select(s => s.DowngradeVersion);
            // 合并其中的降级版本
            EligibleEquipmentSettings = list.Where(s => !removeSet.Contains(s)).ToReadOnly();
        }

        // Every rarity gets a pool, even an empty one. Existing lists are cleared and refilled
        // instead of replaced, so holders of a list see the new contents.
        foreach (EquipmentSetting.Rarities rarity in Enum.GetValues(typeof(EquipmentSetting.Rarities)))
        {
            if (!LootPools.TryGetValue(rarity, out var list))
            {
                list = new List<EquipmentSetting>();
                LootPools[rarity] = list;
            }
            list.Clear();
            list.AddRange(EligibleEquipmentSettings.Where(s => s.Rarity == rarity));
        }
    }

    [JsonProperty]
    public Dictionary<EquipmentSetting.Rarities, List<EquipmentSetting>> LootPools { get; private set; } = new Dictionary<EquipmentSetting.Rarities, List<EquipmentSetting>>();

    /// <summary>
    /// Removing a setting keeps it from being drawn again in this run. A null setting, a missing
    /// rarity or an absent item is ignored.
    /// </summary>
    public void RemoveEquipmentFromDropPool(EquipmentSetting setting)
    {
        if (setting == null)
            return;
        if (LootPools.TryGetValue(setting.Rarity, out var _list))
            _list.Remove(setting);
    }

    #endregion Loot & Rarity 战利品表与稀有度


    #region System Plugin 系统插件

    [JsonProperty]
    public Dictionary<SystemPluginSetting.Rarities, List<SystemPluginSetting>> SystemPluginPools { get; private set; } = new Dictionary<SystemPluginSetting.Rarities, List<SystemPluginSetting>>();

    /// <summary>
    /// Fills one pool per rarity with the current difficulty's plugins that are unlocked and not on
    /// the mode's blacklist. A null mode or blacklist counts as not blacklisted.
    /// </summary>
    private void InitSystemPluginPool()
    {
        foreach (SystemPluginSetting.Rarities rarity in EnumEX.GetValues<SystemPluginSetting.Rarities>())
        {
            if (!SystemPluginPools.TryGetValue(rarity, out var _list))
            {
                _list = new List<SystemPluginSetting>();
                SystemPluginPools[rarity] = _list;
            }

            _list.Clear();
            if (Game.PerDifficultySetting.SystemPluginSettings_ByRarity.TryGetValue(rarity, out var sourceList))
                _list.AddRange(sourceList.Where(s => StatisticsManager.Get_PerSystemPlugin_unlock(s.SettingName) && !(GameModeSetting?.BlackList_SystemPluginSettings?.Contains(s) ?? false)));
        }
    }

    /// <summary>
    /// Picks by weight using each plugin's GetWeight(LevelNumber). The pool indexer expects the
    /// rarity key to exist, which InitSystemPluginPool provides for every enum value.
    /// </summary>
    public SystemPluginSetting Plugin_GetByRarity(SystemPluginSetting.Rarities rarity, bool withFallback = false)
    {
        SystemPluginSetting _Plugin_GetByRarity(SystemPluginSetting.Rarities _rarities)
        {
            var list = SystemPluginPools[_rarities];
            return Game.Rnd.GetWeightedElement(list, s => s.GetWeight(LevelNumber));
        }

        var setting = _Plugin_GetByRarity(rarity);
        // The fallback only swaps Common and Rare; other rarities get no second try.
        if (setting == null && withFallback)
        {
            switch (rarity)
            {
                case SystemPluginSetting.Rarities.Common:
                    setting = _Plugin_GetByRarity(SystemPluginSetting.Rarities.Rare);
                    break;
                case SystemPluginSetting.Rarities.Rare:
                    setting = _Plugin_GetByRarity(SystemPluginSetting.Rarities.Common);
                    break;
                default:
                    break;
            }
        }

        return setting;
    }

    public SystemPluginSetting Plugin_GetRandomFromPool()
    {
        // Chooses Common or Rare with equal chance, so null comes back only when both pools
        // produce null.
        return Plugin_GetByRarity(Game.Rnd.GetBool(0.5) ? SystemPluginSetting.Rarities.Common : SystemPluginSetting.Rarities.Rare, true);
    }

    public void Plugin_RemoveFromPool(SystemPluginSetting setting)
    {
        if (setting == null)
            return;
        if (SystemPluginPools.TryGetValue(setting.Rarity, out var _list))
            _list.Remove(setting);
    }
    #endregion System Plugin 系统插件

    #region Survivor 幸存者
    [JsonProperty]
    public Game_Battle.SaveData BattleData = new Game_Battle.SaveData();

    [JsonProperty]
    public Game_Construction.SaveData ConstructionData { get; set; } = new Game_Construction.SaveData();
    #endregion Survivor 幸存者

    #region Building Craft 建造工艺

    [JsonProperty]
    public List<EquipmentSystem.Equipment> SharedEquipments = new List<EquipmentSystem.Equipment>();

    public Dictionary<BuildingSetting, List<BuildingCraftSetting>> BuildingSetting_BuildingCraftSettingList_Dict { get; private set; }
        = new Dictionary<BuildingSetting, List<BuildingCraftSetting>>();

    public List<BuildingCraftSetting> RecipeAndChipSettingList = new();
    public List<SystemPluginSystem.BattlePreparationEntry> OldOrNewEntryList = new();

    /// <summary>
    /// Init does not call this method. It picks entries from the player's saved picks when battle
    /// preparation is unlocked, otherwise one entry per original craft setting. It then maps each
    /// building to the craft settings that have a component matching its name, and finally appends
    /// unlocked recipes and chips as their flags allow.
    /// </summary>
    public void InitPreBattlePreparation()
    {
        RecipeAndChipSettingList.Clear();
        OldOrNewEntryList.Clear();
        BuildingSetting_BuildingCraftSettingList_Dict.Clear();

        if (EnableBattlePreparation)
        {
            //从玩家数据持久化数据中取
            var optionEntryPicked = SaveCenter.Data?.PlayerData?.BattlePreparationEntry_Picked;
            if (optionEntryPicked != null)
                OldOrNewEntryList.AddRange(optionEntryPicked);
        }
        else
        {
            //取出所有原先的，手动生成
            var settings = SettingCenter.GetSettings<BuildingCraftSetting>(s => s.IsOriginalCraftSetting).Select(s => new SystemPluginSystem.BattlePreparationEntry(s));
            OldOrNewEntryList.AddRange(settings);
        }

        foreach (var buildingSetting in SettingCenter.GetSettings<BuildingSetting>())
        {
            // GetOrNew adds a list for every building, so a building with no matches still maps to
            // an empty list.
            var newList = BuildingSetting_BuildingCraftSettingList_Dict.GetOrNew(buildingSetting);
            foreach (var entry in OldOrNewEntryList)
            {
                bool hit = false;
                // Entries whose Setting is null add nothing to any building's list.
                if (entry.Setting != null)
                {
                    foreach (var component in entry.Setting.Components)
                    {
                        if (component.IsMatch(buildingSetting.SettingName))
                        {
                            hit = true;
                            break;
                        }
                    }
                    if (hit)
                        newList.Add(entry.Setting);
                }
            }
        }

        if (EnableBattlePreparationRecipe)
            RecipeAndChipSettingList.AddRange(SettingCenter.GetSettings<BuildingCraftSetting>(s => StatisticsManager.Get_PerBattlePreparation_unlock(s.SettingName) && s.EntryType == BuildingCraftSetting.EntryTypes.Recipe));
        if (EnableBattlePreparationChip)
            RecipeAndChipSettingList.AddRange(SettingCenter.GetSettings<BuildingCraftSetting>(s => StatisticsManager.Get_PerBattlePreparation_unlock(s.SettingName) && s.EntryType == BuildingCraftSetting.EntryTypes.Chip));
    }

    #endregion Building Craft 建造工艺

    #region Terrain & Generation 地形与生成

    /// <summary>
    /// 用在检查地形是否被侵占的逻辑，数字越大，地形越不受侵占。
    /// </summary>
    public int CenterGroundMargin => _game.Context.GetValue(F_Game.Game_CenterGroundMargin).AsInt(0);

    /// <summary>
    /// 计算难度加分时，将加分条件下放给地图动态调整，来避免独特的组合被难度数值制约。
    /// </summary>
    public int MapDifficultyScore => _game.Context.GetValue(F_Game.Game_MapDifficultyScore).AsInt(0);

    [JsonProperty]
    private TerrainSystem.TerrainData terrainData;

    [OnSerializing]
    private void OnSerializingMethod(StreamingContext context)
    {
        // Copies the live terrain into the saved field just before it is written, so the save
        // holds the current map.
        terrainData = Game.Terrain.Data;
    }

    [OnSerialized]
    private void OnSerializedMethod(StreamingContext context)
    {
    }

    [OnDeserializing]
    private void OnDeserializingMethod(StreamingContext context)
    {
        // The instance is registered before its fields are filled, so SaveCenter.GameData points
        // to it from the start of loading.
        SaveCenter.GameData = this;
    }

    [OnDeserialized]
    private void OnDeserializedMethod(StreamingContext context)
    {
        // Owners are set back to the current Game on the storage and on each status after load.
        StatusStorage.Owner = Game;
        foreach (StatusSystem.Status status in StatusStorage.Statuses)
        {
            status.Owner = Game;
        }

        // The terrain is loaded and the pathfinder updated before BattleData.LoadRecord runs,
        // since the record is loaded against that terrain data. IsLoaded is set only after all of
        // this.
        Game.Terrain.LoadData(terrainData);
        Game.Terrain.Data.UpdatePathfinder();

        BattleData.LoadRecord(Game.Terrain.Data);
        Game.IsLoaded = true;
    }
    #endregion Terrain & Generation 地形与生成


    #region Unlock & ProgressPoint 解锁系统与进度点


    /// <summary>
    /// Returns the last unlock setting, in list order, whose progressPoint is at or below
    /// ProgressPointLast, or null when none qualifies.
    /// </summary>
    public DataSystem.UnlockSetting CurrentUnlockSetting
        => Game.GameSetting.UnlockSettings.LastOrDefault(u => u.progressPoint <= ProgressPointLast);

    /// <summary>
    /// True when any reached unlock setting enables the feature. Example: thresholds 0, 10, 20 with
    /// ProgressPointLast 15 check the first two settings. The same rule applies to the four flags
    /// below.
    /// </summary>
    public bool EnableSystemPlugins
        => Game.GameSetting.UnlockSettings.Count(u => u.progressPoint <= ProgressPointLast) == 0 ? false : Game.GameSetting.UnlockSettings.Where(u => u.progressPoint <= ProgressPointLast).Sum(u => u.enableSystemPlugins ? 1 : 0) > 0;

    public bool EnableRandomMapObjects
        => Game.GameSetting.UnlockSettings.Count(u => u.progressPoint <= ProgressPointLast) == 0 ? false : Game.GameSetting.UnlockSettings.Where(u => u.progressPoint <= ProgressPointLast).Sum(u => u.enableRandomMapObjects ? 1 : 0) > 0;

    public bool EnableBattlePreparation
        => Game.GameSetting.UnlockSettings.Count(u => u.progressPoint <= ProgressPointLast) == 0 ? false : Game.GameSetting.UnlockSettings.Where(u => u.progressPoint <= ProgressPointLast).Sum(u => u.enableBattlePreparation ? 1 : 0) > 0;

    public bool EnableBattlePreparationRecipe
        => Game.GameSetting.UnlockSettings.Count(u => u.progressPoint <= ProgressPointLast) == 0 ? false : Game.GameSetting.UnlockSettings.Where(u => u.progressPoint <= ProgressPointLast).Sum(u => u.enableBattlePreparation_Recipe ? 1 : 0) > 0;

    public bool EnableBattlePreparationChip
        => Game.GameSetting.UnlockSettings.Count(u => u.progressPoint <= ProgressPointLast) == 0 ? false : Game.GameSetting.UnlockSettings.Where(u => u.progressPoint <= ProgressPointLast).Sum(u => u.enableBattlePreparation_Chip ? 1 : 0) > 0;

    public bool EnableCenterGround
        => Game.Context.GetValue(F_Game.Game_EnableCenterGround).AsBool();

    public int ProgressPointCurrent => StatisticsManager.ProgressPointCurrent;
    public int ProgressPointLast => StatisticsManager.ProgressPointLast;
    public int ProgressPointMax => _game.GameSetting.ProgressPoint_Max;

    #endregion Unlock & ProgressPoint 解锁系统与进度点


    /// <summary>
    /// Resets the run. Counters are reset first, then levels, supply, loot and plugin pools are
    /// built. The context is cleared near the end so cached field values are recomputed from the
    /// new state.
    /// </summary>
    public void Init()
    {
        StatusStorage = StatusStorage ?? new StatusSystem.StatusStorage(this);
        StatusStorage.Clear();

        Life = Game.GameSetting.InitLife;
        Currency = decimal.Zero;
        SystemPluginRewardCount = 0;
        SystemPluginRefreshChances = 0;
        PurchasedGroundCount = 0;
        LevelReward_Currency = 0;
        ShieldCount = 0;
        AcidActivateMode = 0;
        CannotDrawnCardCategory = null;
        DrawCardCountUsingCurrency = 0;

        InitLevels();
        InitSupply();
        InitLoot();
        InitSystemPluginPool();
        // Resets each battle-preparation entry the player has picked and saved, so the new run
        // starts with fresh entries.
        SaveCenter.Data?.PlayerData?.BattlePreparationEntry_Picked?.ForEach(s => s.Reset());

        this.Game.Context.Clear();
        this.SharedEquipments.Clear();
    }
    #region DataField Source 数据字段源
    #region 数据字段基值
    string IFieldSource.Name => "GameData";

    /// <summary>
    /// Only base-field queries with one of the listed ResultKeys are answered. Any other query sets
    /// isInterested to false and returns the default value.
    /// </summary>
    DataValue IFieldSource.GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
    {
        isInterested = true;
        if (fieldQuery.Setting.IsBase)
        {
            switch (fieldQuery.Setting.ResultKey)
            {
                case nameof(F_Game.Game_Reward_Currency):
                    return (DataValue)this.LevelReward_Currency;

                case nameof(F_Game.Game_Reward_Platform):
                    // This value and the next four come from the current LevelSetting, so they
                    // change when a new level is entered.
                    return (DataValue)this.LevelSetting.PlatformReward;

                case nameof(F_Game.Game_Reward_Ground):
                    return (DataValue)this.LevelSetting.GroundReward;

                case nameof(F_Game.Game_Reward_Ground_1x1):
                    return (DataValue)this.LevelSetting.GroundReward_1x1;

                case nameof(F_Game.Game_Reward_Spawner):
                    return (DataValue)this.LevelSetting.SpawnerReward;

                case nameof(F_Game.Game_Reward_LootLevel):
                    return (DataValue)this.LevelSetting.LootLevelReward;
            }
        }

        isInterested = false;
        return default(DataValue);
    }

    #endregion
    #endregion


}
