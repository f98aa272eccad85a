/*
 * Reads and writes the player's saved progress and statistics under SaveCenter.Data.PlayerData and
 * SaveCenter.MetaData: per-run and per-level records, met and unlock flags per setting,
 * per-difficulty flags, kill counts, progress points and default key bindings. Each lookup walks
 * the chain with null-conditional access, so when no save is loaded getters return false or 0 and
 * setters change nothing. The equipment, system plugin, battle preparation and difficulty getters
 * create a default entry on first access, and Init calls them for every known setting so the
 * random unlock pools in UnlockByProgressPoint see every entry. Points gathered through
 * GainProgressPoint are spent by UnlockByProgressPoint, which unlocks content for each threshold
 * crossed since its last call and then raises the last value to the current one. Only some methods
 * call SaveCenter.SaveData; the Set_ helpers and the unlock helpers leave the write to disk to a
 * later save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fields;
using UnityEngine;
using Utility;
using DataSystem;
using Statistics;
using JetBrains.Annotations;
using UISystem;
using Utility.DataStructure;
using Utility.DataSystem;
using Utility.Math;
using Utility.Random;

public static class StatisticsManager
{
    /// <summary>
    /// Starts a run. It remembers the chosen difficulty and game mode and moves the previous entry
    /// time into date_LastEnterGame before overwriting date_enterGame. It then replaces
    /// CurrentStatisticsGame with a fresh record, so per-run values such as result, isInTestLevel
    /// and the level history start over. Without a loaded save it does nothing.
    /// </summary>
    public static void Record_GameStart()
    {
        var data = SaveCenter.Data?.PlayerData;
        if (data == null)
        {
            return;
        }
        
        data.difficulty_lastPlayed = Main.Game.Data.DifficultyIndex;
        data.gameMode_lastPlayed = Main.Game.GameModeIndex;
        // This copy must come before the next assignment; in the reverse order the previous
        // timestamp would be lost and both fields would hold the new time.
        data.date_LastEnterGame = data.date_enterGame;
        data.date_enterGame = Main.CurrentDataTime;
        // Replacing the record drops the last run's kill count, level records and result, so
        // anything that reads them must do so before a new game starts.
        data.CurrentStatisticsGame = new Statistics_Game();

        SaveCenter.SaveData();
    }

    /// <summary>
    /// Ends a run by moving the exit timestamp the same way Record_GameStart moves the entry
    /// timestamp, then saves.
    /// </summary>
    public static void Record_GameEnd()
    {
        var data = SaveCenter.Data?.PlayerData;
        if (data == null)
        {
            return;
        }

        data.date_LastExitGame = data.date_exitGame;
        data.date_exitGame = Main.CurrentDataTime;

        SaveCenter.SaveData();
    }


    /// <summary>
    /// Marks the current run as won and updates the passed-difficulty markers.
    /// difficulty_highestPassed only rises: with 3 stored, a win on difficulty 2 leaves it at 3 and
    /// a win on 4 makes it 4.
    /// </summary>
    public static void RecordWin()
    {
        // Assigning GameResult also triggers SaveData, and that save runs before the difficulty
        // fields below are changed.
        GameResult = true;

        var playerData = SaveCenter.Data?.PlayerData;
        if (playerData != null)
        {
            playerData.difficulty_lastPassed = Main.Game.Data.DifficultyIndex;
            playerData.difficulty_highestPassed = Mathf.Max(playerData.difficulty_highestPassed, Main.Game.Data.DifficultyIndex);
        }
    }

    /// <summary>
    /// Losing also clears IsInTestLevel, while RecordWin leaves that flag as it is.
    /// </summary>
    public static void RecordLose()
    {
        GameResult = false;
        IsInTestLevel = false;
    }

    public static void RecordEndTestLevel()
    {
        IsInTestLevel = false;
    }

    /// <summary>
    /// Counts one kill in two places: the current run's total, and the lifetime per-monster count
    /// plus the overall total. The run total rises even when monsterSettingName is null. The
    /// lifetime counts need both a name and the per-monster dictionary. Nothing here saves.
    /// </summary>
    public static void RecordOnMonsterDie(string monsterSettingName)
    {
        var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
        if (currentStatisticsGame != null)
        {
            currentStatisticsGame.MonsterKillTotalCountInOneGame++;
        }

        var statisticsPerMonster = SaveCenter.Data?.PlayerData?.Statistics_perMonster;
        if (statisticsPerMonster != null 
            && monsterSettingName != null)
        {
            var monsterStatisticsPerMonster = statisticsPerMonster.GetOrNew(monsterSettingName);
            // Example: three kills of the same monster in one run add 3 to
            // MonsterKillTotalCountInOneGame, 3 to that monster's count_kill and 3 to
            // MonsterKillTotalCount.
            monsterStatisticsPerMonster.count_kill++;

            // The changed record is stored back through the indexer, so the increment reaches the
            // dictionary even if GetOrNew hands out a copy of a value type.
            SaveCenter.Data.PlayerData.Statistics_perMonster[monsterSettingName] = monsterStatisticsPerMonster;
            
            // This increment sits inside the same name check, so kills reported with a null name
            // never reach the lifetime total.
            SaveCenter.Data.PlayerData.MonsterKillTotalCount++;
        }
    }

    /// <summary>
    /// Win flag of the current run. It reads false when no run record exists, so from this property
    /// alone a caller cannot tell a lost run from no run.
    /// </summary>
    public static bool GameResult
    {
        [UsedImplicitly]
        get
        {
            var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            return currentStatisticsGame != null && currentStatisticsGame.result;
        }
        set
        {
            var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            if (currentStatisticsGame != null)
            {
                currentStatisticsGame.result = value;
            }
            // This save runs even when there is no run record to receive the value.
            SaveCenter.SaveData();
        }
    }


    /// <summary>
    /// Whether the current run is in a test level, false when no run record exists. Unlike
    /// GameResult, setting it does not save.
    /// </summary>
    public static bool IsInTestLevel
    {
        get
        {
            var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            return currentStatisticsGame != null && currentStatisticsGame.isInTestLevel;
        }
        set
        {
            var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            if (currentStatisticsGame != null)
            {
                currentStatisticsGame.isInTestLevel = value;
            }
        }
    }

    /// <summary>
    /// Opens a new level entry. It moves date_enterLevel into date_LastEnterLevel, then adds a
    /// fresh Statistics_Level keyed by the new entry time, so each level start in the run gets its
    /// own record. It saves even when there is no run record.
    /// </summary>
    public static void Record_LevelStart()
    {
        var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
        if (currentStatisticsGame != null)
        {
            currentStatisticsGame.date_LastEnterLevel = currentStatisticsGame.date_enterLevel;
            currentStatisticsGame.date_enterLevel = Main.CurrentDataTime;
            var statisticsLevel = new Statistics_Level();
            // The key is the timestamp just stored in date_enterLevel, which ties this record to
            // that field.
            currentStatisticsGame.statistics_Level.Add(currentStatisticsGame.date_enterLevel, statisticsLevel);
        }

        SaveCenter.SaveData();
    }


    /// <summary>
    /// Closes the level. It moves the exit timestamp and records whether the battle ended with
    /// Main.Game.Battle.Damaged unset: a damaged battle stores isLastBattleSucceed as false.
    /// </summary>
    public static void Record_LevelEnd()
    {
        var currentStatisticsGame = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
        if (currentStatisticsGame != null)
        {
            currentStatisticsGame.date_LastExitLevel = currentStatisticsGame.date_exitLevel;
            currentStatisticsGame.date_exitLevel = Main.CurrentDataTime;
            currentStatisticsGame.isLastBattleSucceed = !Main.Game.Battle.Damaged;
        }

        SaveCenter.SaveData();
    }

    /// <summary>
    /// Flag on the current run's CurrentStatisticsLevel. It reads false when any link of the chain
    /// is missing, and writes are dropped in that case. Nothing here saves.
    /// </summary>
    public static bool HasDrawnCardInCurrentLevel
    {
        get
        {
            var currentStatisticsLevel = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame?.CurrentStatisticsLevel;
            return currentStatisticsLevel != null && currentStatisticsLevel.hasDrawnCard;
        }
        set
        {
            var currentStatisticsLevel = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame?.CurrentStatisticsLevel;
            if (currentStatisticsLevel != null)
            {
                currentStatisticsLevel.hasDrawnCard = value;
            }
        }
    }

    /// <summary>
    /// Seeds default statistics for every known setting and difficulty, then sets up the key
    /// bindings. The statistics part needs a loaded save. The binding part reads
    /// SaveCenter.MetaData directly.
    /// </summary>
    public static void Init()
    {
        Init_SettingName_StatisticsPerEquipment_Dic();
        Init_SettingName_StatisticsPerSystemPlugin_Dic();
        Init_DifficultyLevel_StatisticsPerDifficulty_Dic();
        Init_SettingName_StatisticsPerMonster_Dic();
        Init_SettingName_StatisticsPerBuilding_Dic();
        Init_SettingName_StatisticsPerBattlePreparation_Dic();
        Init_Action_KeyConfig_Dict();
    }

    /// <summary>
    /// The getter is called only for its side effect: a missing entry is created with its starting
    /// unlock state. The returned bool and record are thrown away, so the continue has no effect on
    /// the loop.
    /// </summary>
    private static void Init_SettingName_StatisticsPerEquipment_Dic()
    {
        foreach (var setting in SettingCenter.GetSettings<EquipmentSetting>())
        {
            if (!Get_StatisticsPerEquipment(setting?.SettingName,out _))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Same seeding as for equipment, applied to system plugin settings.
    /// </summary>
    private static void Init_SettingName_StatisticsPerSystemPlugin_Dic()
    {
        foreach (var setting in SettingCenter.GetSettings<SystemPluginSetting>())
        {
            if (!Get_StatisticsSystemPlugin(setting?.SettingName,out _))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Seeds the mode-0 difficulty dictionary for every level in TotalDifficultyLevelRange, both
    /// ends included. For a range of 0..5 it creates six entries, and only level 0 starts unlocked.
    /// </summary>
    private static void Init_DifficultyLevel_StatisticsPerDifficulty_Dic()
    {
        for (var difficultyLevel = Main.Game.Data.TotalDifficultyLevelRange.x; difficultyLevel <= Main.Game.Data.TotalDifficultyLevelRange.y; difficultyLevel++)
        {
            if (!Get_StatisticsPerDifficulty(difficultyLevel,out _))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// The monster getter goes through GetOrNew, so whether an entry is stored here depends on that
    /// helper rather than on an explicit Add.
    /// </summary>
    private static void Init_SettingName_StatisticsPerMonster_Dic()
    {
        foreach (var setting in SettingCenter.GetSettings<MonsterSetting>())
        {
            if (!Get_StatisticsPerMonster(setting?.SettingName, out _))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Buildings use GetOrNew in the same way as monsters.
    /// </summary>
    private static void Init_SettingName_StatisticsPerBuilding_Dic()
    {
        foreach (var setting in SettingCenter.GetSettings<BuildingSetting>())
        {
            if (!Get_StatisticsPerBuilding(setting?.SettingName, out _))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Seeds battle preparation entries from BuildingCraftSetting. These entries also feed the
    /// recipe and chip pools in UnlockByProgressPoint.
    /// </summary>
    private static void Init_SettingName_StatisticsPerBattlePreparation_Dic()
    {
        foreach (var setting in SettingCenter.GetSettings<BuildingCraftSetting>())
        {
            if (!Get_StatisticsPerBattlePreparation(setting?.SettingName, out _))
            {
                continue;
            }
        }
    }


    /// <summary>
    /// Live view of the stored bindings, keyed by Actions_UI member names. Edits through it go
    /// straight into MetaData.
    /// </summary>
    public static Dictionary<string, KeyConfig> action_KeyConfig_Dict => SaveCenter.MetaData.action_KeyConfig_Dict;

    /// <summary>
    /// Writes the default binding table when none is stored or when forceInit is set. It then
    /// applies a one-time press-mode change to the building thumbnail binding and starts
    /// ShortcutManager. Keys are enum member names from ToString, so renaming an Actions_UI member
    /// leaves its stored binding under the old key.
    /// </summary>
    public static void Init_Action_KeyConfig_Dict(bool forceInit = false)
    {
        var dict = SaveCenter.MetaData.action_KeyConfig_Dict;
        // The non-short-circuit | is harmless with two bools. Either an empty table or forceInit
        // rebuilds every entry and discards any bindings the player changed.
        if (dict.Count == 0 | forceInit)
        {
            // Clearing first stops the Add calls below from throwing ArgumentException on keys
            // that are already present when forceInit rebuilds a non-empty table.
            dict.Clear();
            dict.Add(Actions_UI.UI_CenterCamera.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.H
            });
            dict.Add(Actions_UI.UI_MoveCameraForward.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.W,
                _PressMode = KeyConfig.ValuePressMode.Continuously
            });
            dict.Add(Actions_UI.UI_MoveCameraLeft.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.A,
                _PressMode = KeyConfig.ValuePressMode.Continuously
            });
            dict.Add(Actions_UI.UI_MoveCameraBack.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.S,
                _PressMode = KeyConfig.ValuePressMode.Continuously
            });
            dict.Add(Actions_UI.UI_MoveCameraRight.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.D,
                _PressMode = KeyConfig.ValuePressMode.Continuously
            });
            dict.Add(Actions_UI.UI_RotateCameraClockwise.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.E
            });
            dict.Add(Actions_UI.UI_RotateCameraCounterclockwise.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Q
            });
            dict.Add(Actions_UI.UI_SwitchCameraDepressAngle.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Mouse2
            });
            // KeyCode.None with _Ctrl set binds the action to Ctrl alone. The Continuously mode
            // given here is switched to Momentarily by the check below, even on a freshly written
            // table.
            dict.Add(Actions_UI.UI_BuildingInfoThumbnail.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.None,
                _Ctrl = true,
                _PressMode = KeyConfig.ValuePressMode.Continuously
            });
            dict.Add(Actions_UI.UI_Remove.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.F
            });
            dict.Add(Actions_UI.UI_Speed1.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.F1
            });
            dict.Add(Actions_UI.UI_Speed2.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.F2
            });
            dict.Add(Actions_UI.UI_Speed3.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.F3
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable1.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha1
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable2.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha2
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable3.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha3
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable4.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha4
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable5.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha5
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable6.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha6
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable7.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha7
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable8.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha8
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable9.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha9
            });
            dict.Add(Actions_UI.UI_PlaceIBuildable0.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Alpha0
            });
            dict.Add(Actions_UI.UI_Esc.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Escape
            });
            dict.Add(Actions_UI.UI_Rotate.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.R
            });
            dict.Add(Actions_UI.UI_ToggleCraftTable.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Y
            });
            dict.Add(Actions_UI.UI_ToggleBackpack.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.U
            });
            dict.Add(Actions_UI.UI_ToggleSystemPlugin.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.I
            });
            dict.Add(Actions_UI.UI_ToggleAttackInfo.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.O
            });
            dict.Add(Actions_UI.UI_ToggleMonsterInfo.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.P
            });
            dict.Add(Actions_UI.UI_ToggleDrawCard.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.T
            });
            dict.Add(Actions_UI.UI_StartBattle.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.Space
            });
            dict.Add(Actions_UI.UI_RemoveAllSpawner.ToString(), new KeyConfig
            {
                _KeyCode = KeyCode.B
            });
        }

        //UI_BuildingInfoThumbnail的按键修改：建筑信息缩略图：Ctrl（按住），改为Ctrl（单按）
        if (dict.TryGetValue(Actions_UI.UI_BuildingInfoThumbnail.ToString(), out var keyConfig))
        {
            // This check runs on every call. Stored tables with the older mode are updated once,
            // and later calls find nothing to change. MetaData is saved only when the mode
            // actually changed.
            if (keyConfig._PressMode != KeyConfig.ValuePressMode.Momentarily)
            {
                keyConfig._PressMode = KeyConfig.ValuePressMode.Momentarily;
                // The changed config is stored back through the indexer, so the change lands in
                // the dictionary even if KeyConfig is a value type.
                dict[Actions_UI.UI_BuildingInfoThumbnail.ToString()] = keyConfig;
                SaveCenter.SaveMetaData();
            }
        }

        //Init Shortcut
        SingletonBehaviour<ShortcutManager>.Inst.Init();
    }

    //PerEquipment
    [UsedImplicitly]
    public static bool Get_PerEquipment_hasMet(string settingName)
    {
        // Returns true only when the record can be fetched and hasMet is set, and false without a
        // save. Fetching also creates the entry with its default unlock state if it is missing.
        return Get_StatisticsPerEquipment(settingName, out var statisticsPerEquipment) && statisticsPerEquipment.hasMet;
    }

    /// <summary>
    /// Read-modify-write: fetch the record (creating it if needed), change hasMet, store it back.
    /// Nothing is written to disk here.
    /// </summary>
    public static void Set_PerEquipment_hasMet(string settingName, bool hasMet)
    {
        if (Get_StatisticsPerEquipment(settingName, out var statisticsPerEquipment))
        {
            statisticsPerEquipment.hasMet = hasMet;
            Set_StatisticsPerEquipment(settingName, statisticsPerEquipment);
        }
    }

    //PerSystemPlugin
    [UsedImplicitly]
    public static bool Get_PerSystemPlugin_hasMet(string settingName)
    {
        return Get_StatisticsSystemPlugin(settingName, out var statisticsPerSystemPlugin) && statisticsPerSystemPlugin.hasMet;
    }

    /// <summary>
    /// Same read-modify-write as the equipment version, against the system plugin dictionary.
    /// </summary>
    public static void Set_SystemPlugin_hasMet(string settingName, bool hasMet)
    {
        if (Get_StatisticsSystemPlugin(settingName, out var statisticsPerSystemPlugin))
        {
            statisticsPerSystemPlugin.hasMet = hasMet;
            Set_StatisticsPerSystemPlugin(settingName, statisticsPerSystemPlugin);
        }
    }

    //PerMonster
    public static bool Get_PerMonster_hasMet(string settingName)
    {
        // Once the monster dictionary exists its getter always reports success, so the result
        // rests on the hasMet value of whatever GetOrNew returns for the name.
        return Get_StatisticsPerMonster(settingName, out var statisticsPerMonster) && statisticsPerMonster.hasMet;
    }

    public static void Set_Monster_hasMet(string settingName, bool hasMet)
    {
        if (Get_StatisticsPerMonster(settingName, out var statisticsPerMonster))
        {
            statisticsPerMonster.hasMet = hasMet;
            Set_StatisticsPerMonster(settingName, statisticsPerMonster);
        }
    }

    //PerBuilding
    public static bool Get_PerBuilding_hasMet(string settingName)
    {
        return Get_StatisticsPerBuilding(settingName, out var statisticsPerBuilding) && statisticsPerBuilding.hasMet;
    }

    /// <summary>
    /// Same pattern as the monster setter, using the building dictionary through GetOrNew.
    /// </summary>
    public static void Set_Building_hasMet(string settingName, bool hasMet)
    {
        if (Get_StatisticsPerBuilding(settingName, out var statisticsPerBuilding))
        {
            statisticsPerBuilding.hasMet = hasMet;
            Set_StatisticsPerBuilding(settingName, statisticsPerBuilding);
        }
    }

    //unlock
    public static bool Get_PerEquipment_unlock(string settingName)
    {
        // Reads unlock. A first read creates the entry, which starts unlocked only when the
        // EquipmentSetting exists and is not StartLocked.
        return Get_StatisticsPerEquipment(settingName, out var statisticsPerEquipment) && statisticsPerEquipment.unlock;
    }

    [PublicAPI]
    public static void Set_PerEquipment_unlock(string settingName, bool unlock)
    {
        if (Get_StatisticsPerEquipment(settingName, out var statisticsPerEquipment))
        {
            statisticsPerEquipment.unlock = unlock;
            Set_StatisticsPerEquipment(settingName, statisticsPerEquipment);
        }
    }

    public static bool Get_PerSystemPlugin_unlock(string settingName)
    {
        return Get_StatisticsSystemPlugin(settingName, out var statisticsPerSystemPlugin) && statisticsPerSystemPlugin.unlock;
    }

    [PublicAPI]
    public static void Set_PerSystemPlugin_unlock(string settingName, bool unlock)
    {
        if (Get_StatisticsSystemPlugin(settingName, out var statisticsPerSystemPlugin))
        {
            statisticsPerSystemPlugin.unlock = unlock;
            Set_StatisticsPerSystemPlugin(settingName, statisticsPerSystemPlugin);
        }
    }

    /// <summary>
    /// Goes through the mode-aware lookup: mode 0 reads Statistics_perDifficulty and other modes
    /// read the two-key dictionary. Levels outside TotalDifficultyLevelRange read as locked.
    /// </summary>
    public static bool Get_PerDifficulty_unlock(int modelIndex, int difficultyLevel)
    {
        return Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty) && statisticsPerDifficulty.unlock;
    }

    [PublicAPI]
    public static void Set_PerDifficulty_unlock(int modelIndex, int difficultyLevel, bool unlock)
    {
        // The write happens only when the lookup succeeds, so an out-of-range level is ignored
        // rather than stored.
        if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty))
        {
            statisticsPerDifficulty.unlock = unlock;
            Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, statisticsPerDifficulty);
        }
    }

    [PublicAPI]
    public static bool Get_PerDifficulty_passUnlockLevel(int modelIndex, int difficultyLevel)
    {
        return Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty) && statisticsPerDifficulty.passUnlockLevel;
    }

    [PublicAPI]
    public static void Set_PerDifficulty_passUnlockLevel(int modelIndex, int difficultyLevel, bool passUnlockLevel)
    {
        if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty))
        {
            statisticsPerDifficulty.passUnlockLevel = passUnlockLevel;
            Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, statisticsPerDifficulty);
        }
    }

    [PublicAPI]
    public static bool Get_PerDifficulty_passLevel30(int modelIndex, int difficultyLevel)
    {
        return Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty) && statisticsPerDifficulty.passLevel30;
    }

    /// <summary>
    /// In this class, passLevel30 is assigned only through this setter. UnlockByProgressPoint reads
    /// it to decide whether to open the next difficulty.
    /// </summary>
    public static void Set_PerDifficulty_passLevel30(int modelIndex, int difficultyLevel, bool passLevel30)
    {
        if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, out var statisticsPerDifficulty))
        {
            statisticsPerDifficulty.passLevel30 = passLevel30;
            Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modelIndex, difficultyLevel, statisticsPerDifficulty);
        }
    }

    public static bool Get_PerBattlePreparation_unlock(string settingName)
    {
        // Reads unlock for a recipe or chip. A first read creates the entry from
        // BuildingCraftSetting.StartLocked.
        return Get_StatisticsPerBattlePreparation(settingName, out var statisticsPerBattlePreparation) && statisticsPerBattlePreparation.unlock;
    }

    [PublicAPI]
    public static void Set_BattlePreparation_unlock(string settingName, bool unlock)
    {
        if (Get_StatisticsPerBattlePreparation(settingName, out var statisticsPerBattlePreparation))
        {
            statisticsPerBattlePreparation.unlock = unlock;
            Set_StatisticsBattlePreparation(settingName, statisticsPerBattlePreparation);
        }
    }

    /// <summary>
    /// ORs the unlock flag of entry (i, modeIndex) for each i from 0 to GameModeSettingList.Count -
    /// 1. It is true as soon as one lookup is unlocked, and false for an empty list. Each lookup
    /// may create the entry it reads.
    /// </summary>
    public static bool Get_PerGameMode_unlock(int modeIndex)
    {
        var unlock = false;
        for (var i = 0; i < Main.Game.Data.GameModeSettingList.Count; i++)
        {
            unlock |= Get_PerDifficulty_unlock(i, modeIndex);
        }

        return unlock;
    }

    [PublicAPI]
    public static bool Get_StatisticsPerEquipment(string settingName, out Statistics_PerEquipment statisticsPerEquipment)
    {
        // The out value is reset first, so every false return hands back a default record.
        statisticsPerEquipment = default;

        var dict = SaveCenter.Data?.PlayerData?.Statistics_perEquipment;
        // A missing save, a missing dictionary or a null name are the only failures. Any other
        // name succeeds and ends up with an entry.
        if (dict is null || settingName is null) return false;


        if (dict.ContainsKey(settingName) == false)
        {
            var perEquipment = new Statistics_PerEquipment();
            var setting = SettingCenter.GetSetting<EquipmentSetting>(settingName);
            // A missing setting counts as locked: null ?? true gives true, negated to false. A
            // setting with StartLocked false starts unlocked.
            perEquipment.unlock = !(setting?.StartLocked ?? true);
            dict.Add(settingName, perEquipment);
        }

        // The record is read after the possible Add, so the caller always gets the stored record,
        // whether new or old.
        statisticsPerEquipment = dict[settingName];

        return true;
    }

    /// <summary>
    /// Overwrites or adds the record. It does not save.
    /// </summary>
    [PublicAPI]
    public static void Set_StatisticsPerEquipment(string settingName, Statistics_PerEquipment statisticsPerEquipment)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perEquipment;
        if (dict is null || settingName is null) return;
        dict[settingName] = statisticsPerEquipment;
    }

    /// <summary>
    /// Mirrors Get_StatisticsPerEquipment for system plugins, including the rule that an unknown
    /// setting starts locked.
    /// </summary>
    [PublicAPI]
    public static bool Get_StatisticsSystemPlugin(string settingName, out Statistics_PerSystemPlugin statisticsPerSystemPlugin)
    {
        statisticsPerSystemPlugin = default;

        var dict = SaveCenter.Data?.PlayerData?.Statistics_perSystemPlugin;
        if (dict is null || settingName is null) return false;

        if (dict.ContainsKey(settingName) == false)
        {
            var perSystemPlugin = new Statistics_PerSystemPlugin();
            var systemPlugin = SettingCenter.GetSetting<SystemPluginSetting>(settingName);
            perSystemPlugin.unlock = !(systemPlugin?.StartLocked ?? true);
            dict.Add(settingName, perSystemPlugin);
        }

        statisticsPerSystemPlugin = dict[settingName];

        return true;
    }

    [PublicAPI]
    public static void Set_StatisticsPerSystemPlugin(string settingName, Statistics_PerSystemPlugin statisticsPerSystemPlugin)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perSystemPlugin;
        if (dict is null || settingName is null) return;
        dict[settingName] = statisticsPerSystemPlugin;
    }

    /// <summary>
    /// Mode-0 difficulty lookup. It fails without a save or for a level outside
    /// TotalDifficultyLevelRange, so callers such as UnlockByProgressPoint cannot create an entry
    /// above the top level.
    /// </summary>
    public static bool Get_StatisticsPerDifficulty(int difficultyLevel, out Statistics_PerDifficulty statisticsPerDifficulty)
    {
        statisticsPerDifficulty = default;

        var dict = SaveCenter.Data?.PlayerData?.Statistics_perDifficulty;
        if (dict == null)
        {
            return false;
        }

        if (difficultyLevel < Main.Game.Data.TotalDifficultyLevelRange.x
            || difficultyLevel > Main.Game.Data.TotalDifficultyLevelRange.y)
        {
            return false;
        }

        if (dict.ContainsKey(difficultyLevel) == false)
        {
            // Only level 0 starts unlocked. Every other level stays locked until
            // UnlockByProgressPoint or Set_PerDifficulty_unlock opens it.
            var statistics_PerDifficulty = new Statistics_PerDifficulty
            {
                unlock = difficultyLevel == 0
            };
            dict.Add(difficultyLevel, statistics_PerDifficulty);
        }

        statisticsPerDifficulty = dict[difficultyLevel];

        return true;
    }
        

    /// <summary>
    /// Unlike the getter, it has no range check, so any level key can be written. It does not save.
    /// </summary>
    public static void Set_StatisticsPerDifficulty(int difficultyLevel, Statistics_PerDifficulty statisticsPerDifficulty)
    {
        var data = SaveCenter.Data?.PlayerData;
        if (data == null)
        {
            return;
        }
        var dict = data.Statistics_perDifficulty;
        if (dict == null)
        {
            return;
        }

        dict[difficultyLevel] = statisticsPerDifficulty;
    }


    /// <summary>
    /// Succeeds whenever the dictionary exists. Unlike the equipment getter, it does not check the
    /// name and does not derive an unlock state from a setting.
    /// </summary>
    [PublicAPI]
    public static bool Get_StatisticsPerMonster(string settingName, out Statistics_PerMonster statisticsPerMonster)
    {
        statisticsPerMonster = default;
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perMonster;
        if (dict == null)
        {
            return false;
        }

        statisticsPerMonster = dict.GetOrNew(settingName);
        return true;
    }

    [PublicAPI]
    public static void Set_StatisticsPerMonster(string settingName, Statistics_PerMonster statisticsPerMonster)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perMonster;
        if (dict == null)
        {
            return;
        }

        dict[settingName] = statisticsPerMonster;
    }

    /// <summary>
    /// Same GetOrNew lookup as for monsters, with the same lack of a name check.
    /// </summary>
    [PublicAPI]
    public static bool Get_StatisticsPerBuilding(string settingName, out Statistics_PerBuilding statisticsPerBuilding)
    {
        statisticsPerBuilding = default;
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perBuilding;
        if (dict == null)
        {
            return false;
        }

        statisticsPerBuilding = dict.GetOrNew(settingName);
        return true;
    }

    [PublicAPI]
    public static void Set_StatisticsPerBuilding(string settingName, Statistics_PerBuilding statisticsPerBuilding)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perBuilding;
        if (dict == null)
        {
            return;
        }

        dict[settingName] = statisticsPerBuilding;
    }

    /// <summary>
    /// Same creation rule as equipment, using BuildingCraftSetting.StartLocked, so a missing
    /// setting starts locked.
    /// </summary>
    [PublicAPI]
    public static bool Get_StatisticsPerBattlePreparation(string settingName, out Statistics_PerBattlePreparation statisticsPerBattlePreparation)
    {
        statisticsPerBattlePreparation = default;
        
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perBattlePreparation;
        if (dict is null || settingName is null) return false;

        if (dict.ContainsKey(settingName) == false)
        {
            var perBattlePreparation = new Statistics_PerBattlePreparation();
            var buildingCraft = SettingCenter.GetSetting<BuildingCraftSetting>(settingName);
            perBattlePreparation.unlock = !(buildingCraft?.StartLocked ?? true);
            dict.Add(settingName, perBattlePreparation);
        }

        statisticsPerBattlePreparation = dict[settingName];

        return true;
    }

    /// <summary>
    /// Checks only the dictionary, not the name, and does not save.
    /// </summary>
    [PublicAPI]
    public static void Set_StatisticsBattlePreparation(string settingName, Statistics_PerBattlePreparation statisticsPerBattlePreparation)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perBattlePreparation;
        if (dict is null) return;
        dict[settingName] = statisticsPerBattlePreparation;
    }


    /// <summary>
    /// Mode 0 is handed entirely to the single-key getter, so its entries live in
    /// Statistics_perDifficulty. Every other mode is keyed on the pair (modelIndex,
    /// difficultyLevel) in the two-key dictionary, with the same range check and the same rule that
    /// only level 0 starts unlocked.
    /// </summary>
    [PublicAPI]
    public static bool Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(int modelIndex, int difficultyLevel, out Statistics_PerDifficulty statisticsPerDifficulty)
    {
        if (modelIndex == 0) return Get_StatisticsPerDifficulty(difficultyLevel, out statisticsPerDifficulty);
        
        statisticsPerDifficulty = default;

        var dict = SaveCenter.Data?.PlayerData?.ModelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict;
        if (dict == null)
        {
            return false;
        }

        if (difficultyLevel < Main.Game.Data.TotalDifficultyLevelRange.x
            || difficultyLevel > Main.Game.Data.TotalDifficultyLevelRange.y)
        {
            return false;
        }

        if (dict.ContainsKey(modelIndex, difficultyLevel) == false)
        {
            var statistics_PerDifficulty = new Statistics_PerDifficulty
            {
                unlock = difficultyLevel == 0
            };
            dict.Add(modelIndex, difficultyLevel, statistics_PerDifficulty);
        }

        statisticsPerDifficulty = dict[modelIndex, difficultyLevel];

        return true;
    }


    /// <summary>
    /// Splits on modelIndex the same way as the getter. Like Set_StatisticsPerDifficulty, it has no
    /// range check and does not save.
    /// </summary>
    public static void Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(int modelIndex, int difficultyLevel, Statistics_PerDifficulty statisticsPerDifficulty)
    {
        if (modelIndex == 0)
        {
            Set_StatisticsPerDifficulty(difficultyLevel, statisticsPerDifficulty);
            return;
        }
        
        var data = SaveCenter.Data?.PlayerData;
        if (data == null)
        {
            return;
        }
        var dict = data.ModelIndex_DifficultyLevel_StatisticsPerDifficulty_Dict;
        if (dict == null)
        {
            return;
        }

        dict[modelIndex, difficultyLevel] = statisticsPerDifficulty;
    }


    //解锁装备
    private static readonly HashSet<string> _UnlockedEquipmentHashSet = new HashSet<string>();
    /// <summary>
    /// Together with _UnlockedEquipmentHashSet, these sets belong to the class and are handed out
    /// by UnlockByProgressPoint as its out values. Each call clears them, so a caller that keeps a
    /// set across calls sees its contents replaced.
    /// </summary>
    private static readonly HashSet<string> _UnlockedSystemPluginHashSet = new HashSet<string>();
    private static readonly HashSet<string> _UnlockedBattlePreparationHashSet = new HashSet<string>();
    
    /// <summary>
    /// Unlocks each listed setting and records its name, skipping null entries. The name is
    /// recorded even when no save is loaded and the unlock itself changes nothing.
    /// </summary>
    private static void UnlockEquipmentFixed(ReadOnlyCollection<EquipmentSetting> unlock_EquipmentSettings, HashSet<string> unlockedEquipmentHashSet)
    {
        foreach (var equipmentSetting in unlock_EquipmentSettings)
        {
            if (equipmentSetting == null)
            {
                continue;
            }

            Set_PerEquipment_unlock(equipmentSetting.SettingName, true);
            unlockedEquipmentHashSet.Add(equipmentSetting.SettingName);
        }
    }
    /// <summary>
    /// Unlocks every equipment setting with a positive UnlockWeight, or every setting when
    /// includeZeroWeighted is set. The test !(w &gt; 0f) also skips NaN weights. Names are not
    /// recorded in any set and nothing is saved.
    /// </summary>
    public static void UnlockAllEquipments(bool includeZeroWeighted = false)
    {
        foreach (var setting in SettingCenter.GetSettings<EquipmentSetting>())
        {
            if (!includeZeroWeighted && !(setting.UnlockWeight > 0f))
                continue;
            
            Set_PerEquipment_unlock(setting.SettingName, true);
        }
    }
    
    /// <summary>
    /// Same as UnlockEquipmentFixed for system plugins, accepting any enumerable and any set.
    /// </summary>
    private static void UnlockSystemPluginFixed(IEnumerable<SystemPluginSetting> unlock_SystemPluginSettings, ISet<string> unlockedSystemPluginHashSet)
    {
        foreach (var plugin in unlock_SystemPluginSettings)
        {
            if (plugin == null)
            {
                continue;
            }

            Set_PerSystemPlugin_unlock(plugin.SettingName, true);
            unlockedSystemPluginHashSet.Add(plugin.SettingName);
        }
    }

    /// <summary>
    /// Plugin counterpart of UnlockAllEquipments, with the same weight filter and without saving.
    /// </summary>
    public static void UnlockAllSystemPlugins(bool includeZeroWeighted = false)
    {
        foreach (var setting in SettingCenter.GetSettings<SystemPluginSetting>())
        {
            if (!includeZeroWeighted && !(setting.UnlockWeight > 0f))
                continue;
            
            Set_PerSystemPlugin_unlock(setting.SettingName, true);
        }
    }
    
    /// <summary>
    /// 结算界面检查成就后,解锁装备,难度,系统插件
    /// </summary>
    /// <param name="lastUnlockProgress"></param>
    /// <param name="currentUnlockProgress"></param>
    /// <param name="unlockedProgressPoint"></param>
    /// <param name="unlockedDifficultLevel"></param>
    /// <param name="unlockedEquipmentHashSet"></param>
    /// <param name="unlockedSystemPluginHashSet"></param>
    /// <param name="unlockedBattlePreparationHashSet"></param>
    /// <param name="unlockedSystemPlugin"></param>
    /// <param name="unlockedRandomMapObject"></param>
    /// <param name="unlockedBattlePreparation"></param>
    /// <param name="unlockedBattlePreparationRecipe"></param>
    /// <param name="unlockedBattlePreparationChip"></param>
    public static void UnlockByProgressPoint(out decimal lastUnlockProgress, out decimal currentUnlockProgress, 
        out bool unlockedProgressPoint, out bool unlockedDifficultLevel, 
        out HashSet<string> unlockedEquipmentHashSet, out HashSet<string> unlockedSystemPluginHashSet, out HashSet<string> unlockedBattlePreparationHashSet,
        out bool unlockedSystemPlugin, out bool unlockedRandomMapObject, out bool unlockedBattlePreparation, out bool unlockedBattlePreparationRecipe, out bool unlockedBattlePreparationChip)
    {
        // The progress values are handed to the caller before they change, then every flag and the
        // three shared sets are reset. An early return therefore leaves the caller with false
        // flags, empty sets and the progress values as read.
        SingletonBehaviour<UIManager>.Inst.Log("~~~~~~~~~~~~~~~~~~~~~~Start UnlockEquipment~~~~~~~~~~~~~~~~~~~~~~");

        lastUnlockProgress = ProgressPointLast;
        currentUnlockProgress = ProgressPointCurrent;
        unlockedProgressPoint = false;
        unlockedDifficultLevel = false;
        unlockedSystemPlugin = false;
        unlockedRandomMapObject = false;
        unlockedBattlePreparation = false;
        unlockedBattlePreparationRecipe = false;
        unlockedBattlePreparationChip = false;
        // The out sets are the class's own static instances. They are cleared right after being
        // assigned and filled during this call.
        unlockedEquipmentHashSet = _UnlockedEquipmentHashSet;
        unlockedSystemPluginHashSet = _UnlockedSystemPluginHashSet;
        unlockedBattlePreparationHashSet = _UnlockedBattlePreparationHashSet;
        _UnlockedEquipmentHashSet.Clear();
        _UnlockedSystemPluginHashSet.Clear();
        _UnlockedBattlePreparationHashSet.Clear();
        
        if (SaveCenter.Data?.PlayerData == null)
        {
            return;
        }
        
        //成就解锁难度
        //同一难度下,解锁下一个难度
        var modeIndex = Main.Game.GameModeIndex;
        var difficultyLevel = Main.Game.DifficultyLevel;
        // Opens the next difficulty of the current mode when the current one has passLevel30 set
        // and the next one is locked. At the top of the range the lookup for level + 1 fails, so
        // nothing opens. Example: playing level 2 with passLevel30 set and level 3 locked sets
        // level 3's unlock and unlockedDifficultLevel.
        if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modeIndex, difficultyLevel, out var statisticsPerDifficulty))
        {
            var difficultyLevel1 = difficultyLevel + 1;
            if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modeIndex, difficultyLevel1, out var statisticsPerDifficulty1)
                && statisticsPerDifficulty1.unlock == false
                && statisticsPerDifficulty.passLevel30)
            {
                unlockedDifficultLevel = true;
                statisticsPerDifficulty1.unlock = true;
                Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modeIndex, difficultyLevel1, statisticsPerDifficulty1);
            }

            Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(modeIndex, difficultyLevel, statisticsPerDifficulty);
        }
        

        //成就解锁解锁装备
        var unlockSettings = Main.Game.GameSetting.UnlockSettings;

        // Each threshold fires when it lies in (ProgressPointLast, ProgressPointCurrent]. With
        // last 10 and current 25, thresholds 20 and 25 fire, while 10 and 30 do not. Both values
        // are made equal at the end, so each threshold fires once per crossing.
        foreach (var unlockSetting in unlockSettings)
        {
            if (unlockSetting.progressPoint > ProgressPointLast && unlockSetting.progressPoint <= ProgressPointCurrent)
            {
                SingletonBehaviour<UIManager>.Inst.Log($"unlockProgress_Last:{ProgressPointLast} progressPoint: {unlockSetting.progressPoint} currentUnlockProgress:{ProgressPointCurrent} unlockSetting.equipmentCount: {unlockSetting.equipmentCount}");
                unlockedProgressPoint = true;
                // The flags accumulate with |=, so one threshold that enables a feature is enough
                // to report it, whatever the other crossed thresholds say.
                unlockedSystemPlugin |= unlockSetting.enableSystemPlugins;
                unlockedRandomMapObject |= unlockSetting.enableRandomMapObjects;
                unlockedBattlePreparation |= unlockSetting.enableBattlePreparation;
                unlockedBattlePreparationRecipe |= unlockSetting.enableBattlePreparation_Recipe;
                unlockedBattlePreparationChip |= unlockSetting.enableBattlePreparation_Chip;
                
                //解锁装备
                for (var i = 0; i < unlockSetting.equipmentCount; i++)
                {
                    // The pool is rebuilt before every pick from entries that are still locked, so
                    // an item unlocked by the previous pick cannot be drawn again. Only keys
                    // already in the dictionary take part, which is why Init seeds an entry for
                    // every setting.
                    using var availableEquipments = BufferList<string>.Spawn
                    (
                        SaveCenter.Data.PlayerData.Statistics_perEquipment
                            .Where(pair => !pair.Value.unlock)
                            .Select(pair => pair.Key)
                    );
                    // Weights come from UnlockWeight, with 0 for a name whose setting is missing.
                    // A null result is skipped, so a pick can unlock nothing and fewer than
                    // equipmentCount items may open.
                    var selectedEquipment = Main.Game.Rnd.GetWeightedElement(availableEquipments, settingName => SettingCenter.GetSetting<EquipmentSetting>(settingName)?.UnlockWeight ?? 0f);
                    if (selectedEquipment != null)
                    {
                        _UnlockedEquipmentHashSet.Add(selectedEquipment);
                        if (Get_StatisticsPerEquipment(selectedEquipment, out var statisticsPerEquipment))
                        {
                            statisticsPerEquipment.unlock = true;
                            Set_StatisticsPerEquipment(selectedEquipment, statisticsPerEquipment);
                        }
                    }
                }
                //解锁系统插件
                for (var i = 0; i < unlockSetting.systemPluginCount; i++)
                {
                    // Same draw-without-repeat scheme over the system plugins that are still
                    // locked.
                    using var availableSystemPlugins = BufferList<string>.Spawn
                    (
                        SaveCenter.Data.PlayerData.Statistics_perSystemPlugin
                            .Where(pair => !pair.Value.unlock)
                            .Select(pair => pair.Key)
                    );
                    var selectedSystemPlugin = Main.Game.Rnd.GetWeightedElement(availableSystemPlugins, name => SettingCenter.GetSetting<SystemPluginSetting>(name)?.UnlockWeight ?? 0f);
                    if (selectedSystemPlugin != null)
                    {
                        _UnlockedSystemPluginHashSet.Add(selectedSystemPlugin);
                        if (Get_StatisticsSystemPlugin(selectedSystemPlugin, out var statisticsPerSystemPlugin))
                        {
                            statisticsPerSystemPlugin.unlock = true;
                            Set_StatisticsPerSystemPlugin(selectedSystemPlugin, statisticsPerSystemPlugin);
                        }
                    }
                }
                //解锁战备配方
                for (var i = 0; i < unlockSetting.battlePreparationRecipeCount; i++)
                {
                    // Recipes and chips share the battle preparation dictionary. The EntryType
                    // filter keeps each pool to its own kind, while the names unlocked for both go
                    // into one shared set.
                    using var availableSettingNameList = BufferList<string>.Spawn
                    (
                        SaveCenter.Data.PlayerData.Statistics_perBattlePreparation
                            .Where(pair => !pair.Value.unlock && SettingCenter.GetSetting<BuildingCraftSetting>(pair.Key)?.EntryType == BuildingCraftSetting.EntryTypes.Recipe)
                            .Select(pair => pair.Key)
                    );
                    var selectedSettingName = Main.Game.Rnd.GetWeightedElement(availableSettingNameList, settingName => SettingCenter.GetSetting<BuildingCraftSetting>(settingName)?.UnlockWeight ?? 0f);
                    if (selectedSettingName != null)
                    {
                        _UnlockedBattlePreparationHashSet.Add(selectedSettingName);
                        if (Get_StatisticsPerBattlePreparation(selectedSettingName, out var statisticsPerBattlePreparation))
                        {
                            statisticsPerBattlePreparation.unlock = true;
                            Set_StatisticsBattlePreparation(selectedSettingName, statisticsPerBattlePreparation);
                        }
                    }
                }
                //解锁战备核心
                for (var i = 0; i < unlockSetting.battlePreparationChipCount; i++)
                {
                    // Chip pool, built the same way as the recipe pool but filtered on
                    // EntryTypes.Chip.
                    using var availableSettingNameList = BufferList<string>.Spawn
                    (
                        SaveCenter.Data.PlayerData.Statistics_perBattlePreparation
                            .Where(pair => !pair.Value.unlock && SettingCenter.GetSetting<BuildingCraftSetting>(pair.Key)?.EntryType == BuildingCraftSetting.EntryTypes.Chip)
                            .Select(pair => pair.Key)
                    );
                    var selectedSettingName = Main.Game.Rnd.GetWeightedElement(availableSettingNameList, settingName => SettingCenter.GetSetting<BuildingCraftSetting>(settingName)?.UnlockWeight ?? 0f);
                    if (selectedSettingName != null)
                    {
                        _UnlockedBattlePreparationHashSet.Add(selectedSettingName);
                        if (Get_StatisticsPerBattlePreparation(selectedSettingName, out var statisticsPerBattlePreparation))
                        {
                            statisticsPerBattlePreparation.unlock = true;
                            Set_StatisticsBattlePreparation(selectedSettingName, statisticsPerBattlePreparation);
                        }
                    }
                }

                //解锁固定装备
                UnlockEquipmentFixed(unlockSetting.unlock_EquipmentSettings, _UnlockedEquipmentHashSet);
                // The fixed lists, like the equipment one just before, run after the random draws.
                // An item already drawn in this call is simply set unlocked again, and the set
                // keeps a single copy of its name.
                UnlockSystemPluginFixed(unlockSetting.unlock_SystemPluginSettings, _UnlockedSystemPluginHashSet);
                UnlockBattlePreparationRecipeFixed(unlockSetting.unlock_BattlePreparationRecipes, _UnlockedBattlePreparationHashSet);
                Unlock_BattlePreparationChipFixed(unlockSetting.unlock_BattlePreparationChips, _UnlockedBattlePreparationHashSet);
            }
        }

        SingletonBehaviour<UIManager>.Inst.Log("~~~~~~~~~~~~~~~~~~~~~~End UnlockEquipment~~~~~~~~~~~~~~~~~~~~~~");

        // Clamps the current value into 0..ProgressPointMax using MathEX's OutOfRange mode. It
        // then makes last equal to current, so HasUnlockProgress turns false and the thresholds
        // just handled cannot fire again.
        var progressPoint = ProgressPointCurrent.Clamp(0, Main.Game.Data.ProgressPointMax, MathEX.ClampType.OutOfRange);
        ProgressPointCurrent = progressPoint;
        ProgressPointLast = progressPoint;

        SaveCenter.SaveData();
    }

    /// <summary>
    /// Unlocks each listed recipe and records its name in the shared battle preparation set,
    /// skipping nulls.
    /// </summary>
    private static void UnlockBattlePreparationRecipeFixed(ReadOnlyCollection<BuildingCraftSetting> battlePreparationRecipes, HashSet<string> unlockedBattlePreparationHashSet)
    {
        foreach (var t in battlePreparationRecipes)
        {
            if (t == null)
            {
                continue;
            }

            Set_BattlePreparation_unlock(t.SettingName, true);
            unlockedBattlePreparationHashSet.Add(t.SettingName);
        }
    }

    /// <summary>
    /// Chip counterpart of UnlockBattlePreparationRecipeFixed, writing to the same shared set.
    /// </summary>
    private static void Unlock_BattlePreparationChipFixed(ReadOnlyCollection<BuildingCraftSetting> battlePreparationChips, HashSet<string> unlockedBattlePreparationHashSet)
    {
        foreach (var t in battlePreparationChips)
        {
            if (t == null)
            {
                continue;
            }

            Set_BattlePreparation_unlock(t.SettingName, true);
            unlockedBattlePreparationHashSet.Add(t.SettingName);
        }
    }

    /// <summary>
    /// True while points gained since the last UnlockByProgressPoint are still waiting to be spent.
    /// </summary>
    public static bool HasUnlockProgress => ProgressPointCurrent > ProgressPointLast;

    /// <summary>
    /// 当前解锁进度
    /// </summary>
    public static int ProgressPointCurrent
    {
        // Reads 0 and ignores writes when no save is loaded. Only this class can change the value.
        get => SaveCenter.Data?.PlayerData?.progressPointCurrent ?? 0;
        private set
        {
            if (SaveCenter.Data?.PlayerData != null)
            {
                SaveCenter.Data.PlayerData.progressPointCurrent = value;
            }
        }
    }

    /// <summary>
    /// 上次解锁进度
    /// </summary>
    public static int ProgressPointLast
    {
        // Baseline for threshold checks. It is raised to the current value at the end of
        // UnlockByProgressPoint.
        get => SaveCenter.Data?.PlayerData?.progressPointLast ?? 0;
        private set
        {
            if (SaveCenter.Data?.PlayerData != null)
            {
                SaveCenter.Data.PlayerData.progressPointLast = value;
            }
        }
    }


    /// <summary>
    /// Adds the points and clamps the result to 0..ProgressPointMax. Example: current 95, max 100
    /// and reward 10 give 105, stored as 100; a reward of -200 from 50 gives 0. The value is not
    /// saved here.
    /// </summary>
    public static void GainProgressPoint(int rewardPoint)
    {
        ProgressPointCurrent += rewardPoint;
        ProgressPointCurrent = Mathf.Clamp(ProgressPointCurrent, 0, Main.Game.Data.ProgressPointMax);
        
        SingletonBehaviour<UIManager>.Inst.Log($"GainProgressPoint: {rewardPoint} totalPoint: {ProgressPointCurrent}");
    }

    /// <summary>
    /// Kill count for one monster, or 0 without a save.
    /// </summary>
    public static int TheMonsterKillCount(string settingName)
    {
        return SaveCenter.Data?.PlayerData?.Statistics_perMonster?.GetOrNew(settingName).count_kill ?? 0;
    }

    public static int MonsterKillTotalCount()
    {
        return SaveCenter.Data?.PlayerData?.MonsterKillTotalCount ?? 0;
    }
    
    /// <summary>
    /// True when every stored entry is unlocked. An empty dictionary gives true and a missing save
    /// gives false. Settings without an entry are not checked, so the answer depends on Init having
    /// seeded them.
    /// </summary>
    public static bool IsAllEquipmentUnlock()
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perEquipment;
        if (dict is null) return false;

        var result = true;
        foreach (var pair in dict.Values)
        {
            result &= pair.unlock;
        }

        return result;
    }

    /// <summary>
    /// Same check as IsAllEquipmentUnlock over the system plugin entries.
    /// </summary>
    public static bool IsAllSystemPluginUnlock()
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perSystemPlugin;
        if (dict is null) return false;

        var result = true;
        foreach (var pair in dict.Values)
        {
            result &= pair.unlock;
        }

        return result;
    }

    /// <summary>
    /// Starts from true and clears it only when the lookup succeeds and passLevel30 is false. An
    /// out-of-range level or a missing save therefore reports completed.
    /// </summary>
    public static bool TheDifficultyHasCompleted(int gameModeIndex, int difficultyLevel)
    {
        var result = true;
        if (Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(gameModeIndex, difficultyLevel, out var statisticsPerDifficulty))
        {
            result &= statisticsPerDifficulty.passLevel30;
        }

        return result;
    }

    public static bool TheDifficultyHasUnlocked(int gameModeIndex, int difficultyLevel)
    {
        return Get_PerDifficulty_unlock(gameModeIndex, difficultyLevel);
    }

    public static bool TheDifficultyHasPassedLevel30(int gameModeIndex, int difficultyLevel)
    {
        return Get_PerDifficulty_passLevel30(gameModeIndex, difficultyLevel);
    }

    public static bool TheDifficultyHasPassedUnlockLevel(int gameModeIndex, int difficultyLevel)
    {
        return Get_PerDifficulty_passUnlockLevel(gameModeIndex, difficultyLevel);
    }

    /// <summary>
    /// Passed count for a level, or 0 for a null setting or a missing save.
    /// </summary>
    public static int Get_TheLevelPassedCount(LevelSetting levelSetting)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perLevel;
        if (levelSetting is null || dict is null) return 0;

        return dict.GetOrNew(levelSetting.SettingName).count_Passed;
    }

    /// <summary>
    /// Read-modify-write through GetOrNew. The record is stored back with the indexer and not
    /// saved.
    /// </summary>
    public static void Set_TheLevelPassedCount(LevelSetting levelSetting, int passedCount)
    {
        var dict = SaveCenter.Data?.PlayerData?.Statistics_perLevel;
        if (levelSetting is null || dict is null) return;
        var statisticsLevelPer = dict.GetOrNew(levelSetting.SettingName);
        statisticsLevelPer.count_Passed = passedCount;
        dict[levelSetting.SettingName] = statisticsLevelPer;
    }

    /// <summary>
    /// Highest mode-0 difficulty key whose unlock flag is set, or 0 when none is. Example: levels
    /// 0, 1 and 3 unlocked give 3, even though 2 is locked. Only entries already in the dictionary
    /// count.
    /// </summary>
    public static int HighestUnlockedLevel
    {
        get
        {
            var dict = SaveCenter.Data?.PlayerData?.Statistics_perDifficulty;
            if (dict is null) return 0;

            // The Count check avoids calling Max on an empty sequence, which would throw
            // InvalidOperationException.
            return dict.Count(s => s.Value.unlock) != 0 ? dict.Where(s => s.Value.unlock).Max(s => s.Key) : 0;
        }
    }

    /// <summary>
    /// Applies a progress value once per save. It sets and clamps ProgressPointCurrent, then runs
    /// UnlockByProgressPoint so every threshold between the stored ProgressPointLast and the new
    /// value fires. Finally it marks the save as continued and writes it.
    /// </summary>
    public static void ContinueSaveData(int progressPoint)
    {
        // A missing save counts as already continued, which also keeps the SaveCenter.Data
        // dereference below from running without data.
        var alreadyContinued = SaveCenter.Data?.PlayerData?.HasSaveDataBeenContinued ?? true;
        if (alreadyContinued) return;

        // The value replaces the current points instead of adding to them. If it is not above
        // ProgressPointLast, no threshold fires.
        ProgressPointCurrent = progressPoint;
        ProgressPointCurrent = Mathf.Clamp(ProgressPointCurrent, 0, Main.Game.Data.ProgressPointMax);
        UnlockByProgressPoint(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
        SaveCenter.Data.PlayerData.HasSaveDataBeenContinued = true;
        SaveCenter.SaveData();
        
        SingletonBehaviour<UIManager>.Inst.Log($"ContinueSaveData:{progressPoint}");
    }
}
