/*
 * Drives the crafting recipe view: UpdateRecipe stores a BuildingCraftSetting, sizes the component
 * list so ItemRenderer initializes each ingredient slot, and sets up the product slot disabled.
 * Players fill slots by dropping panel ingredients and empty them by right-clicking, and each
 * change reruns CheckCanCraft, which enables the product when every visible slot is satisfied and,
 * if required, the total level matches. Clicking the enabled product consumes the chosen buildings
 * from the map or inventory, adds the product to the inventory and closes the crafting UI. Slot
 * choices are read through one static list shared by all instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BuildingSystem;
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using Utility;
using static Fields.DataFieldContextEX_EventAction;
using static Fields.Events_Game;
using static Fields.Events_Turret;

namespace UIPackage_Main
{
    public class UI_ChooseCraftRecipe : GComponent
    {
        public UI_ChooseCraftComponent m_product;
        public UI_ChooseCraftComponent m_Component_0;
        public UI_ChooseCraftComponent m_Component_1;
        public UI_ChooseCraftComponent m_Component_2;
        public UI_ChooseCraftComponent m_Component_3;
        public GList m_GList_Component;
        public const string URL = "ui://oky0ubd1fsps9vi";

        public static UI_ChooseCraftRecipe CreateInstance()
        {
            return (UI_ChooseCraftRecipe) UIPackage.CreateObject("UIPackage_Main", "ChooseCraftRecipe");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children 0 to 4 are bound as the product and four fixed slots, but the ingredient
            // slots that the logic reads are the ones generated in the list at index 6.
            m_product = (UI_ChooseCraftComponent)GetChildAt(0);
            m_Component_0 = (UI_ChooseCraftComponent)GetChildAt(1);
            m_Component_1 = (UI_ChooseCraftComponent)GetChildAt(2);
            m_Component_2 = (UI_ChooseCraftComponent)GetChildAt(3);
            m_Component_3 = (UI_ChooseCraftComponent)GetChildAt(4);
            m_GList_Component = (GList)GetChildAt(6);
            OnCreate();
        }

        void OnCreate()
        {
            m_product.onClick.Add(OnClick_Product);
            m_GList_Component.itemRenderer = ItemRenderer;
        }

        static UI_UIPanel_ChooseCraftIngredient PanelChooseCraftIngredient => UIManager.Inst.UIView_Game_Construction.Panel_ChooseCraftIngredient;

        BuildingCraftSetting BuildingCraftSetting { get; set; }

        // 用于提取建筑的等级（即u数量），例如：U1、U2
        Regex regex_ExtractLevelFromSettingName => _regex_ExtractLevelFromSettingName ??= new Regex(@"^[A-Z]([0-9])$");

        int TargetTotalLevel => BuildingCraftSetting?.TotalLevel ?? 11; // 11 in case of there's no setting at all

        int CurrentTotalLevel
        {
            get
            {
                var data = GetSelectedBuildingData();
                // Any universal part among the chosen buildings counts the level requirement as
                // met, returning the target directly.
                if (data.Any(d => d.IsValid && d.buildingSetting.IsUniversalPart))
                    return TargetTotalLevel;
                var sum = 0;
                foreach (var buildingData in data)
                    if (buildingData.IsValid)
                    {
                        // The regex takes one capital letter followed by one digit: U3 yields 3,
                        // while a name like U10 fails to match, TryParse gets an empty string and
                        // adds 0. U3, U4 and U4 sum to 11, the default target.
                        int.TryParse(regex_ExtractLevelFromSettingName.Match(buildingData.buildingSetting.SettingName)
                            .Groups[1].Value, out var currentLevel);
                        sum += currentLevel;
                    }

                return sum;
            }
        }


        void ItemRenderer(int index, GObject item)
        {
            if (item is UI_ChooseCraftComponent cmp)
            {
                // The list index pairs with the component index, so item N shows the recipe's Nth
                // component setting.
                var buildingIngredientSetting = BuildingCraftSetting.Components.TryGet(index);
                cmp.Initialize_UI_Component(buildingIngredientSetting);
                // Handlers are cleared before adding because list items can be rendered again, and
                // clearing keeps a single handler per event on each item.
                cmp.onClick.Clear();
                cmp.onRightClick.Clear();
                cmp.onDrop.Clear();
                cmp.onClick.Add(OnClick_Component);
                cmp.onRightClick.Add(OnRightClick_Component);
                cmp.onDrop.Add(OnDrop_Component);
            }
        }

        void OnClick_Component(EventContext context)
        {
        }

        void OnRightClick_Component(EventContext context)
        {
            if (context.sender is UI_ChooseCraftComponent component)
            {
                // The slot's current building data is passed back to the ingredient panel before
                // the slot is emptied with default data, then the craft check reruns.
                PanelChooseCraftIngredient.Find_UI_IngredientOnlyCountDiffers_ThenIncreaseCount(component._buildingData);
                component.AssignData_UI_Component(default);
                CheckCanCraft();
            }
        }

        void OnDrop_Component(EventContext context)
        {
            if (context.data is UI_ChooseCraftIngredient panelComponent)
            {
                if (context.sender is UI_ChooseCraftComponent recipeComponent)
                {
                    var panelData = panelComponent._buildingData;
                    var recipeData = recipeComponent._buildingData;
                    // Dropping the building already in the slot changes nothing, so counts are
                    // left alone.
                    if (CMD_RetrieveBuilding.BuildingData.AllTheSame_IgnoreCount(panelData, recipeData)) return;
                    // Whatever the slot held is passed to the panel first; then the panel entry is
                    // redrawn one lower and the slot is drawn with count 1, so a panel count of 3
                    // becomes 2.
                    PanelChooseCraftIngredient.Find_UI_IngredientOnlyCountDiffers_ThenIncreaseCount(recipeComponent._buildingData);
                    var panel_newData = panelData;
                    var recipe_newData = panelData;
                    panel_newData.count--; // decrease the panel data count
                    recipe_newData.count = 1; // replace the recipe data count with 1
                    panelComponent.AssignData_UI_Component(panel_newData);
                    recipeComponent.AssignData_UI_Component(recipe_newData);
                    // A panel entry whose count fell to 0 is hidden here.
                    panelComponent.RefreshVisibility();
                    CheckCanCraft();
                }
            }
        }

        void OnClick_Product()
        {
            // 如果检查无法制作，直接退出点击
            if (!CheckCanCraft()) return;
            // GetSelectedBuildingData refills the shared selectedBuildingData_Set and returns it.
            // Nothing may refill it while the loop below runs.
            // 创建之前，先销毁原有的建筑
            foreach (var data in GetSelectedBuildingData())
            {
                // 1. 销毁地图上的原有建筑
                switch (data.originalData)
                {
                    case null: continue;
                    case Building building:
                    {
                        // 动画、音效
                        building.SpawnCraft_Effect();

                        // event
                        if (building is Building_Turret b) b.Context.InvokeEvent(Turret_OnCraft);
                        
                        // 防止装备消失
                        if (building is Building_Turret turret) turret.RemoveAllEquipments();
                        // 移除并销毁
                        Main.Game.Terrain.Data.RemoveBuilding(building.UPRef, true);
                        building.UPRef.Despawn();
                        break;
                    }
                    case BuildingSetting buildingSetting:
                        // 2. 操作背包中仓库，而非地图上的建筑（这种情况也可能发生）
                        Main.Game.Inventory.Remove(buildingSetting);
                        break;
                }
            }

            // 3. 背包中添加新建筑（如果使用的是地图上的建筑，也将在此时被补充）
            Main.Game.Inventory.Add(BuildingCraftSetting.Product.FixedIngredient);
            UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
            GRoot.inst.HidePopup();
            PanelChooseCraftIngredient.Hide();
            // If the building panel is open, its close button is clicked in code so its normal
            // close handling runs.
            if (UIManager.Inst.UIView_Game_Construction.m_UIPanel_Building.visible)
                FairyGUIExt.SimulateClick(UIManager.Inst.UIView_Game_Construction.m_UIPanel_Building.m_Button_Close,
                    true);

            Main.GameLog.RecordCraftTurret(BuildingCraftSetting);
            Main.Game.Context.InvokeEvent(Fields.Events_Game.Game_OnTurretCraft);
        }

        public void UpdateRecipe(BuildingCraftSetting buildingCraftSetting)
        {
            BuildingCraftSetting = buildingCraftSetting;
            // A null setting is stored but leaves the list and the product slot as they were.
            if (BuildingCraftSetting == null) return;
            // Setting numItems makes the list call ItemRenderer for each index, so every slot is
            // initialized from the new setting.
            m_GList_Component.numItems = BuildingCraftSetting.Components.Count;
            m_product.Initialize_UI_Product(BuildingCraftSetting.Product, false);
        }

        public void ClearHighLight()
        {
            foreach (var component in m_GList_Component.GetChildren())
                if (component is UI_ChooseCraftComponent cmp)
                    cmp.HighLight = false;
        }

        /// <summary>
        /// Static, so every recipe instance fills the same list; callers must finish with one
        /// result before calling GetSelectedBuildingData or CurrentTotalLevel again.
        /// </summary>
        static readonly List<CMD_RetrieveBuilding.BuildingData> selectedBuildingData_Set = new();

        public List<CMD_RetrieveBuilding.BuildingData> GetSelectedBuildingData()
        {
            selectedBuildingData_Set.Clear();
            foreach (var component in m_GList_Component.GetChildren())
                if (component is UI_ChooseCraftComponent cmp)
                    selectedBuildingData_Set.Add(cmp._buildingData);
            return selectedBuildingData_Set;
        }

        public bool CheckCanCraft()
        {
            // Starts true, so an empty list with no level condition enables the product; each
            // visible slot must then hold a matching or universal building, and that check also
            // sets the slot's backboard.
            var enable = true;

            // 是否为需求匹配
            foreach (var component in m_GList_Component.GetChildren())
                if (component is UI_ChooseCraftComponent cmp && cmp.visible)
                    enable &= cmp.HasFixedIngredientAssigned();

            // 是否满足等级需求
            if (PanelChooseCraftIngredient.Condition_TotalLevel_Exist)
            {
                // An exact match is required: a total of 10 or 12 against a target of 11 blocks
                // crafting.
                enable &= CurrentTotalLevel == TargetTotalLevel;
                PanelChooseCraftIngredient.UpdateUI_TotalLevel(true, CurrentTotalLevel, TargetTotalLevel);
            }

            m_product.enabled = enable;
            m_product.HighlightBackboard = enable;
            return enable;
        }

        Regex _regex_ExtractLevelFromSettingName;
    }
}
