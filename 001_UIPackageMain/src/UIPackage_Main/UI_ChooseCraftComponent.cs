/*
 * A recipe slot in the crafting view, used both for the product and for each ingredient slot.
 * Initialize_UI_Component or Initialize_UI_Product records the ingredient setting, auto-picks a
 * matching building when one is owned, and draws the slot; AssignData_UI_Component later replaces
 * the chosen building. HasFixedIngredientAssigned reports whether the chosen building satisfies
 * the slot and lights the backboard to match. Hovering shows a shared amplify popup as a tooltip
 * for the chosen building, or for the fixed ingredient when nothing is chosen.
 */
using System.Linq;
using BuildingSystem;
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using JetBrains.Annotations;
using UISystem;
using UnityEngine;
using Setting = Utility.DataSystem.Setting;
using Utility.DataSystem;

namespace UIPackage_Main
{
    public class UI_ChooseCraftComponent : GButton
    {
        public Controller m_c_highlight;
        public Controller m_c_highlightBackboard;
        public GTextField m_label_name;
        public GTextField m_label_count;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1suyr9vn";

        private string _showName;
        private string _settingName;
        private string _desc;
        /// <summary>
        /// Building chosen for this slot; the default value stands for an empty slot, which the
        /// code tests through IsValid.
        /// </summary>
        public CMD_RetrieveBuilding.BuildingData _buildingData { get; private set; }

        public static UI_ChooseCraftComponent CreateInstance()
        {
            return (UI_ChooseCraftComponent) UIPackage.CreateObject("UIPackage_Main", "ChooseCraftComponent");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_highlight = GetControllerAt(0);
            m_c_highlightBackboard = GetControllerAt(1);
            m_label_name = (GTextField)GetChildAt(6);
            m_label_count = (GTextField)GetChildAt(7);
            m_t0 = GetTransitionAt(0);
            OnCreate();
        }

        void OnCreate()
        {
            // Rollover handlers are added once at construction; the recipe's ItemRenderer clears
            // click, right-click and drop handlers but not these.
            onRollOver.Add(OnRollOver);
            onRollOut.Add(OnRollOut);
        }

        /// <summary>
        /// One popup owned by the construction view serves every slot, so each rollover refills it
        /// before showing it.
        /// </summary>
        static UI_Item_Handful_Amplify ui_Item_Handful_Amplify => UIManager.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify;

        BuildingSetting _fixedIngredient { get; set; }

        BuildingCraftIngredientSetting _buildingIngredientSetting { get; set; }

        void OnRollOver()
        {
            // With neither a chosen building nor a fixed ingredient there is nothing to preview,
            // so no tooltip appears.
            if (!_buildingData.IsValid && _fixedIngredient == null) return;
            ui_Item_Handful_Amplify.Show(_buildingData.IsValid ? _buildingData.buildingSetting : _fixedIngredient);
            GRoot.inst.ShowTooltipsWin(ui_Item_Handful_Amplify);
        }

        static void OnRollOut()
        {
            GRoot.inst.HideTooltips();
        }

        static CMD_RetrieveBuilding.BuildingData AutoChooseBuildingDataForFixedIngredient(
            BuildingCraftIngredientSetting buildingIngredientSetting)
        {
            var buildingSetting = buildingIngredientSetting?.FixedIngredient;
            if (buildingSetting == null) return default;
            // The owned count is the number placed on the terrain plus the number held in the
            // inventory; zero means nothing can be auto-picked.
            var count = Main.Terrain.Data.BuildingRefs_BySetting.GetCount(buildingSetting) +
                        Main.Game.Inventory.GetCount(buildingSetting);
            if (count == 0) return default;
            // 最开始，自动为玩家选择：随便选择一个能辅助工匠的建筑
            return CMD_RetrieveBuilding.Execute(buildingIngredientSetting,
                    CMD_RetrieveBuilding.Predicate_ByIngredientSetting)
                .FirstOrDefault(d => d.IsValid && !d.buildingSetting.IsUniversalPart);
        }

        /// <summary>
        /// Entry point for ingredient slots; the auto-pick is stored before drawing, and a null
        /// setting leaves _buildingData at default while the slot's text and icon stay untouched.
        /// </summary>
        public void Initialize_UI_Component(BuildingCraftIngredientSetting buildingIngredientSetting)
        {
            _buildingIngredientSetting = buildingIngredientSetting;
            _fixedIngredient = buildingIngredientSetting?.FixedIngredient;
            _buildingData = AutoChooseBuildingDataForFixedIngredient(buildingIngredientSetting);
            Update_UI_Component(buildingIngredientSetting);
        }

