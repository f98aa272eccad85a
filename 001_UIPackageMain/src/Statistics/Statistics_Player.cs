/*
 * Holds a player's saved play statistics, serialized with Newtonsoft.Json in opt-in mode so only
 * [JsonProperty] members are written and read. Collections live in private serialized fields
 * behind public getters that recreate an empty collection when the field is null, as after loading
 * a save whose JSON holds null for it. The current run's Statistics_Game is stored here too, and
 * two elapsed-time values are computed from stored dates and Main.CurrentDataTime.
 */
using System;
using System.Collections.Generic;
using DataSystem;
using Newtonsoft.Json;
using SystemPluginSystem;
using UnityEngine.Serialization;
using Utility.DataStructure;

namespace Statistics {
/// <summary>
/// 游玩统计
/// </summary>
[JsonObject (MemberSerialization = MemberSerialization.OptIn)]
public class Statistics_Player {
    /// <summary>
    /// Only members marked [JsonProperty] are serialized, so a new field without the attribute is
    /// not saved.
    /// </summary>
    [JsonProperty]
    public int difficulty_lastPassed; //上次通关的难度级别
    [JsonProperty]
    public int difficulty_highestPassed; //历史最高通关难度级别

    [JsonProperty]
    public int difficulty_lastPlayed; //上次游玩的难度级别【也可以用于创建关卡】
    [JsonProperty]
    public int gameMode_lastPlayed;

    [JsonProperty]
    public float time_inGame;
    [JsonProperty]
    public float time_inBattle;

    [JsonProperty]
    public int MonsterKillTotalCount;

    [JsonProperty]
    public int progressPointLast; //上一个难度的到达的进度点位
    [JsonProperty]
    public int progressPointCurrent; //当前难度到达的进度点位

    [JsonProperty]
    private HashSet<string> achievements_unlocked = new HashSet<string> ();
    /// <summary>
    /// The getter replaces a null field with an empty set and stores it, so callers never see null
    /// even when the loaded data held null.
    /// </summary>
    public HashSet<string> Achievements_unlocked =>
        achievements_unlocked ?? (achievements_unlocked = new HashSet<string> ());

    [JsonProperty]
    private Statistics_Game currentStatisticsGame = new Statistics_Game ();
    public Statistics_Game CurrentStatisticsGame {
        // Same null guard; the setter accepts null, and the next get then replaces it with a fresh
        // Statistics_Game.
        get => currentStatisticsGame ?? (currentStatisticsGame = new Statistics_Game ());
        set => currentStatisticsGame = value;
    }
    [JsonProperty]
    private Dictionary<int, Statistics_PerDifficulty> statistics_perDifficulty =
        new Dictionary<int, Statistics_PerDifficulty> ();
    /// <summary>
    /// Statistics_PerDifficulty is a struct, so the dictionary hands out copies: to change a count,
    /// read the entry, modify it and assign it back under its key.
    /// </summary>
    public Dictionary<int, Statistics_PerDifficulty> Statistics_perDifficulty =>
        statistics_perDifficulty ?? (statistics_perDifficulty = new Dictionary<int, Statistics_PerDifficulty> ());
    [JsonProperty]
    private Dictionary<string, Statistics_PerEquipment> statistics_perEquipment =
        new Dictionary<string, Statistics_PerEquipment> ();
    public Dictionary<string, Statistics_PerEquipment> Statistics_perEquipment =>
        statistics_perEquipment ?? (statistics_perEquipment = new Dictionary<string, Statistics_PerEquipment> ());

    [JsonProperty]
    private Dictionary<string, Statistics_PerSystemPlugin> statistics_perSystemPlugin =
        new Dictionary<string, Statistics_PerSystemPlugin> ();
    public Dictionary<string, Statistics_PerSystemPlugin> Statistics_perSystemPlugin =>
        statistics_perSystemPlugin ?? (statistics_perSystemPlugin = new Dictionary<string, Statistics_PerSystemPlugin> ());
    [JsonProperty]
    private Dictionary<string, Statistics_PerMonster> statistics_perMonster =
        new Dictionary<string, Statistics_PerMonster> ();
    public Dictionary<string, Statistics_PerMonster> Statistics_perMonster =>
        statistics_perMonster ?? (statistics_perMonster = new Dictionary<string, Statistics_PerMonster> ());
    [JsonProperty]
    private Dictionary<string, Statistics_PerBuilding> statistics_perBuilding =
        new Dictionary<string, Statistics_PerBuilding> ();
    public Dictionary<string, Statistics_PerBuilding> Statistics_perBuilding =>
        statistics_perBuilding ?? (statistics_perBuilding = new Dictionary<string, Statistics_PerBuilding> ());
    [JsonProperty]
    private Dictionary<string, Statistics_PerTileGroup> statistics_perTileGroup =
        new Dictionary<string, Statistics_PerTileGroup> ();
    public Dictionary<string, Statistics_PerTileGroup> Statistics_perTileGroup =>
        statistics_perTileGroup ?? (statistics_perTileGroup = new Dictionary<string, Statistics_PerTileGroup> ());
    [JsonProperty]
    private Dictionary<string, Statistics_PerBattlePreparation> statistics_perBattlePreparation =
        new Dictionary<string, Statistics_PerBattlePreparation> ();
    public Dictionary<string, Statistics_PerBattlePreparation> Statistics_perBattlePreparation =>
        statistics_perBattlePreparation ?? (statistics_perBattlePreparation = new Dictionary<string, Statistics_PerBattlePreparation> ());
    //按关玩法统计
    [JsonProperty]
    private Dictionary<string, Statistics_Level> statistics_perLevel =
        new Dictionary<string, Statistics_Level> ();
    /// <summary>
    /// Keyed by string, unlike Statistics_Game's level table, which is keyed by entry time.
    /// </summary>
    public Dictionary<string, Statistics_Level> Statistics_perLevel =>
        statistics_perLevel ?? (statistics_perLevel = new Dictionary<string, Statistics_Level> ());

