/*
 * Holds one run of the game and answers the data-driven rule system on its behalf. The nested
 * FieldContext turns string keys into live values, such as currency, life, level category and
 * building counts, and runs keyed actions that change the save data, inventory, terrain or UI. The
 * outer class drives the level cycle: OnEnter sets up a run, PrepareThenStartLevel grants rewards
 * and signals the main state machine, and EndLevel settles loot, damage and statistics before
 * choosing the next level, a test level, a win or a loss. Every frame, Update refreshes plugins
 * and statuses, then fires change events when the turret counts or the longest path differ from
 * the last stored values.
 */
using BuildingSystem;
using EquipmentSystem;
using Fields;
using MonsterSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.PoolSystem;
using Utility.Random;

public class Game : IDataFieldContextOwner
{
    #region Context
    /// <summary>
    /// Last values seen by DetectValueChanged. They start at 0, so the first Update that finds any
    /// base turret, synthesis turret or nonzero path length fires the matching change event once.
    /// </summary>
    private int count_BaseTurret_Last = 0;
    private int count_SynthesisTurret_Last = 0;
    private int pathLength_Last = 0;
    /// <summary>
    /// Adapter that exposes this Game to the field system. GetData answers value queries by key,
    /// PerformAction runs actions by key, and the Collect methods tell the system which sources,
    /// listeners and child contexts to search. It holds a back-reference to the Game that created
    /// it, so every lookup reads the current game state rather than a copy taken at construction.
    /// </summary>
    public class FieldContext : DataFieldContext
    {
        private Game game;
        public FieldContext(Game game) { this.game = game; }

        public override string Name => "Game";

        /// <summary>
        /// Adds nothing of its own for flag-based collection; all contexts here come from the base
        /// class.
        /// </summary>
        protected override void CollectContexts(int contextFlag, FieldContexts contexts)
        {
            base.CollectContexts(contextFlag, contexts);
        }

        /// <summary>
        /// System plugins and active statuses are registered as child contexts, so their own fields
        /// and events are reached through this context. The null-conditional means a missing
        /// StatusStorage is passed on as null.
        /// </summary>
        protected override void GetSubContexts(FieldContexts contexts)
        {
            contexts.Add(game.Inventory.SystemPlugins, recursive: true);
            contexts.Add(game.StatusStorage?.Statuses, recursive: true);
        }

        /// <summary>
        /// isInterested is set true before the switch because every listed key is handled here.
        /// Keys that match no case fall through to base.GetData, which sets isInterested itself
        /// through its own out parameter.
        /// </summary>
        protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
        {
            isInterested = true;
            var parameters = fieldQuery.Parameters;
            var resultKey = fieldQuery.Setting.ResultKey;
            switch (resultKey)
            {
                // Draws a new value from the shared random source on every query, so two queries
                // in the same frame can return different numbers.
                case "Game_Random01": return game.Rnd.GetFloat();
                case "Game_BattleTime": return game.Battle.Time;
                case "Game_LevelNumber": return game.Data.LevelNumber;
                case "Game_Currency": return game.Data.Currency;
                case "Game_Life": return game.Data.Life;
                case "Game_Difficulty": return game.DifficultyLevel;
                case "Game_Mode": return game.GameModeIndex;
                case "Game_PurchasedGroundCount": return game.Data.PurchasedGroundCount;
                // These three flags compare the current level's category against Standard, Elite
                // and Boss, so at most one of them is true for a given level.
                case "Game_IsNormalLevel": return game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Standard;
                case "Game_IsEliteLevel": return game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Elite;
                case "Game_IsBossLevel": return game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Boss;
                case "Game_CoreDamaged": return game.Battle.Damaged;
                case "HasDrawnCardInCurrentLevel": return StatisticsManager.HasDrawnCardInCurrentLevel;
                // Returns -1 when nothing has been gained yet, so rules can tell "no equipment"
                // apart from any real setting id.
                case "Game_LastEquipmentId": return (game.Inventory.Equipment_LastGained == null) ? -1 : game.Inventory.Equipment_LastGained.SettingId;
                case "Game_CanStartBattle": return game.Construction.CanStartBattle();
                case "Game_CurrentSystemPluginCount": return game.Inventory.SystemPlugins.Count;
                case "Game_LootLevel": return game.Data.LootLevel;
                case "Game_CurrentSupplyCount": return game.Data.SupplyCount;
                case "Game_CurrentSupplyLevel": return game.Data.SupplyLevel;
                case "Game_AcidActivateMode": return game.Data.AcidActivateMode;
                // Peeks at the first queued level without removing it. When the queue is empty,
                // the ?? yields 0.
                case "Game_NextLevelCurrencyReward": return game.Data.LevelQueue.FirstOrDefault()?.CurrencyReward ?? 0;
                // Gets the value by spawning a temporary monster from the level's monster setting,
                // with fromLastSpawner set, reading its HP_Max, and despawning it at once. The
                // stat therefore includes whatever the spawn path applies to a fresh monster.
                // Without a level setting it returns decimal zero.
                case "Game_HighestMonsterMaxHP":
                    {
                        var highestMonsterHP = new decimal();
                        var currentLevelSetting = Main.Game.Data.LevelSetting;
                        if (currentLevelSetting == null)
                        {
                            return highestMonsterHP;
                        }
                        // Normal-type levels use the last entry of MonsterSettings as the
                        // reference monster. Any other type uses the single MonsterSetting.
                        var monsterSetting = currentLevelSetting.MonsterType == DataSystem.LevelSetting.MonsterTyps.Normal
                            ? currentLevelSetting.MonsterSettings.LastOrDefault() : currentLevelSetting.MonsterSetting;
                        var spawnParam = new Monster.SpawnParam
                        {
                            fromLastSpawner = true
                        };
                        var uMonster = Monster.Spawn(Main.Game.Battle, monsterSetting, Vector2Int.zero, spawnParam);
                        if (uMonster.IsValid)
                        {
                            highestMonsterHP = uMonster.Component.HP_Max;
                        }
                        // Despawn runs whether or not the spawned handle was valid, so the probe
                        // never leaves a monster in the battle.
                        uMonster.Despawn();
                        return highestMonsterHP;
                    }
                case "Game_OwnItemCount_Building":
                    {
                        var a0 = parameters[0];
                        // The first query parameter is read as a setting name and resolved through
                        // SettingCenter. The building, achievement and level lookups below follow
                        // the same pattern.
                        var buildingSetting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(a0.AsString(null));
                        return game.Inventory.GetCount(buildingSetting);
                    }
                case "Game_OwnedCount_Building":
                    {
                        var a0 = parameters[0];
                        var buildingSetting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(a0.AsString(null));
                        // Counts copies waiting in the inventory plus those already placed on the
                        // terrain. For example, 2 in the inventory and 3 placed returns 5. The two
                        // keys before and after this one return only one side of that sum.
                        return game.Inventory.GetCount(buildingSetting) + game.Terrain.Data.GetBuildingCount(buildingSetting);
                    }
                case "Game_OwnedCount_Building_OnTerrain":
                    {
                        var a0 = parameters[0];
                        var buildingSetting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(a0.AsString(null));
                        return game.Terrain.Data.GetBuildingCount(buildingSetting);
                    }
                case "Game_AchievementCount": return AchievementSystem.AchievementCenter.UnlockedCount;
                case "Game_OwnAchievement":
                    {
                        var a0 = parameters[0];
                        var achievementSetting = SettingCenter.GetSetting<DataSystem.AchievementSetting>(a0.AsString(null));
                        // An unknown achievement name gives a null setting, and the
                        // null-conditional passes null on to IsUnlocked.
                        return AchievementSystem.AchievementCenter.IsUnlocked(achievementSetting?.SettingName);
                    }
                case "Game_LongestPathLength":
                    // Asks every spawner for its path length and returns the largest. A spawner
                    // reference whose component is not a Building_Spawner counts as -1. For
                    // example, lengths 12, 7 and -1 give 12. With no spawners at all,
                    // FirstOrDefault on ints returns 0.
                    return game.Terrain.Data.BuildingRefs_Spawner
                        .Select(spawnerRef => new { spawnerRef, spawner = spawnerRef.Component as Building_Spawner })
                        .Select(a => new
                        {
                            a.spawnerRef,
                            pathLength = a.spawner?.GetPathLength() ?? -1
                        })
                        .OrderByDescending(a => a.pathLength)
                        .Select(a => a.pathLength)
                        .FirstOrDefault();
                case "Game_TheMonsterKillCount":
                    {
                        var a0 = parameters[0];
                        return StatisticsManager.TheMonsterKillCount(a0.AsString(null));
                    }
                case "Game_MonsterKillTotalCount": return StatisticsManager.MonsterKillTotalCount();
                case "Game_IsAllEquipmentUnlock": return StatisticsManager.IsAllEquipmentUnlock();
                case "Game_IsAllSystemPluginUnlock": return StatisticsManager.IsAllSystemPluginUnlock();
                case "Game_TheDifficultyHasUnlocked":
                    {
                        // The difficulty queries below pair the game mode currently in the save
                        // data with a difficulty number taken from the first parameter.
                        var gameModeIndex = Main.Game.GameModeIndex;
                        var a1 = parameters[0];
                        return StatisticsManager.TheDifficultyHasUnlocked(gameModeIndex, a1.AsInt());
                    }
                case "Game_TheDifficultyHasCompleted":
                    {
                        var gameModeIndex = Main.Game.GameModeIndex;
                        var a1 = parameters[0];
                        // Logs the raw parameter and its value type through the UI manager before
                        // the lookup runs.
                        UISystem.UIManager.Inst.Log($"{parameters[0]} \t {a1.dataValueType}");
                        return StatisticsManager.TheDifficultyHasCompleted(gameModeIndex, a1.AsInt());
                    }
                case "Game_TheDifficultyHasPassedLevel30":
                    {
                        var gameModeIndex = Main.Game.GameModeIndex;
                        var a1 = parameters[0];
                        return StatisticsManager.TheDifficultyHasPassedLevel30(gameModeIndex, a1.AsInt());
                    }
                case "Game_TheDifficultyHasPassedUnlockLevel":
                    {
                        var gameModeIndex = Main.Game.GameModeIndex;
                        var a1 = parameters[0];
                        return StatisticsManager.TheDifficultyHasPassedUnlockLevel(gameModeIndex, a1.AsInt());
                    }
                // Unlike the neighbouring cases this one has no braces, so its local a01 is scoped
                // to the whole switch.
                case "Game_TheLevelPassedCount":
                    var a01 = parameters[0];
                    return StatisticsManager.Get_TheLevelPassedCount(SettingCenter.GetSetting<DataSystem.LevelSetting>(a01.AsString(null)));
                case "Game_DrawCardCountUsingCurrency": return game.Data.DrawCardCountUsingCurrency;
                case "Game_ProgressPoint": return game.Data.ProgressPointCurrent;
                // Both turret counts are computed fresh on each query by scanning the turrets on
                // the terrain.
                case "Game_BaseTurretCount": return game.count_BaseTurret_Current;
                case "Game_SynthesisTurretCount": return game.count_SynthesisTurret_Current;
                case "Game_DifficultyLevel_highestUnlocked_OldSaveData": return StatisticsManager.HighestUnlockedLevel;
            }
            // Falls back to the base context for keys not handled above.
            return base.GetData(fieldQuery, out isInterested);
        }

