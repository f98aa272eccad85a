/*
 * Holds the serialized data for a difficulty or game mode in DifficultySettingObject and serves it
 * through the runtime DifficultySetting wrapper. Init turns each list of setting objects into a
 * read-only collection of runtime settings once, through TakeSettings. Scalar values and the
 * single object references are read live from the serialized object on each access. The collection
 * properties stay null until Init has run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    public class DifficultySettingObject : SettingScriptableObject<DifficultySetting>
    {
        /// <summary>
        /// The default range spans levels 0 through 8; assets saved with other values override it.
        /// </summary>
        public Vector2Int difficultyLevelRange = new Vector2Int(0, 8);
        public List<LevelSettingObject> levelSettings = new List<LevelSettingObject>();
        public List<int> gameStages = new List<int>();

        /// <summary>
        /// Both punishment amounts default to 1 loot level.
        /// </summary>
        public int lootLevelPunishmentOnGainLoot = 1;
        public int lootLevelPunishmentOnTakeDamage = 1;
        public List<LootLevelSettingObject> lootLevelSettings = new List<LootLevelSettingObject>();
        public UISettingObject teach_UISettingObject;
        public List<UISettingObject> tutorialUISettings = new List<UISettingObject>();
        public List<UISettingObject> uiSettings = new List<UISettingObject>();
        public LevelSettingObject testLevelSettingObject;
        public List<SystemPluginSettingObject> blackList_SystemPluginSettingObjects = new List<SystemPluginSettingObject>();


        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();
    }
    public class DifficultySetting : Setting<DifficultySettingObject>
    {
        protected override void Init()
        {
            // TakeSettings is called with false as its first argument here and for the other
            // setting lists, while effectors and event actions below pass true.
            LevelSettings = SettingObject.levelSettings.TakeSettings(false, false).ToReadOnly();
            // Plain integers need no conversion, so the list is only wrapped read-only. Because
            // this is a wrapper, later edits to the serialized list still show through it.
            GameStages = SettingObject.gameStages.ToReadOnly();

            LootLevelSettings = SettingObject.lootLevelSettings.TakeSettings(false, false).ToReadOnly();

            TutorialUISettings = SettingObject.tutorialUISettings.TakeSettings(false, false).ToReadOnly();
            UISettings = SettingObject.uiSettings.TakeSettings(false, false).ToReadOnly();

            BlackList_SystemPluginSettings = SettingObject.blackList_SystemPluginSettingObjects.TakeSettings(false, false).ToReadOnly();

            Effectors = SettingObject.effectors.TakeSettings(true, false).ToReadOnly();
            EventActions = SettingObject.eventActions.TakeSettings(true, false).ToReadOnly();
        }

        public Vector2Int DifficultyLevelRange => SettingObject.difficultyLevelRange;
        public ReadOnlyCollection<LevelSetting> LevelSettings { get; private set; }
        public ReadOnlyCollection<int> GameStages { get; private set; }

        public int LootLevelPunishmentOnGainLoot => SettingObject.lootLevelPunishmentOnGainLoot;
        public int LootLevelPunishmentOnTakeDamage => SettingObject.lootLevelPunishmentOnTakeDamage;
        public ReadOnlyCollection<LootLevelSetting> LootLevelSettings { get; private set; }
        /// <summary>
        /// The highest valid index into LootLevelSettings. For example, 5 entries give 4, and an
        /// empty list gives -1.
        /// </summary>
        public int MaxLootLevel => LootLevelSettings.Count - 1;

        /// <summary>
        /// Resolved on every read rather than cached in Init; returns null when no object is
        /// assigned.
        /// </summary>
        public UISetting teach_UISetting => SettingObject.teach_UISettingObject?.GetSetting();
        public ReadOnlyCollection<UISetting> TutorialUISettings { get; private set; }
        public ReadOnlyCollection<UISetting> UISettings { get; private set; }
        public LevelSetting testLevelSetting => SettingObject.testLevelSettingObject?.GetSetting();
        public ReadOnlyCollection<SystemPluginSetting> BlackList_SystemPluginSettings { get; private set; }

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }
    }
}
