/*
 * Builds an illustration pane of six lists (equipment, system plugins, turret buildings, monsters,
 * recipes and chips) from the game's settings, and shows a tooltip when the pointer hovers over an
 * entry. ConstructFromXML binds the child controls and then attaches one item renderer per list.
 * Refresh fills a name set per list and sets each list's item count, which makes the list call its
 * renderer for every index. Each renderer looks up the name at its index, sets the icon or text,
 * sets the enabled or grayed state from the unlock and encounter statistics, and attaches hover
 * handlers. Those handlers show and hide tooltip controls owned by the parent
 * UI_Panel_Illustration, so hovering only works while this pane sits under that panel.
 */
using FairyGUI;
using System.Collections.Generic;
using System.Linq;
using UISystem;
using Utility.BenchmarkSystem;
using DataSystem;
using Utility;
using Utility.DataSystem;

namespace UIPackage_Main
{
    public class UI_ScrollPane_Illustration : GComponent
    {
        public GButton m_Button_Close;
        public GList m_GList_Item_Equipment;
        public GList m_GList_Item_SystemPlugin;
        public GList m_GList_Item_Building;
        public GList m_GList_Item_Monster;
        public GList m_GList_Item_BattlePreparationRecipe;
        public GList m_GList_Item_BattlePreparationChip;
        public const string URL = "ui://oky0ubd1c8549t8";

        /// <summary>
        /// These sets hold the names each list shows, and the renderers read them by index; Refresh
        /// clears and refills them, so they only reflect the state at the last Refresh.
        /// </summary>
        private HashSet<string> hasMetEquipmentHashSet;
        private HashSet<string> hasMetSystemPluginHashSet;
        private HashSet<string> hasMetBuildingHashSet;
        private HashSet<string> hasMetMonsterHashSet;
        private HashSet<string> recipeHashSet;
        private HashSet<string> chipHashSet;

        public static UI_ScrollPane_Illustration CreateInstance()
        {
            // The cast succeeds only when this class is registered as the extension type for that
            // package item, and the package must already be loaded.
            return (UI_ScrollPane_Illustration)UIPackage.CreateObject("UIPackage_Main", "ScrollPane_Illustration");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Children are fetched by position, so reordering children in the editor layout
            // changes what these casts receive and can make them throw.
            m_Button_Close = (GButton)GetChildAt(1);
            m_GList_Item_Equipment = (GList)GetChildAt(3);
            m_GList_Item_SystemPlugin = (GList)GetChildAt(5);
            m_GList_Item_Building = (GList)GetChildAt(7);
            m_GList_Item_Monster = (GList)GetChildAt(9);
            m_GList_Item_BattlePreparationRecipe = (GList)GetChildAt(11);
            m_GList_Item_BattlePreparationChip = (GList)GetChildAt(13);
            // OnCreate runs after the fields above are assigned, because it attaches renderers to
            // those lists.
            OnCreate();
        }

        /// <summary>
        /// These lazy properties create each set on first use, so a renderer or Refresh never meets
        /// a null set, even before the first Refresh.
        /// </summary>
        private HashSet<string> HasMetEquipmentHashSet => hasMetEquipmentHashSet ?? (hasMetEquipmentHashSet = new HashSet<string>());
        private HashSet<string> HasMetSystemPluginHashSet => hasMetSystemPluginHashSet ?? (hasMetSystemPluginHashSet = new HashSet<string>());
        private HashSet<string> HasMetBuildingHashSet => hasMetBuildingHashSet ?? (hasMetBuildingHashSet = new HashSet<string>());
        private HashSet<string> HasMetMonsterHashSet => hasMetMonsterHashSet ?? (hasMetMonsterHashSet = new HashSet<string>());
        private HashSet<string> RecipeHashSet => recipeHashSet ?? (recipeHashSet = new HashSet<string>());
        private HashSet<string> ChipHashSet => chipHashSet ?? (chipHashSet = new HashSet<string>());
       