        /// <summary>
        /// Registers the objects whose fields take part in value resolution: the global game
        /// setting and its effectors, the save data, the current level's effectors, the UI manager
        /// and the game-mode setting. The level effectors use null-conditionals, so a missing level
        /// setting contributes null instead of throwing.
        /// </summary>
        protected override void CollectFieldSources(FieldSources sources)
        {
            base.CollectFieldSources(sources);

            sources.Add(game.GameSetting);
            sources.Add(game.GameSetting.Effectors);
            sources.Add(game.Data);
            sources.Add(game?.Data?.LevelSetting?.Effectors);
            sources.Add(UISystem.UIManager.Inst);

            var difficultySetting = game.GameModeSetting;
            // When teaching mode is on, effectors come from the tutorial UI settings; otherwise
            // they come from the normal UI settings. Only one set is active at a time.
            sources.Add(UISystem.UIManager.Inst.enableTeach ?
                difficultySetting?.TutorialUISettings?.SelectMany(s => s.Effectors)
                :
                difficultySetting?.UISettings.SelectMany(s => s.Effectors)
                );
            sources.Add(difficultySetting?.Effectors);
        }

        /// <summary>
        /// For events, every turret on the terrain, every monster in the battle and every equipment
        /// piece on those turrets joins as a recursive child context. This lets an event reach
        /// handlers attached to any of them. The action overload further down builds exactly the
        /// same set.
        /// </summary>
        protected override void CollectContexts(FieldEvent e, FieldContexts contexts)
        {
            base.CollectContexts(e, contexts);
            // The "as" cast yields null for a component that is not a Building_Turret. The
            // SelectMany below reads Equipments on every element.
            var turrets = game.Terrain.Data.BuildingRefs_Turret.Select(bRef => bRef.Component as Building_Turret);
            var monsters = game.Battle.Monsters.Select(mRef => mRef.Component);
            var equipments = turrets.SelectMany(t => t.Equipments);
            contexts.Add(turrets, recursive: true);
            contexts.Add(monsters, recursive: true);
            contexts.Add(equipments, recursive: true);
        }

        /// <summary>
        /// Collects event listeners in this order: UI settings (tutorial or normal, chosen the same
        /// way as in CollectFieldSources), locked achievements, global game event actions, then
        /// game-mode event actions.
        /// </summary>
        protected override void CollectEventListeners(FieldEventListeners listeners)
        {
            base.CollectEventListeners(listeners);

            var difficultySetting = game.GameModeSetting;
            listeners.Add(UISystem.UIManager.Inst.enableTeach ?
                difficultySetting?.TutorialUISettings.SelectMany(s => s.EventActions)
                :
                difficultySetting?.UISettings.SelectMany(s => s.EventActions)
                );
            listeners.Add(AchievementSystem.AchievementCenter.LockedSettings);
            listeners.Add(game.GameSetting.EventActions);
            listeners.Add(game.GameModeSetting?.EventActions);
        }

