/*
 * Builds a pick list of gear from the inventory and from turrets on the terrain, and acts on the
 * player's choice. RunNow gathers the gear into a pooled buffer and maps each piece to an ItemData
 * through EquipmentToItemData. It then passes the list to the choose panel, with Callback1 as the
 * confirm action. When the player confirms a pick, Callback1 deletes loose gear or takes turret
 * gear off its turret.
 */
using BuildingSystem;
using EquipmentSystem;
using FairyGUI;
using Helper;
using System.Collections.Generic;
using System.Linq;
using UIPackage_Main;
using static UIPackage_Main.UI_Panel_ChooseTurret;
using Utility;

namespace UISystem
{
    public struct CMD_RemoveEquipment
    {
        private static string _btnTitleKey1 => "确定";
        private static string _btnTitleKey2 => "取消";

        private readonly string _panelTitleKey;
        /// <summary>
        /// Caps how many entries the player may pick.
        /// </summary>
        private readonly int _maxSelectCount;

        public static CMD_RemoveEquipment New(string panelTitleKey, int maxSelectCount) =>
            new CMD_RemoveEquipment(panelTitleKey, maxSelectCount);

        private CMD_RemoveEquipment(string panelTitleKey, int maxSelectCount)
        {
            _panelTitleKey = panelTitleKey;
            _maxSelectCount = maxSelectCount;
        }

        public void Execute()
        {
            RunNow();
        }

        /// <summary>
        /// Gear with no turret is deleted from inventory; gear on a turret is taken off, which ends
        /// its bonus to the turret, and put back into inventory.
        /// </summary>
        private static void Callback1(ChooseItemResult result)
        {
            // An invalid result leaves both the inventory and the turrets unchanged.
            if (!result.IsValid) return;

            foreach (var itemData in result.itemDataCollection)
            {
                // Entries whose data is not Equipment are skipped, such as a default ItemData with
                // null data.
                if (itemData.data is Equipment equipment)
                {
                    if (equipment.Turret == null)
                    {
                        Main.Game.Inventory.Remove(equipment);
                    }
                    else
                    {
                        equipment.Turret.RemoveEquipment(equipment, removeExtraEquipment: false, returnToInv: true);
                    }
                }
            }
        }

        private void RunNow()
        {
            using (var setBuffer = BufferSet<Equipment>.Spawn())
            {
                var equipments = Main.Game.Inventory.Equipments;
                // Offers turret gear only from components that are a Building_Turret of a type
                // other than Others. Gear whose setting name equals the UI manager's item-copy
                // setting name is left out.
                var equipmentsOnBuildings = Main.Game.Terrain.Data.BuildingRefs_Turret
                    .Select(bRef => new { bRef, turret = bRef.Component as Building_Turret })
                    .Where(a => a.turret != null && a.turret.TurretSetting.TurretType != DataSystem.Building_TurretSetting.TurretTypes.Others)
                    .Select(a => a.turret)
                    .Where(turret => turret != null && turret.Equipments.Count > 0)
                    .SelectMany(turret => turret.Equipments, (turret, equipment) => new { turret, equipment })
                    .Where(a => a.equipment.Setting.SettingName != SingletonBehaviour<UIManager>.Inst.itemCopyKeySettingName)
                    .Select(a => a.equipment);

                setBuffer.AddRange(equipments);
                setBuffer.AddRange(equipmentsOnBuildings);
                // This projection over setBuffer is lazy, so it can be read only while the using
                // block holds the buffer. Show is called inside the block, before disposal.
                var itemDataCollection = setBuffer.Select(EquipmentToItemData);

                // The close and second buttons are hidden, and confirming needs at least one pick.
                var chooseParam = new ChooseItemParam()
                {
                    itemDataCollection = itemDataCollection,
                    panelTitleKey = _panelTitleKey,
                    btnTitleKey1 = _btnTitleKey1,
                    btnTitleKey2 = _btnTitleKey2,
                    action1 = Callback1,

                    closeBtnVisible = false,
                    button2Visible = false,
                    minSelectCount = 1,
                    maxSelectCount = _maxSelectCount
                };

                SingletonBehaviour<UIManager>.Inst.UI_Panel_ChooseTurret.Show(chooseParam);
            }
        }

        private static ItemData EquipmentToItemData(Equipment equipment)
        {
            // Null gear or gear without a setting yields a default ItemData, whose null data
            // Callback1 skips.
            if (equipment?.Setting == null)
                return default;

            DataSystem.TextSetting textSetting = default;
            // With no language setting or no entry for the name, textSetting stays default and the
            // fallbacks below apply.
            Main.Game.LanguageSetting?.Texts_Equipment.TryGetValue(equipment.Setting.SettingName, out textSetting);

            var showName = textSetting?.ShowName ?? equipment.Setting.SettingName;
            var icon = equipment.Setting.SettingName;
            // A missing effect text falls back to a key built from the name, so setting name "X"
            // gives "X_Description".
            var description = textSetting?.Description_Effect != null ? textSetting.Description_Effect : equipment.Setting.SettingName + "_Description";
            return new ItemData()
            {
                title = showName,
                icon = icon,
                desc = description,
                titleVisible = false,
                iconVisible = true,
                hasTooltip = true,
                data = equipment
            };
        }
    }
}
