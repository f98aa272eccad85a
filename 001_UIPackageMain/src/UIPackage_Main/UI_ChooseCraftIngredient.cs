/*
 * One building entry in the ingredient panel that players drag onto recipe slots.
 * AssignData_UI_Component stores the building data and draws the icon, name and count;
 * RefreshVisibility hides the entry once its count runs out; hovering previews the building in the
 * shared amplify popup.
 */
using BuildingSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_ChooseCraftIngredient : GButton
    {
        public Controller m_c_highlight;
        public Controller m_c_highlightBackboard;
        public GTextField m_label_name;
        public GTextField m_label_count;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1fsps9vh";

        private string _showName;
        private string _settingName;
        private string _desc;
        public CMD_RetrieveBuilding.BuildingData _buildingData { get; private set; }

        public static UI_ChooseCraftIngredient CreateInstance()
        {
            return (UI_ChooseCraftIngredient) UIPackage.CreateObject("UIPackage_Main", "ChooseCraftIngredient");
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
            onRollOver.Add(OnRollOver);
            onRollOut.Add(OnRollOut);
        }

        static UI_Item_Handful_Amplify ui_Item_Handful_Amplify => UIManager.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify;

        /// <summary>
        /// Called after a drop lowers the count, so a used-up entry disappears; a count of 0 or
        /// less hides it.
        /// </summary>
        public void RefreshVisibility()
        {
            visible = _buildingData.count > 0;
        }

        void OnRollOver()
        {
            // An empty entry has nothing to preview, so no tooltip opens.
            if (!_buildingData.IsValid) return;
            ui_Item_Handful_Amplify.Show(_buildingData.buildingSetting);
            GRoot.inst.ShowTooltipsWin(ui_Item_Handful_Amplify);
        }

        static void OnRollOut()
        {
            GRoot.inst.HideTooltips();
        }

        void Update_UI_Component(DataSystem.BuildingSetting buildingSetting, int count = 0)
        {
            // Unlike the recipe slot's BuildingSetting version, this also clears the title before
            // drawing.
            title = icon = m_label_name.text = m_label_count.text = string.Empty;
            if (buildingSetting == null) return;
            var settingName = buildingSetting.SettingName;
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + settingName;
            m_label_name.text = settingName;
            // Counts of 0 or 1 leave the label blank; 4 shows "4".
            m_label_count.text = count > 1 ? count.ToString() : string.Empty;
        }

        public void AssignData_UI_Component(CMD_RetrieveBuilding.BuildingData buildingData, int overrideCount = -1)
        {
            _buildingData = buildingData;
            // -1 means no override: overrideCount 2 displays 2, while -1 displays
            // buildingData.count. Only the label changes; the stored data keeps its own count.
            Update_UI_Component(buildingData.buildingSetting, overrideCount > -1 ? overrideCount : buildingData.count);
        }
    }
}