        protected override void CollectContexts(FieldAction a, FieldContexts contexts)
        {
            base.CollectContexts(a, contexts);
            var turrets = game.Terrain.Data.BuildingRefs_Turret.Select(bRef => bRef.Component as Building_Turret);
            var monsters = game.Battle.Monsters.Select(mRef => mRef.Component);
            var equipments = turrets.SelectMany(t => t.Equipments);
            contexts.Add(turrets, recursive: true);
            contexts.Add(monsters, recursive: true);
            contexts.Add(equipments, recursive: true);
        }

        /// <summary>
        /// Runs the action named by the setting key. Parameters are positional, and each case reads
        /// only the indices it needs. Unknown keys are passed to base.PerformAction, which decides
        /// isInterested for them.
        /// </summary>
        protected override void PerformAction(FieldAction fieldAction, out bool isInterested)
        {
            isInterested = true;
            var parameters = fieldAction.Parameters;
            var actionKey = fieldAction.Setting.Key;
            switch (actionKey)
            {
                case "Game_GainCurrency":
                    {
                        var a0 = parameters[0];
                        // Adds the first parameter as an integer. A negative value lowers the
                        // currency, and there is no floor here.
                        game.Data.Currency += a0.AsInt();
                    }
                    break;
                case "Game_GainCurrencyLevelReward":
                    {
                        var a0 = parameters[0];
                        // Adds to the per-level currency accumulator instead of to currency
                        // directly. GainLevelReward later pays out and resets that accumulator.
                        game.Data.LevelReward_Currency += a0.AsInt();
                    }
                    break;
                case "Game_GainEquipment_Directly":
                    {
                        var a0 = parameters[0];
                        var equipment = new Equipment(SettingCenter.GetSetting<DataSystem.EquipmentSetting>(a0.AsString(null)));
                        game.Inventory.Add(equipment);
                    }
                    break;
                case "Game_GainEquipment_FromPool":
                    {
                        var a0 = parameters[0];
                        var count = a0.AsInt();
                        // Each draw takes a setting from the loot pools by weighted rarity and
                        // then removes it from the drop pool, so a single call never yields the
                        // same pooled setting twice. A draw that finds nothing is skipped, so
                        // fewer items than requested may arrive.
                        for (var i = 0; i < count; i++)
                        {
                            var setting = game.GetEquipmentFromDropPool();
                            if (setting == null) continue;
                            var equipment = new Equipment(setting);
                            game.Data.RemoveEquipmentFromDropPool(setting);
                            game.Inventory.Add(equipment, isGain: true);
                        }
                    }
                    break;
                case "Game_GainEquipment_Random":
                    {
                        var a0 = parameters[0];
                        var count = a0.AsInt();
                        for (var i = 0; i < count; i++)
                        {
                            // Picks uniformly from all equipment settings and leaves the drop pool
                            // untouched, so duplicates are possible.
                            var setting = game.Rnd.GetElement(SettingCenter.GetSettings<DataSystem.EquipmentSetting>());
                            if (setting == null) continue;
                            var equipment = new Equipment(setting);
                            game.Inventory.Add(equipment, isGain: true);
                        }
                    }
                    break;
                case "Game_GainEquipment_Expression":
                    {
                        var a0 = parameters[0];
                        // The literal "all", in any letter case, grants one of every equipment
                        // setting with isGain false. The break inside the block ends this case, so
                        // the expression parsing below is skipped.
                        if (a0.AsString(null).ToLowerInvariant().Equals("all"))
                        {
                            foreach (var setting in SettingCenter.GetSettings<DataSystem.EquipmentSetting>())
                            {
                                game.Inventory.Add(new Equipment(setting), isGain: false);
                            }
                            break;
                        }
                        a0 = parameters[0];
                        // The expression lists entries separated by '|', each either "Name" or
                        // "Name_Count". For example, "Blade_3|Shield" adds three Blade and one
                        // Shield.
                        var equipArr = a0.AsString(null).Split('|');
                        for (var j = 0; j < equipArr.Length; j++)
                        {
                            var equipText = equipArr[j];
                            var array = equipText.Split('_');
                            if (array.Length == 0) continue;
                            var num = 1;
                            var settingName = array.TryGet(0);
                            var countText = array.TryGet(1);
                            if (array.Length == 2)
                            {
                                // Convert.ToInt32 throws on count text that is not numeric.
                                num = Convert.ToInt32(countText);
                            }
                            var setting = SettingCenter.GetSetting<DataSystem.EquipmentSetting>(settingName);
                            if (setting == null) continue;
                            for (var k = 0; k < num; k++)
                            {
                                var equipment = new Equipment(setting);
                                game.Inventory.Add(equipment, isGain: false);
                            }
                        }
                    }
                    break;
                case "Game_GainSystemPlugin_Directly":
                    {
                        var a0 = parameters[0];
                        var plugin = new SystemPluginSystem.SystemPlugin(SettingCenter.GetSetting<DataSystem.SystemPluginSetting>(a0.AsString(null)));
                        game.Inventory.Add(plugin);
                    }
                    break;
                case "Game_GainSystemPlugin_FromPool":
                    {
                        var a0 = parameters[0];
                        var count = a0.AsInt();
                        for (var i = 0; i < count; i++)
                        {
                            // Works like the equipment pool case: a random plugin setting is
                            // drawn, removed from the plugin pool and added, and empty draws are
                            // skipped.
                            var setting = game.Data.Plugin_GetRandomFromPool();
                            if (setting == null) continue;
                            var plugin = new SystemPluginSystem.SystemPlugin(setting);
                            game.Data.Plugin_RemoveFromPool(setting);
                            game.Inventory.Add(plugin);
                        }
                    }
                    break;
                case "Game_GainSystemPlugin_Expression":
                    {
                        var a0 = parameters[0];
                        if (a0.AsString(null).ToLowerInvariant().Equals("all"))
                        {
                            foreach (var setting in SettingCenter.GetSettings<DataSystem.SystemPluginSetting>())
                            {
                                game.Inventory.Add(new SystemPluginSystem.SystemPlugin(setting));
                            }
                            break;
                        }
                        a0 = parameters[0];
                        var pluginArr = a0.AsString(null).Split('|');
                        for (var j = 0; j < pluginArr.Length; j++)
                        {
                            var pluginText = pluginArr[j];
                            var array = pluginText.Split('_');
                            if (array.Length == 0) continue;
                            var num = 1;
                            var settingName = array.TryGet(0);
                            var countText = array.TryGet(1);
                            if (array.Length == 2)
                            {
                                num = Convert.ToInt32(countText);
                            }
                            var setting = SettingCenter.GetSetting<DataSystem.SystemPluginSetting>(settingName);
                            if (setting == null) continue;
                            for (var k = 0; k < num; k++)
                            {
                                var plugin = new SystemPluginSystem.SystemPlugin(setting);
                                game.Inventory.Add(plugin);
                            }
                        }
                    }
                    break;
                case "Game_GainBuilding":
                    {
                        var a0 = parameters[0];
                        var buildingSetting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(a0.AsString(null));
                        game.Inventory.Add(buildingSetting);
                    }
                    break;
                case "Game_GainTileGroup":
                    {
                        var a0 = parameters[0];
                        var tileGroupSetting = SettingCenter.GetSetting<DataSystem.TileGroupSetting>(a0.AsString(null));
                        game.Inventory.Add(tileGroupSetting);
                    }
                    break;
                case "Game_GainTileGroupWithCount":
                    {
                        var a0 = parameters[0];
                        var tileGroupSetting = SettingCenter.GetSetting<DataSystem.TileGroupSetting>(a0.AsString(null));
                        if (tileGroupSetting == null)
                        {
                            break;
                        }
                        // The count is re-read from the second parameter on each pass. A count of
                        // zero or less adds nothing.
                        for (var i = 0; i < parameters[1].AsInt(); i++)
                        {
                            game.Inventory.Add(tileGroupSetting);
                        }
                    }
                    break;
                case "Game_GainPlatform":
                    {
                        var a0 = parameters[0];
                        var count = a0.AsInt();
                        for (var i = 0; i < count; i++)
                        {
                            // Picks a random platform tile group from the current difficulty's
                            // table. This assumes that the Platform category key is present in
                            // that table.
                            var platformTileGroup = game.Rnd.GetElement(game.PerDifficultySetting.TilegroupSettings_ByCategory[DataSystem.TileGroupSetting.Categorys.Platform]);
                            game.Inventory.Add(platformTileGroup);
                        }
                    }
                    break;
                case "Game_GainPlatformWithExclusion":
                    {
                        var a0 = parameters[0];
                        var count = a0.AsInt();
                        a0 = parameters[1];
                        string[] exclusions = a0.AsString(null).Split('|');
                        for (var i = 0; i < count; i++)
                        {
                            var platformTileGroup = game.Rnd.GetElement(game.PerDifficultySetting.TilegroupSettings_ByCategory[DataSystem.TileGroupSetting.Categorys.Platform]);
                            // Retries up to 50 times to find a platform whose setting name is not
                            // in the '|'-separated exclusion list. If every try lands on an
                            // excluded name, the check after the loop keeps that copy from being
                            // added, so this platform is simply skipped.
                            var tryCount = 50;
                            while (exclusions.Contains(platformTileGroup.SettingName))
                            {
                                platformTileGroup = game.Rnd.GetElement(game.PerDifficultySetting.TilegroupSettings_ByCategory[DataSystem.TileGroupSetting.Categorys.Platform]);
                                tryCount--;
                                if (tryCount <= 0) break;
                            }
                            if (!exclusions.Contains(platformTileGroup.SettingName))
                            {
                                game.Inventory.Add(platformTileGroup);
                            }
                        }
                    }
                    break;
                case "Game_InsertLevel":
                    {
                        var a0 = parameters[0];
                        var levelSetting = SettingCenter.GetSetting<DataSystem.LevelSetting>(a0.AsString(null));
                        // Inserts the named level into the level queue, using the game setting's
                        // MapEliteDelay and the flag true.
                        game.Data.InsertLevel(levelSetting, game.GameSetting.MapEliteDelay, true);
                    }
                    break;
                case "Game_GainSupplyCount":
                    {
                        var a0 = parameters[0];
                        game.Data.SupplyCount += a0.AsInt();
                    }
                    break;
                case "Game_GainSupplyLevel":
                    {
                        var a0 = parameters[0];
                        game.Data.SupplyLevel += a0.AsInt();
                    }
                    break;
                case "Game_AddStatus":
                    {
                        var a0 = parameters[0];
                        var setting = SettingCenter.GetSetting<DataSystem.StatusSetting>(a0.AsString(null));
                        var a1 = parameters[1];
                        var a2 = parameters[2];
                        // The second parameter is read as a float and the third as a number, each
                        // defaulting to 0, and both go to StatusStorage.Add.
                        game.StatusStorage.Add(setting, a1.AsFloat(0), a2.AsNumber(0));
                    }
                    break;
                case "Game_RemoveStatus":
                    {
                        var a0 = parameters[0];
                        var setting = SettingCenter.GetSetting<DataSystem.StatusSetting>(a0.AsString(null));
                        game.StatusStorage.Remove(setting);
                    }
                    break;
                case "Game_DuplicateSelectedEquip":
                    {
                        var a0 = parameters[0];
                        var category = a0.AsString(null);
                        var a1 = parameters[1];
                        // Only opens a UI panel with the category and count. The duplication
                        // itself happens in the UI after the player picks.
                        UISystem.UIManager.Inst.ShowChooseEquipment_Duplicate(category, a1.AsInt());
                    }
                    break;
                case "Game_RemoveSelectedEquip":
                    {
                        var a0 = parameters[0];
                        var category = a0.AsString(null);
                        var a1 = parameters[1];
                        UISystem.UIManager.Inst.ShowChooseEquipment_Remove(category, a1.AsInt());
                    }
                    break;
                case "Game_ChooseCannotDrawnCard":
                    {
                        var a0 = parameters[0];
                        var cardType = a0.AsString(null);
                        // Opens the turret choice panel for the given card type. As in the two
                        // cases above, no game data changes here.
                        UISystem.UIManager.Inst.ShowUI_Panel_ChooseTurret(cardType);
                    }
                    break;
                case "Game_GainLootLevel":
                    {
                        var a0 = parameters[0];
                        game.Data.LootLevel += a0.AsInt();
                    }
                    break;
                case "Game_GainBuilding_BySupplyLevel":
                    {
                        var a0 = parameters[0];
                        var supplyLvl = a0.AsInt();
                        // A supply level with no entry gives a null list, and the case ends
                        // without adding anything.
                        var list = game.GameSetting.BuildingSettings_BySupplyLevel.TryGetValue(supplyLvl);
                        var setting = list != null ? game.Rnd.GetElement(list) : null;
                        if (list == null)
                        {
                            break;
                        }
                        game.Inventory.Add(setting);
                    }
                    break;
                case "Game_UpgradeAllBasicTurrets":
                    // First pass upgrades placed base turrets that have an upgrade target. The
                    // query is copied into a pooled BufferSet before any upgrade runs, because
                    // upgrading can change the terrain's turret list while it is being enumerated.
                    // The using returns the buffer to the pool.
                    using (var bRefSet = BufferSet<UPRef<BuildingSystem.Building>>.Spawn(
                        game.Terrain.Data.BuildingRefs_Turret
                        .Where(bRef => bRef != null)
                        .Select(bRef => new { bRef, turret = bRef.Component as BuildingSystem.Building_Turret })
                        .Where(a => a.turret.TurretSetting.TurretType == DataSystem.Building_TurretSetting.TurretTypes.BaseTurret)
                        .Where(a => a.turret.Setting.UpgradeTarget != null)
                        .Select(a => a.bRef)
                        ))
                    {
                        foreach (var bRef in bRefSet)
                        {
                            game.Construction.TryUpgradeBuilding(bRef);
                        }
                    }
                    // Second pass replaces inventory building items that are base turrets with an
                    // upgrade target. The matching items are snapshotted for the same reason: the
                    // loop removes from and adds to the inventory it was selected from.
                    using (var upSet = BufferSet<Item>.Spawn(
                        game.Inventory.Items
                        .Where(item => item.Category == Item.Categorys.Building)
                        .Select(item => new { item, setting = item.BuildingSetting })
                        .Where(a => a.setting.UpgradeTarget != null)
                        .Select(a => new { a.item, a.setting, tSetting = a.setting.TurretSetting })
                        .Where(a => a.tSetting != null && a.tSetting.TurretType == DataSystem.Building_TurretSetting.TurretTypes.BaseTurret)
                        .Select(a => a.item)
                        ))
                    {
                        var inventory = game.Inventory;
                        foreach (var up in upSet)
                        {
                            inventory.Remove(up);
                            // The removed item is swapped for one copy of its upgrade target's
                            // building setting, so the inventory count stays the same.
                            inventory.Add(up.BuildingSetting.UpgradeTarget);
                        }
                    }
                    // Refreshes the craft table because inventory contents changed outside the
                    // normal UI flow.
                    UISystem.UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
                    break;
                case "Game_GainSystemPluginRefreshChance":
                    {
                        var a0 = parameters[0];
                        game.Data.SystemPluginRefreshChances += a0.AsInt();
                    }
                    break;
                case "Game_GainShieldCount":
                    {
                        var a0 = parameters[0];
                        game.Data.ShieldCount += a0.AsInt();
                    }
                    break;
                case "Game_GainBuildingSeveral":
                    {
                        var a0 = parameters[0];
                        var buildingSetting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(a0.AsString(null));
                        if (buildingSetting == null)
                        {
                            break;
                        }
                        for (var i = 0; i < parameters[1].AsInt(); i++)
                        {
                            game.Inventory.Add(buildingSetting);
                        }
                    }
                    break;
                case "Game_GainBuildingWithTypeAndCount":
                    {
                        var a0 = parameters[0];
                        string[] buildingArr = a0.AsString(null).Split('|');
                        for (var j = 0; j < buildingArr.Length; j++)
                        {
                            var buildingText = buildingArr[j];
                            var array = buildingText.Split('_');
                            if (array.Length == 0) continue;
                            var num = 1;
                            var settingName = array.TryGet(0);
                            var countText = array.TryGet(1);
                            if (array.Length == 2)
                            {
                                num = Convert.ToInt32(countText);
                            }
                            var setting = SettingCenter.GetSetting<DataSystem.BuildingSetting>(settingName);
                            if (setting == null) continue;
                            for (var k = 0; k < num; k++)
                            {
                                game.Inventory.Add(setting);
                            }
                        }
                    }
                    break;
                case "Game_GainLife":
                    {
                        var a0 = parameters[0];
                        game.Data.Life += a0.AsInt();
                    }
                    break;
                case "Game_UnlockAchievement":
                    {
                        var a0 = parameters[0];
                        var setting = SettingCenter.GetSetting<DataSystem.AchievementSetting>(a0.AsString(null));
                        if (setting == null)
                        {
                            break;
                        }
                        AchievementSystem.AchievementCenter.TryUnlock(setting.SettingName);
                    }
                    break;
                case "Game_GainProgressPoint":
                    {
                        var a0 = parameters[0];
                        // Progress points go through StatisticsManager rather than the per-run
                        // save data, which this action leaves untouched.
                        StatisticsManager.GainProgressPoint(a0.AsInt());
                    }
                    break;
                case "Game_ContinueSaveData":
                    {
                        var a0 = parameters[0];
                        StatisticsManager.ContinueSaveData(a0.AsInt());
                    }
                    break;
                case "Game_PlaceTileGroup":
                    {
                        var a0 = parameters[0];
                        var tgSetting = SettingCenter.GetSetting<DataSystem.TileGroupSetting>(a0.AsString(null));
                        if (tgSetting == null)
                        {
                            break;
                        }
                        // Spawns a tile group from the setting and adds it at the grid coordinate
                        // given by the second and third parameters. It then reveals fog around it
                        // up to MapVisualRange.
                        var uRefTileGroup = TerrainSystem.TileGroup.Spawn(tgSetting);
                        Main.Game.Terrain.Data.AddTileGroup(new Vector2Int(parameters[1].AsInt(), parameters[2].AsInt()), uRefTileGroup);
                        Main.Game.Terrain.Data.OpenFog(uRefTileGroup, Main.Game.GameSetting.MapVisualRange);
                    }
                    break;
                default:
                    base.PerformAction(fieldAction, out isInterested);
                    break;
            }
        }

