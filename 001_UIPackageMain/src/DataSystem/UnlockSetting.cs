/*
 * Collects what can be unlocked during one run of the game: equipment, system plugins, and the
 * recipes and chips of the battle preparation shop. It also exposes the flags and counts that go
 * with them. Init turns each of the four authored lists on UnlockSettingObject into a read-only
 * collection of runtime settings, and the other properties forward the object's fields unchanged.
 */
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.DataStructure;
using System.Collections.ObjectModel;

namespace DataSystem
{
    /// <summary>
    /// 解锁设置；
    /// 只包含“本局游戏中，所可能会被解锁”的对象；
    /// 而不包含全局常驻解锁的东西（比如，未被锁定的建筑）；
    /// </summary>
    /// ############################################################
    public class UnlockSetting
        :
        Setting<UnlockSettingObject>
    {
        /// ############################################################
        protected override void Init()
        {
            //解锁装备；
            this.unlock_EquipmentSettings =
                this.SettingObject.
                unlock_EquipmentSettingObjects.
                TakeSettings().
                ToReadOnly();
            //解锁系统外挂；
            this.unlock_SystemPluginSettings =
                this.SettingObject.
                unlock_SystemPluginSettingObjects.
                TakeSettings().
                ToReadOnly();
            //解锁战备商店中的配方；
            this.unlock_BattlePreparationRecipes =
                this.SettingObject.unlock_BattlePreparationRecipes.
                TakeSettings().
                ToReadOnly();
            //解锁战备商店中的芯片；
            this.unlock_BattlePreparationChips =
                this.SettingObject.unlock_BattlePreparationChips.
                TakeSettings().
                ToReadOnly();
        }

        /// <summary>
        /// These lowercase properties read the asset field on every access instead of storing a
        /// copy, so a changed field shows up on the next read.
        /// </summary>
        public float progressPoint => SettingObject.progressPoint;
        public bool enableSystemPlugins => SettingObject.enableSystemPlugins;
        public bool enableRandomMapObjects => SettingObject.enableRandomMapObjects;
        public bool enableBattlePreparation => SettingObject.enableBattlePreparation;

        public bool enableBattlePreparation_Recipe => SettingObject.enableBattlePreparation_Recipe;
        public bool enableBattlePreparation_Chip => SettingObject.enableBattlePreparation_Chip;



        /// <summary>
        /// The counts are forwarded as they are; nothing here checks them against the length of the
        /// matching unlock list.
        /// </summary>
        public int battlePreparationRecipeCount => SettingObject.battlePreparationRecipeCount;
        public int battlePreparationChipCount => SettingObject.battlePreparationChipCount;


        public int equipmentCount => SettingObject.equipmentCount;
        public int systemPluginCount => SettingObject.systemPluginCount;

        /// <summary>
        /// Null until Init runs; recipes and chips share the BuildingCraftSetting type but come
        /// from separate lists.
        /// </summary>
        public ReadOnlyCollection<EquipmentSetting> unlock_EquipmentSettings { get; private set; }
        public ReadOnlyCollection<SystemPluginSetting> unlock_SystemPluginSettings { get; private set; }
        public ReadOnlyCollection<BuildingCraftSetting> unlock_BattlePreparationRecipes { get; private set; }
        public ReadOnlyCollection<BuildingCraftSetting> unlock_BattlePreparationChips { get; private set; }
    }
}
