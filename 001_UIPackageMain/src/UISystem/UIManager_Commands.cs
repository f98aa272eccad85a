/*
 * Three commands fill a ChooseItemParam for UI_Panel_ChooseTurret and show it, and each passes a
 * static Callback1 that acts only when the result IsValid. The loot command draws distinct random
 * equipment settings from a pool, and its callback adds the chosen ones to the inventory and may
 * drop them from the loot pools. The category command offers seven fixed options with exactly one
 * pick, which sets CannotDrawnCardCategory. The duplicate command lists equipment from the
 * inventory and from turrets, leaving out the copy-key item. Its callback adds a copy of each
 * chosen item and calls Remove with the copy-key setting once per copy.
 */
using System.Collections.Generic;
using System.Linq;
using DataSystem;
using EquipmentSystem;
using UIPackage_Main;
using Utility;
using Utility.DataSystem;

using static Fields.DataFieldContextEX_Field;
using static Fields.F_Game;
using static Utility.Random.RandomExtension;

namespace UISystem
{
    using static Main;
    /// <summary>
    /// 选择掉落的装备
    /// </summary>
    public struct CMD_ChooseLootEquipment
    {
        /// <summary>
        /// These literals go to the panel as its title and button keys.
        /// </summary>
        static string _panelTitleKey => "选择掉落的装备";
        static string _btnTitleKey1 => "确定";
        static string _btnTitleKey2 => "取消";

        public static void Execute()
        {
            // Each count falls back to 0 when the context has no usable value. A lootCount of 0
            // skips the draw and leads to the early return.
            int lootCount = Game.Context.GetValue(Game_EquipmentLootCount).AsInt(0);
            int minSelectCount = Game.Context.GetValue(Game_EquipmentMinSelectCount)
                                      .AsInt(0);
            int maxSelectCount = Game.Context.GetValue(Game_EquipmentMaxSelectCount)
                                      .AsInt(0);
            using var settings = BufferSet<EquipmentSetting>.Spawn();
            using var settingsTempBuffer = BufferSet<EquipmentSetting>.Spawn();
            // With repeats allowed, the pool is every eligible setting. Otherwise it is all loot
            // pool lists merged into one set.
            if (Game.Context.GetValue(Game_EquipmentCanGainRepeatedly).AsBool(false))
            {
                settings.AddRange(Game.Data.EligibleEquipmentSettings);
            }
            else
            {
                foreach (var settingList in Game.Data.LootPools.Values)
                {
                    settings.AddRange(settingList);
                }
            }
            // Each pick is removed from the pool, so a setting is offered at most once. A null
            // pick is skipped, so fewer than lootCount items can appear. For example, a lootCount
            // of 3 over a pool of 2 offers at most 2.
            for (int i = 0; i < lootCount; i++)
            {
                var itemDataScr = Game.Rnd.GetElement(settings);
                if (itemDataScr != null)
                {
                    settingsTempBuffer.Add(itemDataScr);
                    settings.Remove(itemDataScr);
                }
            }
            // Nothing was drawn, so no panel opens.
            if (settingsTempBuffer.Count == 0)
                return;
            var tmpItemDataCollection = settingsTempBuffer.Select(EquipmentToItemData);
            // The cancel button shows and the close button is hidden. The allowed selection range
            // comes from the context values read above.
            var chooseItemParam = new UIPackage_Main
                                     .UI_Panel_ChooseTurret
                                     .ChooseItemParam
            {
                itemDataCollection = tmpItemDataCollection
              , panelTitleKey = _panelTitleKey
              , btnTitleKey1 = _btnTitleKey1
              , btnTitleKey2 = _btnTitleKey2
              , action1 = Callback1
              , closeBtnVisible = false
              , button2Visible = true
              , minSelectCount = minSelectCount
              , maxSelectCount = maxSelectCount
            };
            SingletonBehaviour<UIManager>.Inst
                                         .UI_Panel_ChooseTurret
                                         .Show(chooseItemParam);
        }

        static void Callback1(UIPackage_Main
                                 .UI_Panel_ChooseTurret
                                 .ChooseItemResult result)
        {
            // An invalid result grants nothing.
            if (result.IsValid)
            {
                foreach (var itemData in result.itemDataCollection)
                {
                    if (itemData.data is EquipmentSetting equipmentSetting)
                    {
                        // Each chosen setting becomes a new Equipment instance in the inventory
                        // and is logged as gained loot.
                        Game.Inventory.Add(new Equipment(equipmentSetting), true);
                        GameLog.RecordGainLoot(equipmentSetting);
                        // Without repeats, the setting leaves the drop pool, so later draws from
                        // LootPools cannot offer it again.
                        if (!Game.Context.GetValue(Game_EquipmentCanGainRepeatedly).AsBool(false))
                        {
                            Game.Data.RemoveEquipmentFromDropPool(equipmentSetting);
                        }
                    }
                }
            }
        }