        protected override void CollectActionPerformers(FieldActionPerformers performers)
        {
            base.CollectActionPerformers(performers);
            // The UI manager also acts as an action performer, so actions keyed for the UI can be
            // routed to it.
            performers.Add(UISystem.UIManager.Inst);
        }
    }
    #endregion

    /// <summary>
    /// Created once in the constructor and never replaced, so listeners and caches tied to it live
    /// as long as this Game.
    /// </summary>
    public FieldContext Context { get; }
    IDataFieldContext IDataFieldContextOwner.Context => Context;
    /// <summary>
    /// Every Game shares the single SystemRandom instance, so draws made here advance the same
    /// sequence used elsewhere.
    /// </summary>
    public SystemRandom Rnd => SystemRandom.Inst;

    public Game()
    {
        this.Context = new FieldContext(this);
    }

    /// <summary>
    /// Construction and Battle are set only by these initializers within this class.
    /// </summary>
    public Game_Construction Construction { get; private set; } = new Game_Construction();
    public Game_Battle Battle { get; private set; } = new Game_Battle();
    /// <summary>
    /// These properties forward to Main and hold no state of their own.
    /// </summary>
    public DataSystem.GameSetting GameSetting => Main.GameSetting;
    public GameCamera GameCamera => Main.GameCamera;
    public TerrainSystem.TerrainObject Terrain => Main.Terrain;
    /// <summary>
    /// Monsters use the Monster layer while the camera's depression angle is at or below the
    /// threshold, and the AttackRange layer above it.
    /// </summary>
    public int CurrentLayerForMonster => Main.GameCamera.DepressionAngle <= Main.GameCamera.throttleDepressionAngleToChangeLayer ?
        Constants.Layer_Monster : Constants.Layer_AttackRange;