    //玩家当前的难度统计（包含所有难度）
    [JsonProperty]
    private Dictionary<int, int, Statistics_PerDifficulty> modelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict =
        new Dictionary<int, int, Statistics_PerDifficulty> ();
    /// <summary>
    /// Keyed by two int keys through the Utility.DataStructure dictionary type; like the other
    /// collections, it is recreated empty when null.
    /// </summary>
    public Dictionary<int, int, Statistics_PerDifficulty> ModelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict =>
        modelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict ??
        (modelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict = new Dictionary<int, int, Statistics_PerDifficulty> ());

    /// <summary>
    /// 因为头部信息，游戏已经打开了，所以关闭应用程序时间没有意义，
    /// 但写成DateTimeMin不能用于获取时间间隔。
    /// </summary>
    [JsonProperty]
    public DateTime date_CloseApplication = DateTime.MinValue;
    /// <summary>
    /// Unset dates stay DateTime.MinValue, which the elapsed-time properties below treat as not
    /// recorded.
    /// </summary>
    [JsonProperty]
    public DateTime date_enterGame = DateTime.MinValue;
    [JsonProperty]
    public DateTime date_exitGame = DateTime.MinValue;
    [JsonProperty]
    public DateTime date_LastEnterGame = DateTime.MinValue;
    [JsonProperty]
    public DateTime date_LastExitGame = DateTime.MinValue;
    /// <summary>
    /// Written to JSON but has no setter, so the saved number is not restored; every read
    /// recomputes it.
    /// </summary>
    [JsonProperty]
    public double time_SinceLastCloseApplication {
        get {
            // MinValue means no close time was recorded, so 0 is returned instead of a span
            // reaching back to year one.
            if (date_CloseApplication == DateTime.MinValue) {
                return 0;
            }

            // Seconds between Main.CurrentDataTime and the recorded close, e.g. a close at
            // 10:00:00 read at 10:02:30 gives 150.
            return (Main.CurrentDataTime - date_CloseApplication).TotalSeconds;
        }
    }

    [JsonProperty]
    public double time_SinceEnterGame {
        get {
            // Same MinValue guard: the result is 0 until date_enterGame has been set.
            if (date_enterGame == DateTime.MinValue) {
                return 0;
            }

            return (Main.CurrentDataTime - date_enterGame).TotalSeconds;
        }
    }

    [JsonProperty]
    public bool HasSaveDataBeenContinued;

    //建造层面统计
    [JsonProperty]
    private HashSet<BuildingCraftSetting> craftSettings_Picked =
        new HashSet<BuildingCraftSetting> ();
    /// <summary>
    /// Picked and unpicked sets are kept separately; membership depends on how BuildingCraftSetting
    /// defines equality.
    /// </summary>
    public HashSet<BuildingCraftSetting> CraftSettings_Picked =>
        craftSettings_Picked ?? (craftSettings_Picked = new HashSet<BuildingCraftSetting> ());

    [JsonProperty]
    private HashSet<BuildingCraftSetting> craftSettings_UnPicked =
        new HashSet<BuildingCraftSetting> ();
    public HashSet<BuildingCraftSetting> CraftSettings_UnPicked =>
        craftSettings_UnPicked ?? (craftSettings_UnPicked = new HashSet<BuildingCraftSetting> ());

    [JsonProperty]
    private HashSet<BattlePreparationEntry> battlePreparationEntry_Picked =
        new HashSet<BattlePreparationEntry> ();
    /// <summary>
    /// Same lazy null guard as the craft-setting sets.
    /// </summary>
    public HashSet<BattlePreparationEntry> BattlePreparationEntry_Picked =>
        battlePreparationEntry_Picked ?? (battlePreparationEntry_Picked = new HashSet<BattlePreparationEntry> ());
    [JsonProperty]
    private HashSet<BattlePreparationEntry> battlePreparationEntry_UnPicked =
        new HashSet<BattlePreparationEntry> ();
    public HashSet<BattlePreparationEntry> BattlePreparationEntry_UnPicked =>
        battlePreparationEntry_UnPicked ?? (battlePreparationEntry_UnPicked = new HashSet<BattlePreparationEntry> ());
}

}
