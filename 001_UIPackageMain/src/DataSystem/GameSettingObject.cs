/*
 * Declares the top-level serialized game configuration: UI timings, map generation sizes, starting
 * resources, and the lists of difficulty, mode, supply and unlock assets. It is only data. The
 * field initializers apply to newly created assets, and values saved in an existing asset replace
 * them when it loads.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using Utility.DataSystem;

namespace DataSystem
{
    public class GameSettingObject : SettingScriptableObject<GameSetting>
    {
        public string version = "1.0";

        /// <summary>
        /// UI timing values are in seconds by default, for example 1 second to trigger a hover and
        /// 0.05 seconds between typed characters.
        /// </summary>
        public float ui_HoverTriggerTime = 1f;
        public float ui_DialogueSustainTime = 3f;
        public float ui_DialogueTyingEffectInterval = 0.05f;
        /// <summary>
        /// No initializer, so it starts at the enum's zero value.
        /// </summary>
        public EaseType unlockProgressBarMoveEase;
        public float unlockProgressBarMoveSpeed = 250f;

        public int mapRadius = 50;
        public int mapRandomTilegroupMaxCount = 20;
        public int mapVisualRange = 4;
        public int mapEliteDelay = 3;
        /// <summary>
        /// Starts empty, so an asset that never fills it in has no time-scale entries.
        /// </summary>
        public List<float> timeScales = new List<float>();

        public int initLife = 10;

        public int flipChances = 3;

        public List<SupplyLevelSettingObject> supplyLevelSettings = new List<SupplyLevelSettingObject>();
        public List<SupplyLevelSettingObject> supplyLevelSettings_advance = new List<SupplyLevelSettingObject>();

        public List<DifficultySettingObject> difficultySettings = new List<DifficultySettingObject>();



        public List<DifficultySettingObject> modeSettings = new List<DifficultySettingObject>();
        /// <summary>
        /// The ultimate-challenge default of 8 equals the default upper bound of
        /// DifficultySettingObject.difficultyLevelRange.
        /// </summary>
        public int difficultyLevel_UnlockAll = 6;
        public int difficultyLevel_UltimateChallenge = 8;
        public DifficultySettingObject difficultySettingObject_UltimateChallenge;

        public List<UnlockSettingObject> unlockSettings = new List<UnlockSettingObject>();
        public DifficultySettingObject difficulty_unlockAllWeighted;
        public List<EquipmentSettingObject> unlock_EquipmentSettingObjects = new List<EquipmentSettingObject>();
        public List<SystemPluginSettingObject> unlock_SystemPluginSettingObjects = new List<SystemPluginSettingObject>();
        public List<BuildingCraftSettingObject> unlock_BattlePreparationRecipes = new List<BuildingCraftSettingObject>();
        public List<BuildingCraftSettingObject> unlock_BattlePreparationChips = new List<BuildingCraftSettingObject>();
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();
    }
}