        /// <summary>
        /// Entry point for the product slot; same setup as Initialize_UI_Component, but drawn with
        /// the product layout and enabled or disabled by the caller.
        /// </summary>
        public void Initialize_UI_Product(BuildingCraftIngredientSetting buildingIngredientSetting, bool enable)
        {
            _buildingIngredientSetting = buildingIngredientSetting;
            _fixedIngredient = buildingIngredientSetting?.FixedIngredient;
            _buildingData = AutoChooseBuildingDataForFixedIngredient(buildingIngredientSetting);
            Update_UI_Product(buildingIngredientSetting, enable);
        }

        void Update_UI_Component(BuildingCraftIngredientSetting buildingIngredientSetting, int count = 0)
        {
            // A null setting returns before the reset below, so whatever the slot showed before
            // stays on screen.
            if (buildingIngredientSetting == null) return;
            title = icon = m_label_name.text = m_label_count.text = string.Empty;
            switch (buildingIngredientSetting.IngredientType)
            {
                case BuildingCraftIngredientSetting.IngredientTypes.Wildcard:
                    title = Main.Game.LanguageSetting.GetShowNameFromTexts_UI("*");
                    break;
                case BuildingCraftIngredientSetting.IngredientTypes.Level:
                    title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI(
                        Main.Game.LanguageSetting.GetShowNameFromTexts_UI("{level}级"));
                    // The title holds a {level} placeholder that SetVar fills and FlushVars
                    // applies; for Level 3 the placeholder becomes 3. The Category case below uses
                    // the same scheme.
                    GetTextField().SetVar("level", buildingIngredientSetting.Level.ToString()).FlushVars();
                    break;
                case BuildingCraftIngredientSetting.IngredientTypes.Category:
                    title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI(
                        Main.Game.LanguageSetting.GetShowNameFromTexts_UI("{category}类"));
                    GetTextField().SetVar("category", buildingIngredientSetting.Category).FlushVars();
                    break;
                case BuildingCraftIngredientSetting.IngredientTypes.Category_Level:
                    var buildingSetting = buildingIngredientSetting.FixedIngredient;
                    if (buildingSetting != null)
                    {
                        var settingName = buildingSetting.SettingName;
                        icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + settingName;
                        m_label_name.text = settingName;
                        // Called from Initialize_UI_Component, count is the default 0, so the
                        // count label stays empty; only counts above 1 show, e.g. 3 shows "3".
                        m_label_count.text = count > 1 ? count.ToString() : string.Empty;
                    }

                    break;
                default:
                    // Any other ingredient type keeps the blank title, icon and labels set above.
                    return;
            }
        }

        void Update_UI_Product(BuildingCraftIngredientSetting buildingIngredientSetting, bool enable)
        {
            var buildingSetting = buildingIngredientSetting?.FixedIngredient;
            if (buildingSetting == null) return;
            var settingName = buildingSetting.SettingName;
            // The icon URL is the package URL prefix, the main package name, a slash and the
            // setting name.
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + settingName;
            m_label_name.text = settingName;
            enabled = enable;
            // Unlike the ingredient path, the title is not reset here, and enable drives both
            // interactivity and the backboard highlight.
            HighlightBackboard = enable;
        }

        public bool HighLight
        {
            [UsedImplicitly]
            get => m_c_highlight.selectedIndex == 1;
            set => m_c_highlight.selectedIndex = value ? 1 : 0;
        }

        public bool HighlightBackboard
        {
            private get => m_c_highlightBackboard.selectedIndex == 1;
            set => m_c_highlightBackboard.selectedIndex = value ? 1 : 0;
        }

        void Update_UI_Component(BuildingSetting buildingSetting, int count = 0)
        {
            // Icon and labels are blanked first, so an empty slot with a null setting shows
            // nothing; the title is left as it was.
            icon = m_label_name.text = m_label_count.text = string.Empty;
            if (buildingSetting == null) return;
            var settingName = buildingSetting.SettingName;
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + settingName;
            m_label_name.text = settingName;
            m_label_count.text = count > 1 ? count.ToString() : string.Empty;
        }

        public bool HasFixedIngredientAssigned()
        {
            // Assigns and tests in one step: the result is written to the backboard controller
            // before it is returned. True needs a valid chosen building that either matches the
            // ingredient setting by name or is a universal part; a null ingredient setting counts
            // as no match.
            return HighlightBackboard = _buildingData.IsValid &&
                                        (
                                            (_buildingIngredientSetting?.IsMatch(_buildingData.buildingSetting
                                                ?.SettingName) ?? false) ||
                                            (_buildingData.buildingSetting?.IsUniversalPart ?? false)
                                        );
        }

        public void AssignData_UI_Component(CMD_RetrieveBuilding.BuildingData buildingData)
        {
            // The new choice is stored before redrawing, so rollover and
            // HasFixedIngredientAssigned read the same data the slot shows.
            _buildingData = buildingData;
            Update_UI_Component(buildingData.buildingSetting, buildingData.count);
        }
    }
}