    /// <summary>
    /// Inventory, StatusStorage, difficulty and mode values are all read through Data, so they
    /// follow whichever GameData SaveCenter holds at the moment.
    /// </summary>
    public Inventory Inventory => Data.Inventory;

    public Vector2Int? MouseCoord { get; private set; }

    /// <summary>
    /// 游戏进度记录
    /// </summary>
    public GameData Data
    {
        get
        {
            return SaveCenter.GameData;
        }
    }

    public string LanguageKey => SaveCenter.MetaData.LanguageKey;
    /// <summary>
    /// Resolves the language setting from the key stored in the save metadata on each access.
    /// </summary>
    public DataSystem.LanguageSetting LanguageSetting => SettingCenter.GetSetting<DataSystem.LanguageSetting>(LanguageKey);

    public StatusSystem.StatusStorage StatusStorage => Data.StatusStorage;

    /// <summary>
    /// Marks a run that was restored from a save. OnEnter skips fresh initialization when it is
    /// true, OnStart goes straight to a level, and EndLevel and OnExit clear it.
    /// </summary>
    public bool IsLoaded { get; set; }

    public int DifficultyLevel => Data.DifficultyLevel;
    public int GameModeIndex => Data.GameModeIndex;
    public DataSystem.GameSetting.PerDifficultySetting PerDifficultySetting => Data.PerDifficultySetting;
    public DataSystem.DifficultySetting GameModeSetting => Data.GameModeSetting;

    private int _timeScaleLevel;

