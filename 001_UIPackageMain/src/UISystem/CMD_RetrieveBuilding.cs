/*
 * Collects buildings that pass a caller-given predicate for a craft ingredient, from the terrain
 * and from the inventory, and returns them as BuildingData entries sorted by setting name. Execute
 * clears three static buffers, fills the terrain and inventory sets, then converts both into the
 * result set, so these steps must run in that order. Each terrain building becomes its own entry
 * with count 1, while inventory items collapse to one entry per building setting carrying the
 * inventory count. The returned set is the static buffer itself, so the next Execute clears and
 * refills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildingSystem;
using DataSystem;
using UnityEngine;
using Utility;

namespace UISystem
{
    public struct CMD_RetrieveBuilding
    {
        private static readonly HashSet<Building> craftBuffer_OnTerrain = new HashSet<Building>();
        private static readonly HashSet<BuildingSetting> craftBuffer_InInventory = new HashSet<BuildingSetting>();
        private static readonly HashSet<BuildingData> craftBuffer_BuildingData = new HashSet<BuildingData>();

        /// <summary>
        /// One pickable entry; metaType and originalData tell whether it wraps a placed Building or
        /// an inventory BuildingSetting.
        /// </summary>
        public struct BuildingData
        {
            public BuildingCraftIngredientSetting ingredientSetting;
            public BuildingSetting buildingSetting;
            public int count;

            public int type; // 0: Terrain, 1: Inventory

            public Type metaType;
            public object originalData;

            /// <summary>
            /// A default entry has a null buildingSetting and counts as invalid.
            /// </summary>
            public bool IsValid => buildingSetting != null;

            /// <summary>
            /// Compares every field except count, so an inventory entry whose stock changed still
            /// matches its earlier copy.
            /// </summary>
            public static bool AllTheSame_IgnoreCount(BuildingData a, BuildingData b)
            {
                return a.ingredientSetting == b.ingredientSetting
                       && a.buildingSetting == b.buildingSetting
                       && a.type == b.type
                       && a.metaType == b.metaType
                       && a.originalData == b.originalData;
            }
        }

        public static HashSet<BuildingData> Execute(BuildingCraftIngredientSetting ingredientSetting, Func<BuildingCraftIngredientSetting, BuildingSetting, bool> predicate)
        {
            // Clearing first keeps the results of a previous call out of this one.
            ClearBuffer();
            FindBuildingsOnTerrain(ingredientSetting, predicate);
            FindBuildingsInInventory(ingredientSetting, predicate);
            return ConvertBufferedBuildingToBuildingData();
        }

        #region Execute_Internal

        private static void ClearBuffer()
        {
            craftBuffer_OnTerrain.Clear();
            craftBuffer_InInventory.Clear();
            craftBuffer_BuildingData.Clear();
        }

        private static void FindBuildingsOnTerrain(BuildingCraftIngredientSetting ingredientSetting, Func<BuildingCraftIngredientSetting, BuildingSetting, bool> predicate)
        {
            var buildingOnTerrain = Main.Game.Terrain.Data.BuildingRefs;
            foreach (var bRef in buildingOnTerrain)
            {
                // Refs that evaluate false are skipped, and a building already in the set is not
                // tested again.
                if (bRef && craftBuffer_OnTerrain.Contains((Building)bRef) == false)
                {
                    BuildingSetting buildingSetting = bRef.Component.Setting;
                    // A null predicate adds nothing, so the result then holds no terrain
                    // buildings.
                    if (buildingSetting != null && predicate != null && predicate.Invoke(ingredientSetting, buildingSetting))
                    {
                        craftBuffer_OnTerrain.Add((Building)bRef);
                    }
                }
            }
        }

        private static void FindBuildingsInInventory(BuildingCraftIngredientSetting ingredientSetting, Func<BuildingCraftIngredientSetting, BuildingSetting, bool> predicate)
        {
            var items = Main.Game.Inventory.Items;
            foreach (Item item in items)
            {
                // Items without a building setting are ignored, and several items with the same
                // setting become one set entry.
                BuildingSetting s = item.BuildingSetting;
                if (s != null && predicate != null && predicate.Invoke(ingredientSetting, s))
                {
                    craftBuffer_InInventory.Add(s);
                }
            }
        }

        private static HashSet<BuildingData> ConvertBufferedBuildingToBuildingData()
        {
            foreach (var building in craftBuffer_OnTerrain)
            {
                // ingredientSetting is looked up again by the building's own setting name, not
                // taken from the Execute argument.
                var data = new BuildingData()
                {
                    buildingSetting = building.Setting,
                    ingredientSetting = Utility.DataSystem.SettingCenter.GetSetting<BuildingCraftIngredientSetting>(building.Setting.SettingName),
                    count = 1,
                    type = 0,
                    metaType = typeof(Building),
                    originalData = building,
                };
                craftBuffer_BuildingData.Add(data);
            }

            foreach (var setting in craftBuffer_InInventory)
            {
                // count is the inventory's full stock of this setting, so one entry stands for all
                // copies.
                var data = new BuildingData()
                {
                    buildingSetting = setting,
                    ingredientSetting = Utility.DataSystem.SettingCenter.GetSetting<BuildingCraftIngredientSetting>(setting.SettingName),
                    count = Main.Game.Inventory.GetCount(setting),
                    type = 1,
                    metaType = typeof(BuildingSetting),
                    originalData = setting,
                };
                craftBuffer_BuildingData.Add(data);
            }

            // Entries are copied in name order into a pooled buffer before the set is cleared and
            // refilled from it. Entries with a null setting sort under the empty string.
            using (var pool = BufferSet<BuildingData>.Spawn(craftBuffer_BuildingData.OrderBy(d => d.buildingSetting?.SettingName ?? string.Empty)))
            {
                craftBuffer_BuildingData.Clear();
                craftBuffer_BuildingData.AddRange(pool);
            }

            return craftBuffer_BuildingData;
        }

        #endregion

        #region Predicate

        public static bool Predicate_ByIngredientSetting(BuildingCraftIngredientSetting ingredientSetting, BuildingSetting buildingSetting)
        {
            if (ingredientSetting == null || buildingSetting == null)
                return false;

            // Matches when the ingredient accepts the building's setting name, and for any
            // universal part whatever the ingredient.
            return ingredientSetting.IsMatch(buildingSetting.SettingName)
                   || buildingSetting.IsUniversalPart;
        }

        public static bool Predicate_AlwaysTrue(BuildingCraftIngredientSetting ingredientSetting, BuildingSetting buildingSetting)
        {
            if (buildingSetting == null)
                return false;

            // ingredientSetting is ignored here; only base turrets and universal parts pass.
            return buildingSetting.TurretSetting?.IsBaseTurret == true || buildingSetting.IsUniversalPart;
        }

        #endregion
    }
}
