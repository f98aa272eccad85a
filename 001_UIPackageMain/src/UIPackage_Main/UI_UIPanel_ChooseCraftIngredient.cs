/*
 * Shows the recipe of a craft setting next to a list of buildings that the player drags as
 * ingredients. Show stores the setting, resets the recipe view and total-level text, then rebuilds
 * the building source set and sizes the list last. Because of that order, ItemRenderer only reads
 * rows from the new set. Starting a drag on a row hides the row itself and instead drags one
 * shared agent that shows the row's data with a count of 0.
 * Find_UI_IngredientOnlyCountDiffers_ThenIncreaseCount adds one to the count of a shown row whose
 * data matches except for its count.
 */
namespace UIPackage_Main
{
    using System.Collections.Generic;
    using UnityEngine;

    using FairyGUI;
    using UISystem;
    using DataSystem;
    using static Fields.F_Game;
    using Utility.DataSystem;
    using static Main;
    using Utility;

    public class UI_UIPanel_ChooseCraftIngredient : GComponent
    {
        public UI_ChooseCraftRecipe m_CraftFormula;
        public GList m_GList_Ingredient;
        public GTextField m_TextField_Condition_TotalLevel;
        public const string URL = "ui://oky0ubd1fsps9vg";

        public static UI_UIPanel_ChooseCraftIngredient CreateInstance()
        {
            return (UI_UIPanel_ChooseCraftIngredient)UIPackage.CreateObject("UIPackage_Main", "UIPanel_ChooseCraftIngredient");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            // Children are bound by position in the package layout, so moving children in the
            // editor breaks these casts.
            m_CraftFormula = (UI_ChooseCraftRecipe)GetChildAt(1);
            m_GList_Ingredient = (GList)GetChildAt(2);
            m_TextField_Condition_TotalLevel = (GTextField)GetChildAt(3);

            // Runs only after the children are bound, so the item renderer is attached to the real
            // list.
            OnCreate();
        }

        void OnCreate()
        {
            m_GList_Ingredient.itemRenderer = ItemRenderer;
        }

        UI_ChooseCraftIngredient _dragAgent;
        /// <summary>
        /// One drag agent is shared by every drag from this panel and is created on the first drag.
        /// </summary>
        UI_ChooseCraftIngredient _DragAgent => _dragAgent ?? (_dragAgent = UI_ChooseCraftIngredient.CreateInstance());

        /// <summary>
        /// Gives false before Show has assigned a setting, because a null setting never equals
        /// TotalLevel.
        /// </summary>
        public bool Condition_TotalLevel_Exist => BuildingCraftSetting?.CraftCondition == DataSystem.BuildingCraftSetting.CraftConditions.TotalLevel;

        BuildingCraftSetting BuildingCraftSetting { get; set; }
        HashSet<CMD_RetrieveBuilding.BuildingData> _buildingData_SourceSet { get; set; }

        void ItemRenderer(int index, GObject item)
        {
            if (item is UI_ChooseCraftIngredient component)
            {
                // 更新数据.
                var buildingData = _buildingData_SourceSet.TryGet(index);
                // The row index is passed to TryGet on the set that Show built, so each row maps
                // to a position in that set.
                component.AssignData_UI_Component(buildingData);

                component.draggable = true;
                // List item objects are reused when rows are rendered again, so the handler is
                // cleared before it is added; otherwise one drag would start several times.
                component.onDragStart.Clear();
                component.onDragStart.Add(OnDragGListItem);
            }
        }

        void OnDragGListItem(EventContext context)
        {
            if (context.sender is UI_ChooseCraftIngredient component)
            {
                // Cancels the default drag of the row. The agent is dragged instead, with the row
                // as the source and the touch id taken from context.data.
                context.PreventDefault();
                //准备拖拽图标.
                _DragAgent.AssignData_UI_Component(component._buildingData, overrideCount: 0);

                //拖拽的是GList代表的GComponent,显示的是拖拽代理
                DragDropManagerExt.inst.StartDrag(_DragAgent, component, (int)context.data, 1);
            }
        }

        /// <summary>
        /// The setting is stored first because Condition_TotalLevel_Exist reads it in the next
        /// step. The current level starts at 0.
        /// </summary>
        public void Show(BuildingCraftSetting buildingCraftSetting)
        {
            BuildingCraftSetting = buildingCraftSetting;

            // Condition TotalLevel 的显示更新.
            UpdateUI_TotalLevel(Condition_TotalLevel_Exist, currentTotalLevel: 0, targetTotalLevel: buildingCraftSetting.TotalLevel);

            m_CraftFormula.UpdateRecipe(BuildingCraftSetting);
            // 清除背景色前.
            m_CraftFormula.ClearHighLight();
            // 相关的都要刷新.
            m_CraftFormula.CheckCanCraft();

            m_GList_Ingredient.SetChildrenVisible(true);

            // 显示合适的素材列表.
            _buildingData_SourceSet = CMD_RetrieveBuilding.Execute(null, predicate: CMD_RetrieveBuilding.Predicate_AlwaysTrue);
            // Setting numItems re-renders the rows, so it must come after _buildingData_SourceSet
            // is replaced.
            m_GList_Ingredient.numItems = _buildingData_SourceSet.Count;
        }

        public void Hide() { }

        UI_ChooseCraftIngredient Find_UI_IngredientOnlyCountDiffers(CMD_RetrieveBuilding.BuildingData sourceData)
        {
            // Only list children that exist are checked. The first row whose data matches
            // sourceData when counts are ignored is returned, and null if none matches.
            foreach (var child in m_GList_Ingredient.GetChildren())
            {
                if (child is UI_ChooseCraftIngredient c && CMD_RetrieveBuilding.BuildingData.AllTheSame_IgnoreCount(sourceData, c._buildingData))
                {
                    return c;
                }
            }

            return null;
        }
        /// <summary>
        /// CMD_RetrieveBuilding.BuildingData只有个数要增加 而不是具体类型改变时调用.
        /// </summary>
        public void Find_UI_IngredientOnlyCountDiffers_ThenIncreaseCount(CMD_RetrieveBuilding.BuildingData sourceData)
        {
            // An invalid source, or an invalid row matched by it, leaves every row unchanged.
            if (!sourceData.IsValid) return;
            if (Find_UI_IngredientOnlyCountDiffers(sourceData) is UI_ChooseCraftIngredient component)
            {
                // 增加计数.
                var data = component._buildingData;
                if (data.IsValid)
                {
                    data.count++;
                    // The new count is pushed back into the row and its visibility is refreshed,
                    // so a row showing 2 then shows 3.
                    component.AssignData_UI_Component(data);
                    component.RefreshVisibility();
                }
            }
        }
        
        public void UpdateUI_TotalLevel(bool isVisible, int currentTotalLevel, int targetTotalLevel)
        {
            m_TextField_Condition_TotalLevel.visible = isVisible;
            // Fills the text's count1 and count2 template variables. FlushVars then applies both,
            // giving for example 0 and 5 when the target is 5.
            m_TextField_Condition_TotalLevel.SetVar("count1", currentTotalLevel.ToString()).SetVar("count2", targetTotalLevel.ToString()).FlushVars();
        }

    }
}