    /// <summary>
    /// Stores the level wrapped to the size of the TimeScales list, resetting to 0 when the list is
    /// empty. For example, with three scales, setting 4 stores 1.
    /// </summary>
    public int TimeScaleLevel
    {
        get
        {
            return _timeScaleLevel;
        }
        set
        {
            _timeScaleLevel = value;
            if (GameSetting.TimeScales.Count == 0)
            {
                _timeScaleLevel = 0;
            }
            else
            {
                _timeScaleLevel %= GameSetting.TimeScales.Count;
            }

            // The engine time scale changes only during battle; outside battle, just the level is
            // remembered. An index without a scale uses 1.
            if (Battle.InBattle)
            {
                Time.timeScale = (GameSetting.TimeScales.TryGet(_timeScaleLevel, out var scale) ? scale : 1f);
            }
        }
    }

    #region Game State
    /// <summary>
    /// Only signals the main state machine; the actual setup happens in OnEnter.
    /// </summary>
    public void StartNewGame()
    {
        Main.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
    }

    /// <summary>
    /// 尝试进入下一关。
    /// 成功则准备并开始下一关。
    /// 失败则返回失败。
    /// </summary>
    /// <returns></returns>
    public bool TryProceedLevel()
    {
        // 进入下一关
        if (Data.TryProceedLevel())
        {
            PrepareThenStartLevel();
            return true;
        }
        return false;
    }
    /// <summary>
    /// 执行进入下一关前的准备工作。
    /// </summary>
    public void PrepareThenStartLevel()
    {
        // Runs before the StartLevel signal. CardDrew is cleared, rewards are granted and statuses
        // are advanced by one unit, so the level starts with its rewards already applied. The
        // start statistics and the Game_OnLevelStart event come last.
        Data.ConstructionData.CardDrew = false;
        GainLevelReward();
        StatusStorage.Update(1f);
        Main.FSMAgent.SendSignal(FSM_Main.Signals.StartLevel);
        StatisticsManager.Record_LevelStart();
        DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnLevelStart);
    }

    public bool TryEnterTestLevel()
    {
        return Data.TryEnterTestLevel();
    }

    /// <summary>
    /// 当前关游戏过程结束，调用行为。
    /// </summary>
    public void EndLevel(bool levelComplete)
    {
        // Clearing IsLoaded here means a later OnStart takes the normal path instead of resuming a
        // restored level.
        IsLoaded = false;
        // Gaining loot resets the no-loot streak and lowers LootLevel by the mode's penalty.
        // Otherwise the streak grows, and PrepareLoot uses it to pick the drop chance. For
        // example, three levels without loot make the counter 3.
        if (Battle.LootObtained)
        {
            Data.NoLootLevelCounter = 0;
            Data.LootLevel -= GameModeSetting.LootLevelPunishmentOnGainLoot;
        }
        else
        {
            Data.NoLootLevelCounter++;
        }
        if (Battle.Damaged)
        {
            Data.LootLevel -= GameModeSetting.LootLevelPunishmentOnTakeDamage;
            // 核心受损
            // 触发核心受损行为
            var uRefCore = Terrain.Data.BuildingRefs_Core.FirstOrDefault();
            // The first core reference is used. A damaged core with life left plays OnHurt; with
            // no life left, OnDie plays here only in a test level, because outside a test level
            // the Life check further down handles it.
            if (uRefCore.Component is BuildingSystem.Building_Core core)
            {
                if (Data.Life > 0)
                {
                    core.OnHurt();
                }
                else if (StatisticsManager.IsInTestLevel)
                {
                    core.OnDie();
                }
            }
        }
        else
        {
            // Only a level finished without core damage increases that level's passed count.
            StatisticsManager.Set_TheLevelPassedCount(Data.LevelSetting, StatisticsManager.Get_TheLevelPassedCount(Data.LevelSetting) + 1);
        }

        StatisticsManager.Record_LevelEnd();

        // The events fire in a fixed order: level end, then success or fail from levelComplete,
        // then passing or unpassing from remaining life. This all happens before the next-state
        // branch, so handlers that change Life can affect which branch runs.
        DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnLevelEnd);
        DataFieldContextEX_EventAction.InvokeEvent(Context, (levelComplete ? Events_Game.Game_OnLevelSuccess : Events_Game.Game_OnLevelFail));
        DataFieldContextEX_EventAction.InvokeEvent(Context, Data.Life > 0 ? Events_Game.Game_OnLevelPassing : Events_Game.Game_OnLevelUnPassing);

        // A finished test level always ends the run. Otherwise, no life left means game over.
        // Otherwise, the next level starts; if none remains, the last-level event fires, the pass
        // flag is set, and a test level is tried before a win.
        if (StatisticsManager.IsInTestLevel)
        {
            GameEndTestLevel();
        }
        else if (Data.Life <= 0)
        {
            var uRefCore = Main.Terrain.Data.BuildingRefs_Core.FirstOrDefault();
            if (uRefCore.Component is BuildingSystem.Building_Core core)
            {
                core.OnDie();
            }
            GameOver();
        }
        else if (!TryProceedLevel())
        {
            DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnPassingLastLevel);
            StatisticsManager.Set_PerDifficulty_passLevel30(Main.Game.GameModeIndex, Main.Game.DifficultyLevel, true);
            if (TryEnterTestLevel())
            {
                StatisticsManager.IsInTestLevel = true;
                PrepareThenStartLevel();
            }
            else
                GameWin();
        }
    }

    public void GameOver()
    {
        // Records a loss in both logs, then sends the same GameWin signal that GameWin and
        // GameEndTestLevel send.
        Main.GameLog.RecordLose();
        StatisticsManager.RecordLose();
        Main.FSMAgent.SendSignal(FSM_Main.Signals.GameWin);
    }

    public void GameWin()
    {
        Main.GameLog.RecordWin();
        StatisticsManager.RecordWin();
        Main.FSMAgent.SendSignal(FSM_Main.Signals.GameWin);
    }

    /// <summary>
    /// Ends a test level run without recording a win or loss in GameLog; only the test-level end is
    /// recorded in statistics.
    /// </summary>
    public void GameEndTestLevel()
    {
        StatisticsManager.RecordEndTestLevel();
        Main.FSMAgent.SendSignal(FSM_Main.Signals.GameWin);
    }

    /// <summary>
    /// Giving up and restarting both log a give-up. They differ only in the state they signal: main
    /// menu or a new game.
    /// </summary>
    public void GameGiveUp()
    {
        Main.GameLog.RecordGiveUp();
        Main.FSMAgent.SendSignal(FSM_Main.Signals.MainMenu);
    }

    public void GameRestart()
    {
        Main.GameLog.RecordGiveUp();
        Main.FSMAgent.SendSignal(FSM_Main.Signals.StartGame);
    }

    /// <summary>
    /// Called by PrepareThenStartLevel before the level starts. The amounts come from the level
    /// setting and from resolved fields, so effectors and statuses can change each reward.
    /// </summary>
    private void GainLevelReward()
    {
        var levelSetting = Data.LevelSetting;
        Data.SystemPluginRewardCount += levelSetting.SystemPluginReward;

        // Draw chances from the level are added to SupplyCount only when drawing cards with
        // currency is not allowed; otherwise this adds 0.
        Data.SupplyCount += DataFieldContextEX_Field.GetValue(Context, F_Game.Game_AllowDrawingCardUsingCurrency, FieldComponents.All, false) ?
            0 : levelSetting.DrawCardChanceReward;
        // The level's currency reward joins any amount already in LevelReward_Currency. Currency
        // then grows by the resolved Game_Reward_Currency field, and the accumulator is reset so
        // the next level starts from 0.
        Data.LevelReward_Currency += levelSetting.CurrencyReward;
        Data.Currency += DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_Currency, FieldComponents.All, false).AsInt();
        Data.LevelReward_Currency = 0;
        Data.LootLevel += DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_LootLevel, FieldComponents.All, false).AsInt();

        // Adds the first core building setting once for each CoreReward.
        for (var i = 0; i < levelSetting.CoreReward; i++)
        {
            var setting = GameSetting.BuildingSettings_ByType[DataSystem.BuildingSetting.BuildingTypes.Core].FirstOrDefault();
            Inventory.Add(setting);
        }
        {
            var count = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_Spawner, FieldComponents.All, false).AsInt();
            for (var i = 0; i < count; i++)
            {
                // Spawner rewards use the first spawner setting that is not a gold spawner. If no
                // such setting exists, the reward is skipped.
                var setting = GameSetting.BuildingSettings_ByType[DataSystem.BuildingSetting.BuildingTypes.Spawner].FirstOrDefault(s => !s.IsGoldSpawner);
                if (setting != null)
                {
                    Inventory.Add(setting);
                }
            }
        }
        {
            var count = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_Ground, FieldComponents.All, false).AsInt();
            for (var i = 0; i < count; i++)
            {
                // Ground, 1x1 ground and platform rewards each draw an independent random tile
                // group for every unit of the resolved count.
                var setting = Rnd.GetElement(PerDifficultySetting.TilegroupSettings_ByCategory[DataSystem.TileGroupSetting.Categorys.Ground]);
                Inventory.Add(setting);
            }
        }
        {
            var count = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_Ground_1x1, FieldComponents.All, false).AsInt();
            for (var i = 0; i < count; i++)
            {
                var setting = Rnd.GetElement(PerDifficultySetting.TilegroupSettings_ByCategory[DataSystem.TileGroupSetting.Categorys.Ground_1x1]);
                Inventory.Add(setting);
            }
        }
        {
            var count = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_Reward_Platform, FieldComponents.All, false).AsInt();
            for (var i = 0; i < count; i++)
            {
                var setting = Rnd.GetElement(PerDifficultySetting.TileGroupSettings_PlatformSupply);
                Inventory.Add(setting);
            }
        }
    }
    #endregion

    #region Equipment Drop
    /// <summary>
    /// Draws one setting at random from the loot pool for a single rarity.
    /// </summary>
    public DataSystem.EquipmentSetting GetEquipmentFromDropPool(DataSystem.EquipmentSetting.Rarities rarity)
    {
        return Rnd.GetElement(Data.LootPools[rarity]);
    }

    public DataSystem.EquipmentSetting GetEquipmentFromDropPool()
    {
        var lootLevelSetting = Data.CurrentLootLevelSetting;
        // Chooses a rarity weighted by the current loot level's quality weights, indexed by the
        // rarity's integer value.
        var rarity = Rnd.GetWeightedElement(DataSystem.EquipmentSetting.RarityList,
            r => lootLevelSetting.LootQualityWeights.TryGet((int)r));

        DataSystem.EquipmentSetting setting = null;
        // If the chosen rarity yields nothing, lower rarities are tried down to 0. For example, a
        // pick of rarity 2 tries 2, then 1, then 0, and returns null if all three give null.
        for (var i = (int)rarity; i >= 0; i--)
        {
            setting = GetEquipmentFromDropPool((DataSystem.EquipmentSetting.Rarities)i);
            if (setting != null) break;
        }
        return setting;
    }

    /// <summary>
    /// Decides before a level whether loot drops and which monster carries it. dropperIndex stays
    /// -1 when no loot is rolled.
    /// </summary>
    public DataSystem.EquipmentSetting PrepareLoot(out int dropperIndex)
    {
        DataSystem.EquipmentSetting setting = null;
        dropperIndex = -1;
        // The chance is looked up by the current no-loot streak. A streak beyond the table's
        // length uses 1, so the roll always succeeds.
        var chance = Data.CurrentLootLevelSetting.LootChances.TryGet(Data.NoLootLevelCounter, out var lootChance) ? lootChance : 1f;
        if (Rnd.GetBool(chance))
        {
            setting = GetEquipmentFromDropPool();
            var totalMonsterCount = Data.LevelSetting.GetTotalMonsterCount(Terrain.SpawnerCount);
            // The carrier is picked from the range 0 to one less than the level's total monster
            // count, which counts every spawner on the terrain.
            dropperIndex = Rnd.GetInt(0, totalMonsterCount - 1);
        }
        return setting;
    }
    #endregion

    #region Reward Unlock
    /// <summary>
    /// Called on every OnEnter. Completing the ultimate challenge difficulty in the current mode
    /// unlocks everything with true; completing only the unlock-all difficulty unlocks with false.
    /// The ultimate check wins when both apply.
    /// </summary>
    private void FallbackUnlock()
    {
        if (StatisticsManager.TheDifficultyHasCompleted(Main.Game.GameModeIndex, GameSetting.DifficultyLevel_UltimateChallenge))
        {
            StatisticsManager.UnlockAllEquipments(true);
            StatisticsManager.UnlockAllSystemPlugins(true);
        }
        else if (StatisticsManager.TheDifficultyHasCompleted(Main.Game.GameModeIndex, GameSetting.DifficultyLevel_UnlockAll))
        {
            StatisticsManager.UnlockAllEquipments(false);
            StatisticsManager.UnlockAllSystemPlugins(false);
        }
    }
    #endregion

    /// <summary>
    /// Caches the grid cell under the mouse, which is null when the camera finds none.
    /// </summary>
    public void Update_Captured()
    {
        MouseCoord = GameCamera.GetMouseCoord();
    }

    public void Update()
    {
        // Cached field values are dropped first, so plugins, statuses and the change checks below
        // see values for this frame.
        Context.ClearCache_Values();
        foreach (var plugin in Inventory.SystemPlugins)
        {
            plugin.Update();
        }
        // Passes 0 here, while PrepareThenStartLevel passes 1 once per level.
        StatusStorage.Update(0f);
        // Battle preparation entries are updated only when the player data holds a HashSet of
        // picked entries.
        if (SaveCenter.Data?.PlayerData?.BattlePreparationEntry_Picked is HashSet<SystemPluginSystem.BattlePreparationEntry> entryPicked)
        {
            foreach (var entry in entryPicked)
            {
                entry.Update();
            }
        }

        // Runs last, after plugins and statuses have updated this frame.
        DetectValueChanged();
    }

    #region Game States
    /// <summary>
    /// FallbackUnlock, context reset, battle and camera reset, and pre-battle preparation run on
    /// every entry. Data, inventory, statuses and terrain are reset only for a new run, not for a
    /// run restored from a save.
    /// </summary>
    public void OnEnter()
    {
        FallbackUnlock();
        Context.Clear();
        Battle.OnGameStart();
        GameCamera.Reset();
        Main.GameLog.GameStart();
        Data.InitPreBattlePreparation();
        if (!IsLoaded)
        {
            Data.Init();
            Inventory.Clear();
            StatusStorage.Clear();
            Terrain.OnEnterGame();
            StatisticsManager.Record_GameStart();
            // Game_OnStart fires only for a new run, after all fresh state is in place.
            DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnStart);
        }
    }

    public void OnExit()
    {
        // Clears IsLoaded and status storage and lets the terrain leave the game, so the next
        // OnEnter starts from a clean run unless a load sets IsLoaded again.
        IsLoaded = false;
        Main.GameLog.GameEnd();
        StatusStorage.Clear();
        Terrain.OnExitGame();
        StatisticsManager.Record_GameEnd();
        DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnEnd);
    }

    /// <summary>
    /// A restored run goes straight into its level. A new run first shows the preparation panel
    /// when enabled; otherwise it advances to the first level.
    /// </summary>
    public void OnStart()
    {
        if (IsLoaded)
        {
            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartLevel);
        }
        else
        {
            if (Data.EnableBattlePreparation)
            {
                UISystem.UIManager.Inst.UIView_Game.ShowPanel_PickCraftSetting();
            }
            else
            {
                Main.Game.TryProceedLevel();
            }
        }
    }

    public void OnEnterGameOver()
    {
        Main.GameLog.GameEnd();
    }

    public void OnExitGameOver()
    {
    }

    public void Update_Battle()
    {
        Battle.Update();
    }

    /// <summary>
    /// Battle starts before the terrain enters battle mode, and on end the terrain leaves battle
    /// mode after the battle ends.
    /// </summary>
    public void Start_Battle()
    {
        Battle.Start();
        Terrain.OnEnterBattle();
    }

    public void End_Battle()
    {
        Battle.End();
        Terrain.OnExitBattle();
    }
    #endregion

    /// <summary>
    /// Life can go below zero here. Nothing in this method reacts to it; EndLevel checks for life
    /// at or below zero.
    /// </summary>
    public void ReceiveDamage(int damage)
    {
        Data.Life -= damage;
    }

    #region Purchase
    /// <summary>
    /// The cost is a resolved field, so effectors can change it between calls.
    /// </summary>
    public int PurchaseGround_GetCost()
    {
        return DataFieldContextEX_Field.GetValue(Context, F_Game.Game_PurchaseGroundCost, FieldComponents.All, false).AsInt();
    }

    public bool PurchaseGround_Try()
    {
        var allowNegativeMoney = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_AllowNegativeMoney, FieldComponents.All, false).AsBool();
        var moneyCost = PurchaseGround_GetCost();
        // When negative money is allowed the purchase goes ahead whatever the balance, so currency
        // can drop below zero.
        if (allowNegativeMoney || Data.Currency >= moneyCost)
        {
            Data.Currency -= moneyCost;
            Data.PurchasedGroundCount++;
            var setting = SettingCenter.GetSetting<DataSystem.TileGroupSetting>(DataFieldContextEX_Field.GetValue(Context, F_Game.Game_PurchaseTileGroupSettingName, FieldComponents.All, false).AsString(null));
            if (setting != null)
            {
                // One purchase adds three copies of the tile group named by the
                // Game_PurchaseTileGroupSettingName field.
                Inventory.Add(setting);
                Inventory.Add(setting);
                Inventory.Add(setting);
                Main.GameLog.RecordPurchaseGround(moneyCost);
                return true;
            }
        }
        return false;
    }

    public int DrawCardCostUsingCurrency()
    {
        return DataFieldContextEX_Field.GetValue(Context, F_Game.Game_DrawCardCostUsingCurrency, FieldComponents.All, false).AsInt();
    }

    /// <summary>
    /// Uses the same negative-money rule as PurchaseGround_Try, but with the card draw cost.
    /// </summary>
    public bool IsCurrencyEnough()
    {
        var allowNegativeMoney = DataFieldContextEX_Field.GetValue(Context, F_Game.Game_AllowNegativeMoney, FieldComponents.All, false).AsBool();
        var moneyCost = DrawCardCostUsingCurrency();
        return allowNegativeMoney || Data.Currency >= moneyCost;
    }

    /// <summary>
    /// Only checks and pays. The caller must perform the draw itself after a true result.
    /// </summary>
    public bool DrawingCardUsingCurrency()
    {
        if (IsCurrencyEnough())
        {
            Data.Currency -= DrawCardCostUsingCurrency();
            Data.DrawCardCountUsingCurrency++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// A remaining supply allows a draw regardless of currency. Without supply, a draw is possible
    /// only if currency drawing is allowed and affordable.
    /// </summary>
    public bool CanDrawCard()
    {
        if (Data.SupplyCount > 0)
            return true;
        if (DataFieldContextEX_Field.GetValue(Context, F_Game.Game_AllowDrawingCardUsingCurrency, FieldComponents.All, false))
            return IsCurrencyEnough();
        return false;
    }

    /// <summary>
    /// True only when supply is used up and currency drawing is allowed. Affordability is not
    /// checked; IsCurrencyEnough does that.
    /// </summary>
    public bool CanDrawCardUsingCurrency()
    {
        if (Data.SupplyCount <= 0)
            return DataFieldContextEX_Field.GetValue(Context, F_Game.Game_AllowDrawingCardUsingCurrency, FieldComponents.All, false).AsBool();
        return false;
    }
    #endregion

    #region Event Invoke
    /// <summary>
    /// Counts turrets on the terrain whose setting is flagged as base or synthesis turrets. Each
    /// access recounts, so the values are always current.
    /// </summary>
    private int count_BaseTurret_Current => Terrain.Data.BuildingRefs_Turret.Count(upRefTurret =>
        upRefTurret.Component.Setting.IsBaseTurret);

    private int count_SynthesisTurret_Current => Terrain.Data.BuildingRefs_Turret.Count(upRefTurret =>
        upRefTurret.Component.Setting.IsSynthesisTurret);

    /// <summary>
    /// Reuses the Game_LongestPathLength field through the context instead of repeating the spawner
    /// scan.
    /// </summary>
    private int pathLength_Current => DataFieldContextEX_Field.GetValue(Context, F_Game.Game_LongestPathLength, FieldComponents.All, false).AsInt();

    /// <summary>
    /// Each watched value is compared with its stored copy. On a difference, the copy is updated
    /// before the event fires, so a handler that reads the value again sees a match and does not
    /// fire a second time in the same frame. For example, a stored 0 and 2 turrets on the terrain
    /// store 2 and fire once.
    /// </summary>
    private void DetectValueChanged()
    {
        if (count_BaseTurret_Last != count_BaseTurret_Current)
        {
            count_BaseTurret_Last = count_BaseTurret_Current;
            DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnChange_BaseTurretCount);
        }
        if (count_SynthesisTurret_Last != count_SynthesisTurret_Current)
        {
            count_SynthesisTurret_Last = count_SynthesisTurret_Current;
            DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnChange_SynthesisTurretCount);
        }
        if (pathLength_Last != pathLength_Current)
        {
            pathLength_Last = pathLength_Current;
            DataFieldContextEX_EventAction.InvokeEvent(Context, Events_Game.Game_OnChange_PathLength);
        }
    }
    #endregion
}
