/*
 * Holds per-run play statistics: level enter and exit times with their previous values, the last
 * battle outcome, run counters, and a table of per-level statistics keyed by the time each level
 * was entered.
 */
using System;
using System.Collections.Generic;

namespace Statistics {
/// <summary>
/// 关卡内游玩统计
/// </summary>
public class Statistics_Game {

    public bool isInTestLevel;
    public DateTime date_enterLevel = DateTime.MinValue;
    public DateTime date_exitLevel = DateTime.MinValue;
    public DateTime date_LastEnterLevel = DateTime.MinValue;
    public DateTime date_LastExitLevel = DateTime.MinValue;
    public bool isLastBattleSucceed;

    public Dictionary<DateTime, Statistics_Level> statistics_Level = new Dictionary<DateTime, Statistics_Level>();
    public Statistics_Level CurrentStatisticsLevel {
        get {
            // Looks up the entry stored under the current date_enterLevel, so this returns null
            // until an entry is added under that exact timestamp.
            if (!statistics_Level.TryGetValue (date_enterLevel, out var level)) {
                return null;
            }

            return level;
        }
    }
    public int EquipmentGainCount;
    public int MonsterKillTotalCountInOneGame;

    public bool result; //胜败

}

}