        private void OnCreate()
        {
            // Renderers must be attached before numItems is set in Refresh, since GList calls
            // itemRenderer once per item when the count changes.
            m_GList_Item_Equipment.itemRenderer = ItemRenderer_Equipment;
            m_GList_Item_SystemPlugin.itemRenderer = ItemRenderer_SystemPlugin;
            m_GList_Item_Building.itemRenderer = ItemRenderer_Building;
            m_GList_Item_Monster.itemRenderer = ItemRenderer_Monster;
            m_GList_Item_BattlePreparationRecipe.itemRenderer = ItemRenderer_Item_BattlePreparationRecipe;
            m_GList_Item_BattlePreparationChip.itemRenderer = ItemRenderer_Item_BattlePreparationChip;
        }
        private void ItemRenderer_Equipment(int index, GObject item)
        {
            // This pattern is only a null check; item keeps its GObject type.
            if(item is { } item_Backpack)
            {
                // TryGet maps the list index to an entry of the set filled by Refresh; the result
                // may be null or empty, and then the icon is left as it was.
                string equipmentName = HasMetEquipmentHashSet.TryGet(index);
                if(!string.IsNullOrEmpty(equipmentName))
                {
                    // For a name such as "Sword", the icon becomes URL_Prefix + PackageName_Main +
                    // "/Sword", which points at an image in the main package.
                    item_Backpack.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + equipmentName;
                }
                // The name is stored in data so the hover handler can tell which entry it is over.
                item_Backpack.data = equipmentName;
                // Equipment is listed whether or not it is unlocked; locked entries stay visible
                // but disabled.
                item_Backpack.enabled = StatisticsManager.Get_PerEquipment_unlock(equipmentName);
                // List items are reused between renders, so handlers are cleared before being
                // added; without Clear, each render would stack another copy and a single hover
                // would run the tooltip code several times.
                item_Backpack.onRollOver.Clear();
                item_Backpack.onRollOver.Add(OnRollOver_BackpackItem);
                item_Backpack.onRollOut.Clear();
                item_Backpack.onRollOut.Add(OnRollOut_BackpackItem);

            }
        }
        private void ItemRenderer_SystemPlugin(int index, GObject item)
        {
            if(item is { } item_Backpack)
            {
                string systemPluginName = HasMetSystemPluginHashSet.TryGet(index);
                if(!string.IsNullOrEmpty(systemPluginName))
                {
                    TextSetting textSetting = null;
                    // If LanguageSetting is null or has no entry for the name, textSetting stays
                    // null.
                    Main.Game.LanguageSetting?.Texts_SystemPlugin.TryGetValue(systemPluginName, out textSetting);
                    // A missing or empty localized ShowName falls back to the raw setting name, so
                    // a plugin "PluginA" with no translation is shown as "PluginA".
                    item_Backpack.text = !string.IsNullOrEmpty(textSetting?.ShowName) ? textSetting.ShowName : systemPluginName;
                }
                item_Backpack.data = systemPluginName;
                item_Backpack.enabled = StatisticsManager.Get_PerSystemPlugin_unlock(systemPluginName);
                item_Backpack.onRollOver.Clear();
                item_Backpack.onRollOver.Add(OnRollOver_SystemPlugin);
                item_Backpack.onRollOut.Clear();
                item_Backpack.onRollOut.Add(OnRollOut_SystemPlugin);

            }
        }
        /// <summary>
        /// Follows the equipment renderer, but the enabled state uses the building encounter
        /// statistic instead of the unlock statistic.
        /// </summary>
        private void ItemRenderer_Building(int index, GObject item)
        {
            if(item is null)
            {
                return;
            }
            string buildingName = HasMetBuildingHashSet.TryGet(index);
            if(!string.IsNullOrEmpty(buildingName))
            {
                item.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + buildingName;
            }
            item.data = buildingName;
            // Every turret is listed by Refresh, and only the ones already met are enabled.
            item.enabled = StatisticsManager.Get_PerBuilding_hasMet(buildingName);
            item.onRollOver.Clear();
            item.onRollOver.Add(OnRollOver_Building);
            item.onRollOut.Clear();
            item.onRollOut.Add(OnRollOut_Building);

        }
        /// <summary>
        /// Monster icons come from the character package instead of the main package; the rest
        /// matches the building renderer.
        /// </summary>
        private void ItemRenderer_Monster(int index, GObject item)
        {
            if(item is null)
            {
                return;
            }
            string monsterName = HasMetMonsterHashSet.TryGet(index);
            if(!string.IsNullOrEmpty(monsterName))
            {
                item.icon = UIManager.URL_Prefix + UIManager.PackageName_Character + "/" + monsterName;
            }
            item.data = monsterName;
            item.enabled = StatisticsManager.Get_PerMonster_hasMet(monsterName);
            item.onRollOver.Clear();
            item.onRollOver.Add(OnRollOver_Monster);
            item.onRollOut.Clear();
            item.onRollOut.Add(OnRollOut_Monster);

        }
        private void ItemRenderer_Item_BattlePreparationRecipe(int index, GObject item)
        {
            // Only items of type UI_Item_BattlePreparation are filled; any other item is left
            // untouched.
            if(item as UI_Item_BattlePreparation is { } uiItem_BattlePreparation)
            {
                string battlePreparation = RecipeHashSet.TryGet(index);

                // Locked recipes are grayed instead of disabled, and their hover handlers are
                // attached as for any other recipe.
                uiItem_BattlePreparation.grayed = !StatisticsManager.Get_PerBattlePreparation_unlock(battlePreparation);

                // UpdateUI gets the name first so the item draws its own content; data is then set
                // for the hover handler.
                uiItem_BattlePreparation.UpdateUI(battlePreparation);
                uiItem_BattlePreparation.data = battlePreparation;
                uiItem_BattlePreparation.onRollOver.Clear();
                uiItem_BattlePreparation.onRollOver.Add(OnRollOver_BattlePreparation);
                uiItem_BattlePreparation.onRollOut.Clear();
                uiItem_BattlePreparation.onRollOut.Add(OnRollOut_BattlePreparation);
            }
        }
        /// <summary>
        /// Matches the recipe renderer, but reads names from the chip set.
        /// </summary>
        private void ItemRenderer_Item_BattlePreparationChip(int index, GObject item)
        {
            if(item as UI_Item_BattlePreparation is { } uiItem_BattlePreparation)
            {
                string battlePreparation = ChipHashSet.TryGet(index);

                uiItem_BattlePreparation.grayed = !StatisticsManager.Get_PerBattlePreparation_unlock(battlePreparation);

                uiItem_BattlePreparation.UpdateUI(battlePreparation);
                uiItem_BattlePreparation.data = battlePreparation;
                uiItem_BattlePreparation.onRollOver.Clear();
                uiItem_BattlePreparation.onRollOver.Add(OnRollOver_BattlePreparation);
                uiItem_BattlePreparation.onRollOut.Clear();
                uiItem_BattlePreparation.onRollOut.Add(OnRollOut_BattlePreparation);
            }
        }

