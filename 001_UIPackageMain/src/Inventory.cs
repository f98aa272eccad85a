/*
 * Holds the player's buildable item stacks, equipment and system plugins, and keeps the
 * construction UI, statistics and game log in step with changes. Item stacks are stored twice: in
 * a list sorted by category for display, and in a dictionary keyed by their setting for lookup.
 * Adding and removing items updates both. Changes refresh the matching UI panel and, where
 * relevant, fire game or UI events and write a log entry. Only the fields marked for JSON are
 * saved, so the lookup dictionary and the read-only views are rebuilt after loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Fields;
using System.Linq;
using EquipmentSystem;
using DataSystem;
using UISystem;
using Statistics;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SystemPluginSystem;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class Inventory
{
    [JsonProperty]
    List<Item> items = new List<Item>();
    public ReadOnlyCollection<Item> Items { get; private set; }
    /// <summary>
    /// Not serialized; it is refilled from items in OnDeserializedMethod so that a loaded inventory
    /// can look up stacks by setting again.
    /// </summary>
    Dictionary<IBuildableSetting, Item> itemDict = new Dictionary<IBuildableSetting, Item>();
    [JsonProperty]
    List<Equipment> equipments = new List<Equipment>();
    public ReadOnlyCollection<Equipment> Equipments { get; private set; }
    public Equipment Equipment_LastGained { get; private set; }
    HashSet<Equipment> newAddedEquipment = new HashSet<Equipment>();

    [JsonProperty]
    List<SystemPlugin> systemPlugins = new List<SystemPlugin>();

    [JsonProperty]
    List<SystemPlugin> battlePreparationEntry_List = new List<SystemPlugin>();

    /// <summary>
    /// Exposes each backing list to callers as a read-only collection, so outside code changes
    /// contents only through this class's Add and Remove methods.
    /// </summary>
    public Inventory()
    {
        Items = items.ToReadOnly();
        Equipments = equipments.ToReadOnly();
        SystemPlugins = systemPlugins.ToReadOnly();
        BattlePreparationEntrys = battlePreparationEntry_List.ToReadOnly();
    }

    void Update_UIPanel_HandfulItems()
    {
        UIManager.Inst.UIView_Game_Construction.Update_UIPanel_HandfulItems();
    }

    void Update_UIPanel_Backpack()
    {
        UIManager.Inst.UIView_Game_Construction.Update_UIPanel_Backpack();
    }

    void Update_UIPanel_SystemPlugin()
    {
        UIManager.Inst.UIView_Game_Construction.Update_UIPanel_SystemPlugin();
    }

    /// <summary>
    /// Empties items, equipment and plugins and forgets the last gained equipment, then refreshes
    /// all three panels so the UI shows the empty state.
    /// </summary>
    public void Clear()
    {
        Equipment_LastGained = null;
        items.Clear();
        itemDict.Clear();
        systemPlugins.Clear();
        equipments.Clear();
        newAddedEquipment.Clear();
        Update_UIPanel_HandfulItems();
        Update_UIPanel_SystemPlugin();
        Update_UIPanel_Backpack();
    }

    public Item GetItem(IBuildableSetting buildableSetting)
    {
        if (!itemDict.TryGetValue(buildableSetting, out var item)) return null;
        return item;
    }
    public void Add(IBuildableSetting obj)
    {
        if (obj == null) return;
        int oldCategoryItemCountum = Items.Count;
        bool needInsert = true;
        // An existing stack takes the new unit only when TryStack succeeds; otherwise a new Item
        // is created and indexed.
        if (itemDict.TryGetValue(obj, out var item))
        {
            needInsert = !item.TryStack(obj);
        }
        if (needInsert)
        {
            item = new Item(obj);
            items.Add(item);
            itemDict.Add(obj, item);
            // Keeps stacks grouped in category order (None, Ground, Platform, Building) for the
            // panels; List.Sort is not stable, so the order within one category may change.
            items.Sort();
        }

        if (item.Category == Item.Categorys.Ground)
        {
            UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnGainGround);
        }
        else if (item.Category == Item.Categorys.Building)
        {
            if (item.BuildingSetting.BuildingType == BuildingSetting.BuildingTypes.Turret)
            {
                UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnGainTurret);
                StatisticsManager.Set_Building_hasMet(item?.SettingName, true);
            }
        }

        Update_UIPanel_HandfulItems();

        // Logs the stack's count before and after this addition and the number of stacks before
        // and after; e.g. stacking onto a stack of 2 logs 2 and 3, with the stack total unchanged.
        Main.GameLog.RecordAddItem(item.SettingName, 1, item.Count - 1, item.Count, oldCategoryItemCountum, Items.Count);
    }
    /// <summary>
    /// Always adds the equipment to the backpack. When isGain is true, it also counts the gain in
    /// statistics, sets Equipment_LastGained, calls OnGain and raises Game_OnGainEquipment. The
    /// notification and the has-met flags are set in both cases.
    /// </summary>
    public void Add(Equipment obj, bool isGain = false)
    {
        if (obj == null) return;
        equipments.Add(obj);

        Update_UIPanel_Backpack();

        if (isGain)
        {
            Statistics_Game statistics_Game = SaveCenter.Data?.PlayerData?.CurrentStatisticsGame;
            if (statistics_Game != null)
            {
                statistics_Game.EquipmentGainCount++;
            }
            Equipment_LastGained = obj;
            obj.OnGain();
            Main.Game.Context.InvokeEvent(Events_Game.Game_OnGainEquipment);
        }

        UIManager.Inst.UIView_Game_Construction.ShowGainNewEquipmentNotification();
        StatisticsManager.Set_PerEquipment_hasMet(obj?.Setting?.SettingName, true);
        if (obj.Setting?.DowngradeVersion != null)
        {
            StatisticsManager.Set_PerEquipment_hasMet(obj.Setting?.DowngradeVersion?.SettingName, true);
        }

        Main.GameLog.RecordAddItem(obj.Setting?.SettingName, 1, 0, 1, Items.Count - 1, Items.Count);
    }

    public void Remove(Item item, int count = 1)
    {
        if (item == null) return;

        // Both counts are captured before TryRemove changes the stack, so the log can report the
        // before and after values.
        int itemCounts = item.Count;
        int oldCategoryItemCountum = Items.Count;

        if (item.TryRemove(count))
        {
            // An emptied stack leaves both the list and the dictionary, keyed by item.Obj, so a
            // later Add starts a fresh stack.
            if (item.Count <= 0)
            {
                items.Remove(item);
                itemDict.Remove(item.Obj);
            }
            Update_UIPanel_HandfulItems();

            Main.GameLog.RecordRemoveItem(item.SettingName, count,
                itemCounts, item.Count, oldCategoryItemCountum, Items.Count);
        }
        else
        {
            // When too few items are left, nothing changes and there is no panel refresh or log
            // entry.
            Debug.LogError("No enough items to remove");
        }
    }
    public void Remove(Equipment equipment)
    {
        equipments.Remove(equipment);
        Update_UIPanel_Backpack();
    }
    /// <summary>
    /// An unknown setting leaves item null, which Remove(Item, int) returns on without doing
    /// anything.
    /// </summary>
    public void Remove(IBuildableSetting setting, int count = 1)
    {
        itemDict.TryGetValue(setting, out var item);
        Remove(item, count);
    }
    public void Remove(EquipmentSetting setting)
    {
        // Only the first equipment with this setting is removed; other copies stay.
        Equipment equipment = Equipments.Where(e => e.Setting == setting).FirstOrDefault();
        if (equipment != null)
        {
            Remove(equipment);
        }
        else
        {
            Debug.LogWarning("Remove item == null");
        }
    }
    public int GetCount(IBuildableSetting setting)
    {
        if (setting == null) return 0;
        if (!itemDict.TryGetValue(setting, out Item item))
        {
            return 0;
        }
        return item.Count;
    }
    /// <summary>
    /// Re-filtered on each enumeration: turret buildings whose turret type is Universal.
    /// </summary>
    public IEnumerable<Item> UniversalItems => items.Where(item => item.Category == Item.Categorys.Building && item.BuildingSetting.BuildingType == BuildingSetting.BuildingTypes.Turret 
    && item.BuildingSetting.TurretSetting.TurretType == Building_TurretSetting.TurretTypes.Universal);

    public ReadOnlyCollection<SystemPlugin> SystemPlugins { get; private set; }
    public SystemPlugin Add(SystemPlugin plugin)
    {
        if(plugin != null)
        {
            systemPlugins.Add(plugin);
            plugin.OnGain();
            Main.Game.Context.InvokeEvent(Events_Game.Game_OnGainSystemPlugin);
            Update_UIPanel_SystemPlugin();
            StatisticsManager.Set_SystemPlugin_hasMet(plugin?.Setting?.SettingName, true);
        }
        return null;
    }
    public void Remove(SystemPlugin plugin)
    {
        systemPlugins.Remove(plugin);
        Update_UIPanel_SystemPlugin();
    }

    public ReadOnlyCollection<SystemPlugin> BattlePreparationEntrys { get; private set; }

    /// <summary>
    /// Runs after JSON loading: rebuilds the read-only views and refills itemDict from the loaded
    /// items; a repeated setting overwrites the earlier dictionary entry.
    /// </summary>
    [OnDeserialized]
    void OnDeserializedMethod(StreamingContext context)
    {
        Items = items.ToReadOnly();
        Equipments = equipments.ToReadOnly();

        itemDict.Clear();
        foreach(Item item in Items)
        {
            itemDict[item.Obj] = item;
        }

        SystemPlugins = systemPlugins.ToReadOnly();
        BattlePreparationEntrys = battlePreparationEntry_List.ToReadOnly();
    }
}
