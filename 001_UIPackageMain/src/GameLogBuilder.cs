/*
 * Collects timestamped lines about a run in a list and writes them to a file at its end. Each
 * public Record method formats one event and hands it to Record, which drops it while logging is
 * off and otherwise prefixes the clock time and level number. GameStart clears the list, so the
 * file holds only the latest run, and GameEnd overwrites the file each time it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataSystem;
using SystemPluginSystem;
using UnityEngine;

/// <summary>
/// The log of a run: what the player did, level by level. Recorded only while Main.enableGameLog
/// is set; the lines are kept in memory and written to GameLog.txt under
/// Application.persistentDataPath when the run ends.
/// </summary>
public class GameLogBuilder
{
    public const string FileName = "GameLog.txt";

    /// <summary>Each line is followed by the stack trace of its caller.</summary>
    public bool enableStackTrace;

    /// <summary>
    /// Survives GameEnd; only GameStart clears it, so a second GameEnd without a new GameStart
    /// writes the same lines again with one more GameEnd line.
    /// </summary>
    private readonly List<string> lines = new List<string>();

    /// <summary>
    /// Read on every call, so switching enableGameLog in the middle of a run keeps or drops lines
    /// from that point on.
    /// </summary>
    private static bool Enabled => Main.Inst.enableGameLog;

    private void Record(string text)
    {
        if (!Enabled)
            return;
        // Falls back to 0 when there is no game or no data yet, giving a prefix such as
        // [hh:mm:ss][L0].
        var levelNumber = Main.Game?.Data?.LevelNumber ?? 0;
        var line = $"[{DateTime.Now:HH:mm:ss}][L{levelNumber}] {text}";
        if (enableStackTrace)
            line += "\n" + new System.Diagnostics.StackTrace(2, true);
        lines.Add(line);
    }

    /// <summary>
    /// A null name is joined as an empty string, so a null item in the middle gives a list like "a,
    /// , b".
    /// </summary>
    private static string Names<T>(IEnumerable<T> items, Func<T, string> name) => string.Join(", ", items.Select(name));

    public void GameStart()
    {
        lines.Clear();
        Record($"GameStart mode={Main.Game.GameModeIndex} difficulty={Main.Game.DifficultyLevel}");
    }

    /// <summary>Writes the log so far (the run's end is reached from more than one place).</summary>
    public void GameEnd()
    {
        // Recorded before the check so the end line is part of the written list; when logging is
        // off Record drops it and nothing is written.
        Record("GameEnd");
        if (!Enabled)
            return;
        // Makes sure the folder exists before writing.
        Directory.CreateDirectory(Application.persistentDataPath);
        // Replaces any earlier file instead of appending to it.
        File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
    }

    /// <summary>
    /// A null LevelSetting leaves the level= field empty rather than failing.
    /// </summary>
    public void ConstructionStart() => Record($"ConstructionStart level={Main.Game.Data.LevelSetting?.SettingName} life={Main.Game.Data.Life} currency={Main.Game.Data.Currency}");
    public void ConstructionEnd() => Record("ConstructionEnd");

    public void RecordWin() => Record("Win");
    public void RecordLose() => Record("Lose");
    public void RecordGiveUp() => Record("GiveUp");

    public void RecordPurchaseGround(int cost) => Record($"PurchaseGround cost={cost}");

    public void RecordSupply(IEnumerable<BuildingSetting> flipped, BuildingSetting taken)
        => Record($"Supply flipped=[{Names(flipped, s => s?.SettingName)}] taken={taken?.SettingName}");

    public void RecordSupplyUpgrade(int level, int cost) => Record($"SupplyUpgrade level={level} cost={cost}");

    public void RecordSystemPlugins(List<SystemPlugin> plugins) => Record($"SystemPlugins offered=[{Names(plugins, p => p.Setting?.SettingName)}]");
    public void RecordSystemPlugin_Take(SystemPlugin plugin) => Record($"SystemPlugin taken={plugin.Setting?.SettingName}");

    public void RecordUpgradeTileGroup(TileGroupSetting from, TileGroupSetting to, int cost)
        => Record($"UpgradeTileGroup {from?.SettingName} -> {to?.SettingName} cost={cost}");

    public void RecordUpgradeTurret(BuildingSetting from, BuildingSetting to, int cost)
        => Record($"UpgradeTurret {from?.SettingName} -> {to?.SettingName} cost={cost}");

    public void RecordCraftTurret(BuildingCraftSetting craftSetting) => Record($"CraftTurret {craftSetting?.SettingName}");
    public void RecordGainLoot(EquipmentSetting equipmentSetting) => Record($"GainLoot {equipmentSetting?.SettingName}");

    /// <summary>
    /// Logs the item's own count and the total item count, each before and after, e.g. "AddItem X
    /// +2 count 1-&gt;3 items 5-&gt;7".
    /// </summary>
    public void RecordAddItem(string name, int delta, int oldCount, int newCount, int oldItemsCount, int newItemsCount)
        => Record($"AddItem {name} +{delta} count {oldCount}->{newCount} items {oldItemsCount}->{newItemsCount}");

    public void RecordRemoveItem(string name, int count, int oldCount, int newCount, int oldItemsCount, int newItemsCount)
        => Record($"RemoveItem {name} -{count} count {oldCount}->{newCount} items {oldItemsCount}->{newItemsCount}");
}