        ///---Private---
        private UI_Panel_Illustration _panelIllustration => parent as UI_Panel_Illustration;

        /// <summary>
        /// Each access reads the parent again, so the tooltip always belongs to the panel that
        /// currently holds this pane.
        /// </summary>
        private UI_Tooltip_BackpackItem Tooltip_BackpackItem => _panelIllustration.m_EquipmentInfo;
        private void OnRollOver_BackpackItem(EventContext context)
        {
            // Unlike the other hover handlers, this one has no string check; it passes the stored
            // name, which may be null, straight to the tooltip.
            Tooltip_BackpackItem.UpdateUI((context.sender as GObject).data as string);
            Tooltip_BackpackItem.visible = true;
        }
        private void OnRollOut_BackpackItem(EventContext context)
        {
            Tooltip_BackpackItem.visible = false;
        }

        private UI_Tooltip_SystemPluginItem Tooltip_SystemPluginItem => _panelIllustration.m_SystemPluginInfo;
        private void OnRollOver_SystemPlugin(EventContext context)
        {
            // If the sender's data is not a string, the tooltip stays hidden and is not updated.
            if((context.sender as GObject).data as string is { } systemPluginName)
            {
                // The tooltip gets the plugin's setting together with the current level number
                // from the game data.
                Tooltip_SystemPluginItem.UpdateUI(SettingCenter.GetSetting<SystemPluginSetting>(systemPluginName), Main.Game.Data.LevelNumber);
                Tooltip_SystemPluginItem.visible = true;
            }
        }
        private void OnRollOut_SystemPlugin(EventContext context)
        {
            Tooltip_SystemPluginItem.visible = false;
        }