        static UIPackage_Main
              .UI_Panel_ChooseTurret
              .ItemData EquipmentToItemData(EquipmentSetting equipmentSetting)
        {
            // A null setting gives a default ItemData.
            if (equipmentSetting == null)
                return default;
            // The title falls back to SettingName and the description to
            // "<SettingName>_Description". A setting "X" with no text entry gets title "X" and
            // description "X_Description".
            TextSetting textSetting = null;
            Game.LanguageSetting?.Texts_Equipment.TryGetValue(equipmentSetting.SettingName,
                                                              out textSetting);
            string title = textSetting?.ShowName ?? equipmentSetting.SettingName;
            // The icon is looked up by the setting name.
            string icon = equipmentSetting.SettingName;
            string desc = textSetting?.Description_Effect
                       ?? $"{equipmentSetting.SettingName}_Description";
            // data carries the EquipmentSetting back to Callback1, which checks its type.
            return new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = title
              , icon = icon
              , desc = desc
              , titleVisible = false
              , iconVisible = true
              , hasTooltip = true
              , data = equipmentSetting
            };
        }
    }

    /// <summary>
    /// 选择禁抽卡牌
    /// </summary>
    public struct CMD_ChooseTurretCategory
    {
        /// <summary>
        /// Title key for this instance, given through New.
        /// </summary>
        readonly string _panelTitleKey;

        /// <summary>
        /// The entries line up by index with _itemDataCollection, so picking item i yields
        /// options[i].
        /// </summary>
        static readonly string[] options = { "A", "B", "C", "D", "E", "F", "G" };

        /// <summary>
        /// Fixed option list shared by every instance, with each title shown next to its icon.
        /// </summary>
        static readonly UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData[] _itemDataCollection =
        {
            new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "A"
              , icon = "A6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "B"
              , icon = "B6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "C"
              , icon = "C6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "D"
              , icon = "D6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "E"
              , icon = "E6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "F"
              , icon = "F6"
              , titleVisible = true
              , iconVisible = true
            }
          , new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = "G"
              , icon = "G6"
              , titleVisible = true
              , iconVisible = true
            }
        };

        static string _btnTitleKey1 => "确定";
        static string _btnTitleKey2 => "取消";

        /// <summary>
        /// The constructor is private, so New is the only way to create this command.
        /// </summary>
        public static CMD_ChooseTurretCategory New(string panelTitleKey)
        {
            return new CMD_ChooseTurretCategory(panelTitleKey);
        }

        CMD_ChooseTurretCategory(string panelTitleKey)
        {
            this._panelTitleKey = panelTitleKey;
        }

        /// <summary>
        /// Exactly one choice is required, and both the cancel and close buttons are hidden.
        /// </summary>
        public void Execute()
        {
            var chooseItemParam = new UIPackage_Main
                                     .UI_Panel_ChooseTurret
                                     .ChooseItemParam
            {
                itemDataCollection = _itemDataCollection
              , panelTitleKey = _panelTitleKey
              , btnTitleKey1 = _btnTitleKey1
              , btnTitleKey2 = _btnTitleKey2
              , action1 = Callback1
              , closeBtnVisible = false
              , button2Visible = false
              , minSelectCount = 1
              , maxSelectCount = 1
            };
            SingletonBehaviour<UIManager>.Inst
                                         .UI_Panel_ChooseTurret
                                         .Show(chooseItemParam);
        }

        static void Callback1(UIPackage_Main
                                 .UI_Panel_ChooseTurret
                                 .ChooseItemResult result)
        {
            if (result.IsValid)
            {
                // The set is only used to test for a selection. The first selected index is then
                // mapped through options, so picking the third item (index 2) gives "C".
                using var set = BufferSet<int>.Spawn(result.itemIndexes);
                if (set.Count > 0)
                {
                    Game.Data.CannotDrawnCardCategory = options.TryGet(result.itemIndexes.FirstOrDefault());
                }
            }
        }
    }

    /// <summary>
    /// 复用装备
    /// </summary>
    public struct CMD_DuplicateEquipment
    {
        /// <summary>
        /// Title key and selection limit, fixed when New creates the command.
        /// </summary>
        readonly string _panelTitleKey;
        readonly int    _maxSelectCount;
        static   string _btnTitleKey1 => "确定";
        static   string _btnTitleKey2 => "取消";

        public static CMD_DuplicateEquipment New(string panelTitleKey, int maxSelectCount)
        {
            return new CMD_DuplicateEquipment(panelTitleKey, maxSelectCount);
        }

        CMD_DuplicateEquipment(string panelTitleKey, int maxSelectCount)
        {
            _panelTitleKey  = panelTitleKey;
            _maxSelectCount = maxSelectCount;
        }


        /// <summary>
        /// Builds and shows the panel at once.
        /// </summary>
        public void Execute() { RunNow(); }

        static void Callback1(UIPackage_Main
                                 .UI_Panel_ChooseTurret
                                 .ChooseItemResult result)
        {
            if (result.IsValid)
            {
                foreach (var itemData in result.itemDataCollection)
                {
                    // Here data is an Equipment instance, unlike the loot command, which passes
                    // EquipmentSetting.
                    if (itemData.data is Equipment equipment)
                    {
                        // A fresh Equipment with the same setting is added. Then Remove is called
                        // with the copy-key setting, once per chosen item, so choosing 2 items
                        // adds 2 copies and calls Remove twice.
                        Game.Inventory.Add(new Equipment(equipment.Setting), false);
                        Game.Inventory.Remove(SettingCenter
                                             .GetSetting<EquipmentSetting>(SingletonBehaviour<UIManager>.Inst
                                                                                                        .itemCopyKeySettingName));
                    }
                }
            }
        }

        /// <summary>
        /// Collects candidates from the inventory and from placed turrets, then opens the panel
        /// over them.
        /// </summary>
        void RunNow()
        {
            using var set = BufferSet<Equipment>.Spawn();
            // Inventory equipment, minus the copy-key item itself.
            var tmpCol0 = Game.Inventory.Equipments
                              .Where(item =>
                                         item.Setting.SettingName
                                      != SingletonBehaviour<UIManager>.Inst.itemCopyKeySettingName);
            // Turret buildings whose type is not Others and that hold at least one piece of
            // equipment.
            var tmpCol1 = Game.Terrain
                              .Data
                              .BuildingRefs_Turret
                              .Select(bRef => new
                                          {
                                              p = bRef
                                            , t = bRef.Component as BuildingSystem.Building_Turret
                                          })
                              .Where(a => a.t != null
                                       && a.t.TurretSetting.TurretType
                                       != Building_TurretSetting.TurretTypes.Others)
                              .Select(a => a.t)
                              .Where(turret => turret != null
                                            && turret.Equipments.Count > 0);
            // Flattens those turrets into their equipment and again leaves out the copy-key item.
            var tmpCol2
                    = tmpCol1.SelectMany(turret => turret.Equipments,
                                         (turret, equipment) =>
                                             new
                                             {
                                                 turret
                                               , equipment
                                             })
                             .Where(a => a.equipment.Setting.SettingName
                                      != SingletonBehaviour<UIManager>.Inst
                                                                      .itemCopyKeySettingName)
                             .Select(a => a.equipment);
            // Both sources go into one set, so inventory items come first, then turret items.
            set.AddRange(tmpCol0);
            set.AddRange(tmpCol2);
            var tmpItemDataCollection = set.Select(EquipmentToItemData);
            // At least one item must be chosen, up to the count given to New, and cancel is
            // offered.
            var chooseItemParam = new UIPackage_Main
                                     .UI_Panel_ChooseTurret
                                     .ChooseItemParam
            {
                itemDataCollection = tmpItemDataCollection
              , panelTitleKey = _panelTitleKey
              , btnTitleKey1 = _btnTitleKey1
              , btnTitleKey2 = _btnTitleKey2
              , action1 = Callback1
              , closeBtnVisible = false
              , button2Visible = true
              , minSelectCount = 1
              , maxSelectCount = _maxSelectCount
            };
            SingletonBehaviour<UIManager>.Inst
                                         .UI_Panel_ChooseTurret
                                         .Show(chooseItemParam);
        }

        static UIPackage_Main
              .UI_Panel_ChooseTurret
              .ItemData EquipmentToItemData(Equipment equipment)
        {
            // Equipment with no setting, or a null equipment, gives a default ItemData.
            if (equipment?.Setting == null)
                return default;
            TextSetting textSetting = null;
            Game.LanguageSetting?.Texts_Equipment
                .TryGetValue(equipment.Setting.SettingName, out textSetting);
            string title
                    = textSetting?.ShowName ?? equipment.Setting.SettingName;
            string icon = equipment.Setting.SettingName;
            string desc
                    = textSetting?.Description_Effect
                   ?? $"{equipment.Setting.SettingName}_Description";
            // Text and icon follow the same lookup as the loot command, but data holds the
            // Equipment instance.
            return new
                UIPackage_Main
               .UI_Panel_ChooseTurret
               .ItemData
            {
                title = title
              , icon = icon
              , desc = desc
              , titleVisible = false
              , iconVisible = true
              , hasTooltip = true
              , data = equipment
            };
        }
    }
}
