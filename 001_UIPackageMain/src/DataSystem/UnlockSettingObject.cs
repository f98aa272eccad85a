/*
 * Serializable data for one unlock step: a float progressPoint threshold, switches for system
 * plugins, random map objects and battle preparation, counts of items to grant, and lists of the
 * setting objects to make available.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utility;
using Utility.DataSystem;
namespace DataSystem
{
    [Serializable]
    public class UnlockSettingObject : SettingObject<UnlockSetting>
    {
        public float progressPoint;
        public bool enableSystemPlugins;
        public bool enableRandomMapObjects;
        public bool enableBattlePreparation;
        public bool enableBattlePreparation_Recipe;
        public bool enableBattlePreparation_Chip;
        /// <summary>
        /// These counts are plain numbers kept separately from the lists below; nothing here checks
        /// one against the other.
        /// </summary>
        public int battlePreparationRecipeCount;
        public int battlePreparationChipCount;
        public int equipmentCount;
        public int systemPluginCount;
        public List<EquipmentSettingObject> unlock_EquipmentSettingObjects = new List<EquipmentSettingObject>();
        public List<SystemPluginSettingObject> unlock_SystemPluginSettingObjects = new List<SystemPluginSettingObject>();
        public List<BuildingCraftSettingObject> unlock_BattlePreparationRecipes = new List<BuildingCraftSettingObject>();
        public List<BuildingCraftSettingObject> unlock_BattlePreparationChips = new List<BuildingCraftSettingObject>();
    }
}