        private UI_UIPanel_Building_Upgrade Tooltip_BuildingInfo => _panelIllustration.m_BuildingInfo;
        private void OnRollOver_Building(EventContext context)
        {
            if((context.sender as GObject).data as string is { } buildingName)
            {
                // The building tooltip is filled from the full BuildingSetting looked up by the
                // stored name.
                Tooltip_BuildingInfo.SetBuilding(SettingCenter.GetSetting<BuildingSetting>(buildingName));
                Tooltip_BuildingInfo.visible = true;
            }
        }
        private void OnRollOut_Building(EventContext context)
        {
            Tooltip_BuildingInfo.visible = false;
        }

        private UI_MonsterInfo Tooltip_MonsterInfo => _panelIllustration.m_MonsterInfo;
        private void OnRollOver_Monster(EventContext context)
        {
            if((context.sender as GObject).data as string is { } monsterName)
            {
                // The monster tooltip is refreshed from the MonsterSetting looked up by name, with
                // false as its second argument.
                Tooltip_MonsterInfo.Refresh(SettingCenter.GetSetting<MonsterSetting>(monsterName), false);
                Tooltip_MonsterInfo.visible = true;
            }
        }
        private void OnRollOut_Monster(EventContext context)
        {
            Tooltip_MonsterInfo.visible = false;
        }

        private UI_Tooltip_BattlePreparation Tooltip_BattlePreparationItem => _panelIllustration.m_Tooltip_BattlePreparationItem;
        private void OnRollOver_BattlePreparation(EventContext context)
        {
            if((context.sender as GObject).data as string is { } battlePreparationName)
            {
                // Recipes and chips share this tooltip, which is filled directly from the stored
                // name.
                Tooltip_BattlePreparationItem.UpdateUI(battlePreparationName);
                Tooltip_BattlePreparationItem.visible = true;
            }
        }
        private void OnRollOut_BattlePreparation(EventContext context)
        {
            Tooltip_BattlePreparationItem.visible = false;
        }

