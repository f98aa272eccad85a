/*
 * Describes one combat level. LevelSettingObject holds the serialized reward, category and monster
 * data, and LevelSetting exposes it through getters plus three lists that Init converts from
 * setting objects. The spawn methods decide per spawner which monster appears and how many,
 * depending on MonsterType. Normal gives each spawner its own list entry and the same count, while
 * Single puts one monster on the last spawner only.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utility;
using Utility.DataSystem;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace DataSystem
{
    public class LevelSettingObject : SettingScriptableObject<LevelSetting>
    {
        public int currencyReward;
        public int coreReward;
        public int spawnerReward;
        public int platformReward;
        public int groundReward;
        public int groundReward_1x1;
        public int systemPluginReward;
        public int lootLevelReward;
        public bool canBuyGround;
        public bool isFlyLevel;
        public LevelSetting.Categorys category;
        public int gameStage;
        public LevelSetting.MonsterTyps monsterType;
        public bool enableMonstersSubstitute;
        public MonsterSettingObject monster;
        /// <summary>
        /// These defaults of 1 apply to newly created objects. monsterCount has no getter of its
        /// own and is read only through GetMonsterCount.
        /// </summary>
        public int drawCardChanceReward = 1;
        public int monsterCount = 1;
        public float monsterSpawnInterval = 1f;
        public List<MonsterSettingObject> monsters = new List<MonsterSettingObject>();
        public List<MonsterSettingObject> monsters_Substitute = new List<MonsterSettingObject>();
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
    }

    public class LevelSetting : Setting<LevelSettingObject>
    {
        protected override void Init() {
            // Calls base.Init first, then converts the three object lists. These lists stay null
            // until Init has run.
            base.Init();
            this.MonsterSettings = SettingObjectUtility.TakeSettings(SettingObject.monsters, fromWhiteList: true).ToReadOnly();
            this.MonsterSettingsSubstitute = SettingObjectUtility.TakeSettings(SettingObject.monsters_Substitute, fromWhiteList: true).ToReadOnly();
            this.Effectors = SettingObjectUtility.TakeSettings(SettingObject.effectors, fromWhiteList: true).ToReadOnly();
        }
        public int CurrencyReward => SettingObject.currencyReward;
        public int DrawCardChanceReward => SettingObject.drawCardChanceReward;
        public int CoreReward => SettingObject.coreReward;
        public int SpawnerReward => SettingObject.spawnerReward;
        public int PlatformReward => SettingObject.platformReward;
        public int GroundReward => SettingObject.groundReward;
        public int GroundReward_1x1 => SettingObject.groundReward_1x1;
        public bool CanBuyGround => SettingObject.canBuyGround;
        public bool IsFlyLevel => SettingObject.isFlyLevel;
        public int SystemPluginReward => SettingObject.systemPluginReward;
        public int LootLevelReward => SettingObject.lootLevelReward;
        public Categorys Category => SettingObject.category;
        public int GameStage => SettingObject.gameStage;
        public MonsterTyps MonsterType => SettingObject.monsterType;
        public ReadOnlyCollection<MonsterSetting> MonsterSettings { get; private set; }
        public ReadOnlyCollection<MonsterSetting> MonsterSettingsSubstitute { get; private set; }
        /// <summary>
        /// Null when no single monster object is assigned; only the Single spawn mode reads it.
        /// </summary>
        public MonsterSetting MonsterSetting => SettingObject.monster?.GetSetting();
        public bool EnableMonstersSubstitute => SettingObject.enableMonstersSubstitute;
        public float MonsterSpawnInterval => SettingObject.monsterSpawnInterval;
        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        /// <summary>
        /// Negative spawner indexes return null. Normal indexes MonsterSettings by spawner with
        /// ClampOption.Throw. Single returns the monster only for the last spawner, so with 3
        /// spawners index 2 gets it and 0 and 1 get null. Substitute monsters are not consulted
        /// here.
        /// </summary>
        public MonsterSetting GetMonster(int spawnerIndex, int totalSpawners) {
            if (spawnerIndex >= 0) {
                switch (MonsterType) {
                    case MonsterTyps.Normal:
                        return MonsterSettings.TryGet(spawnerIndex, ListEX.ClampOption.Throw);
                    case MonsterTyps.Single:
                        return spawnerIndex == totalSpawners - 1 ? MonsterSetting : null;
                }
            }
            return null;

        }
        /// <summary>
        /// Mirrors GetMonster. Normal gives every non-negative spawner monsterCount, Single gives 1
        /// to the last spawner and 0 to the rest, and a negative index gives 0.
        /// </summary>
        public int GetMonsterCount(int spawnerIndex, int totalSpawners) {
            if (spawnerIndex >= 0) {
                switch (MonsterType) {
                    case MonsterTyps.Normal:
                        return SettingObject.monsterCount;
                    case MonsterTyps.Single:
                        return spawnerIndex == totalSpawners - 1 ? 1 : 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Normal sums GetMonsterCount over all spawners, so 4 spawners with monsterCount 3 give
        /// 12. Single returns 1 without looking at spawnerCount, and any other type returns 0.
        /// </summary>
        public int GetTotalMonsterCount(int spawnerCount) {
            switch (MonsterType) {
                case MonsterTyps.Normal:
                    int monsterCount = 0;
                    for (int i = 0; i < spawnerCount; i++) {
                        monsterCount += GetMonsterCount(i, spawnerCount);
                    }
                    return monsterCount;
                case MonsterTyps.Single:
                    return 1;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Values count up from Standard = 0, so Elite is 1 and UnLocker is 4. Unity stores enum
        /// fields by number, so inserting or reordering members changes what saved assets mean.
        /// </summary>
        public enum Categorys {
            Standard = 0,
            Elite,
            Boss,
            BossPlaceholder,
            UnLocker,
        }
        public enum MonsterTyps {
            Normal = 0,
            Single,
        }
        [Serializable]
        public struct UnlockSetting {
            public float progressPoint;
            public int equipmentCount;
            public int systemPluginCount;
        }
    }
}
