/*
 * Shows one slot of a craft recipe as a button: either one ingredient needed to build something,
 * or a plain icon for a display item or reward. Both UpdateUI overloads first blank the title,
 * icon, name and count, then fill in what the given data calls for. Rolling over the button shows
 * the game view's building info panel for the stored fixed ingredient, and rolling out hides it.
 */
namespace UIPackage_Main
{
    public class UI_PickCraftComponent : FairyGUI.GButton
    {
        public FairyGUI.Controller m_c_highlight;
        public FairyGUI.Controller m_c_highlightBackboard;
        public FairyGUI.GTextField m_label_name;
        public FairyGUI.GTextField m_label_count;
        public FairyGUI.Transition m_t0;
        public const string URL = "ui://oky0ubd1iaxu9ve";

        private string _showName; 
        private string _settingName;
        private string _desc;

        /// <summary>
        /// Set by the ingredient overload of UpdateUI and read on roll-over; it is null when that
        /// setting or its FixedIngredient is null.
        /// </summary>
        private DataSystem.BuildingSetting _fixedIngredient { get; set; }
        private DataSystem.BuildingCraftIngredientSetting _buildingIngredientSetting { get; set; }

        public static UI_PickCraftComponent CreateInstance()
        {
            return (UI_PickCraftComponent)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "PickCraftComponent");
        }

        public UI_PickCraftComponent()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Controllers, children and the transition are bound by their index in the package
            // layout, so reordering the layout makes these casts throw or binds the wrong object.
            m_c_highlight = this.GetControllerAt(0);
            m_c_highlightBackboard = this.GetControllerAt(1);
            m_label_name = (FairyGUI.GTextField)this.GetChildAt(6);
            m_label_count = (FairyGUI.GTextField)this.GetChildAt(7);
            m_t0 = this.GetTransitionAt(0);

            this.OnCreate();
        }

        private void OnCreate()
        {
            this.onRollOver.Add(this.OnRollOver);
            this.onRollOut.Add(this.OnRollOut);
        }
        #region Event
        /// <summary>
        /// 显示制作建筑物所需的一种材料
        /// </summary>
        public void UpdateUI(DataSystem.BuildingCraftIngredientSetting buildingIngredientSetting)
        {
            this._buildingIngredientSetting = buildingIngredientSetting;
            this._fixedIngredient = buildingIngredientSetting?.FixedIngredient;

            string assigned;
            // The chained assignment gives the title, both labels and the local the same empty
            // string, so a null setting or an unmatched type leaves a blank slot.
            this.title = assigned = this.m_label_name.text = this.m_label_count.text = string.Empty;
            this.icon = assigned;
            if (this._buildingIngredientSetting == null) return;
            switch (this._buildingIngredientSetting.IngredientType)
            {
                // Category_Level shows the fixed building's icon from the main package and its
                // setting name; with no fixed building it breaks out and the slot stays blank.
                case DataSystem.BuildingCraftIngredientSetting.IngredientTypes.Category_Level: if (this._fixedIngredient == null) break; string name = this._fixedIngredient.SettingName;
                    this.icon = UISystem.UIManager.URL_Prefix + UISystem.UIManager.PackageName_Main + "/" + name;
                    this.m_label_name.text = name; return;
                // Category and Level put a localized template into the title, then fill its
                // placeholder through the title text field and flush it; if LanguageSetting is
                // null the title becomes null.
                case DataSystem.BuildingCraftIngredientSetting.IngredientTypes.Category: this.title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("{category}类");
                    this.GetTextField().SetVar("category", this._buildingIngredientSetting.Category).FlushVars(); return;
                case DataSystem.BuildingCraftIngredientSetting.IngredientTypes.Level: this.title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("{level}级");
                    this.GetTextField().SetVar("level", this._buildingIngredientSetting.Level.ToString()).FlushVars(); return;
                case DataSystem.BuildingCraftIngredientSetting.IngredientTypes.Wildcard: this.title = "*"; break;
            }
        }
        /// <summary>
        /// 展示品及报酬
        /// </summary>
        public void UpdateUI(string settingName)
        {
            string assigned;
            this.title = assigned = this.m_label_name.text = this.m_label_count.text = string.Empty;
            this.icon = assigned;
            // Only the icon is set here, from the main package path plus the setting name; the
            // labels stay empty.
            this.icon = UISystem.UIManager.URL_Prefix + UISystem.UIManager.PackageName_Main + "/" + settingName;
        }
        /// <summary>
        /// 鼠标移动到构建组件部分
        /// </summary>
        private void OnRollOver()
        {
            SingletonBehaviour<UISystem.UIManager>.Inst.UIView_Game.m_UIPanel_PickCraftSetting.m_BuildingInfo.Show(this._fixedIngredient);
        }
        /// <summary>
        /// 鼠标从构建组件部分移出
        /// </summary>
        private void OnRollOut()
        {
            SingletonBehaviour<UISystem.UIManager>.Inst.UIView_Game.m_UIPanel_PickCraftSetting.m_BuildingInfo.Hide();
        }
        #endregion
    }
}