        ///---Public---
        public void Refresh()
        {
            //----Equipment----
            var equipmentEnumerable =
                SettingCenter.GetSettings<EquipmentSetting>()
                .Where(setting => setting != null && (!setting.InIllustrationVisibleWhenUnlock || StatisticsManager.Get_PerEquipment_unlock(setting.SettingName)))
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            // The query above keeps a non-null setting when it is not flagged as
            // visible-only-when-unlocked, or when it is already unlocked. For example, a flagged
            // but locked item is dropped, and an unflagged locked item is kept. The survivors are
            // ordered by name.
            HasMetEquipmentHashSet.Clear();
            // The query runs here; because the target is a set, duplicate names collapse to one
            // entry.
            HasMetEquipmentHashSet.AddRange(equipmentEnumerable);

            // Setting numItems makes the list call the renderer for each index from 0 to Count
            // minus 1.
            m_GList_Item_Equipment.numItems = HasMetEquipmentHashSet.Count;
            // The list resizes to fit all its items, so a list with 12 entries grows to show all
            // 12 without scrolling itself.
            m_GList_Item_Equipment.ResizeToFit(m_GList_Item_Equipment.numItems);

            //----SystemPlugin----
            var systemPluginEnumerable =
                SettingCenter.GetSettings<SystemPluginSetting>()
                .Where(setting => setting != null && (!setting.InIllustrationVisibleWhenUnlock ||  StatisticsManager.Get_PerSystemPlugin_unlock(setting.SettingName)))
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            // Plugins use the same rule as equipment: a non-null setting is kept unless it is
            // flagged visible-only-when-unlocked and is still locked.
            HasMetSystemPluginHashSet.Clear();
            HasMetSystemPluginHashSet.AddRange(systemPluginEnumerable);

            m_GList_Item_SystemPlugin.numItems = HasMetSystemPluginHashSet.Count;
            m_GList_Item_SystemPlugin.ResizeToFit(m_GList_Item_SystemPlugin.numItems);

            //----Building----
            var buildingEnumerable =
                SettingCenter.GetSettings<BuildingSetting>()
                .Where(setting => (setting?.TurretSetting is { } turret && turret.IsTurret))
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            // Only settings with a turret sub-setting whose IsTurret is true are listed; the
            // null-conditional drops null settings, and encounter state is applied later by the
            // renderer.
            HasMetBuildingHashSet.Clear();
            HasMetBuildingHashSet.AddRange(buildingEnumerable);

            m_GList_Item_Building.numItems = HasMetBuildingHashSet.Count;
            m_GList_Item_Building.ResizeToFit(m_GList_Item_Building.numItems);

            //----Monster----
            var monsterEnumerable =
                SettingCenter.GetSettings<MonsterSetting>()
                .Where(setting => setting != null && setting.InIllustration_Visible)
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            // Monsters are filtered only by their InIllustration_Visible flag; whether one has
            // been met affects only its enabled state in the renderer.
            HasMetMonsterHashSet.Clear();
            HasMetMonsterHashSet.AddRange(monsterEnumerable);

            m_GList_Item_Monster.numItems = HasMetMonsterHashSet.Count;
            m_GList_Item_Monster.ResizeToFit(m_GList_Item_Monster.numItems);

            //----Recipe----
            var recipeEnumerable =
                SettingCenter.GetSettings<BuildingCraftSetting>()
                .Where(setting => setting != null && setting.EntryType == BuildingCraftSetting.EntryTypes.Recipe)
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            // Recipes and chips come from the same BuildingCraftSetting collection and are split
            // by EntryType, so a setting lands in at most one of the two lists.
            RecipeHashSet.Clear();
            RecipeHashSet.AddRange(recipeEnumerable);

            m_GList_Item_BattlePreparationRecipe.numItems = RecipeHashSet.Count;
            m_GList_Item_BattlePreparationRecipe.ResizeToFit(m_GList_Item_BattlePreparationRecipe.numItems);

            //----Chip----
            var chipEnumerable =
                SettingCenter.GetSettings<BuildingCraftSetting>()
                .Where(setting => setting != null && setting.EntryType == BuildingCraftSetting.EntryTypes.Chip)
                .OrderBy(setting => setting.SettingName)
                .Select(setting => setting.SettingName);

            ChipHashSet.Clear();
            ChipHashSet.AddRange(chipEnumerable);

            // As with the other lists, the chip count drives the rendering and the resize fits the
            // list to that count.
            m_GList_Item_BattlePreparationChip.numItems = ChipHashSet.Count;
            m_GList_Item_BattlePreparationChip.ResizeToFit(m_GList_Item_BattlePreparationChip.numItems);
        }
    }
}
