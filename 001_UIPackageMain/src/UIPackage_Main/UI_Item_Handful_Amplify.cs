/*
 * Enlarged card view that the hand cards fill with a name and description and show as a tooltip;
 * Show can also fill it straight from a building setting. ConstructFromXML binds three
 * controllers, the labels at children 1 and 2, and two transitions, then runs OnCreate.
 */
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public partial class UI_Item_Handful_Amplify : GComponent
    {
        public Controller m_c_side;
        public Controller m_button;
        public Controller m_Controller_CardType;
        public GTextField m_Label_Name;
        public GTextField m_Label_Desc;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1p2h49im";

        public static UI_Item_Handful_Amplify CreateInstance()
        {
            return (UI_Item_Handful_Amplify)UIPackage.CreateObject("UIPackage_Main", "Item_Handful_Amplify");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_side = GetControllerAt(0);
            m_button = GetControllerAt(1);
            m_Controller_CardType = GetControllerAt(2);
            m_Label_Name = (GTextField)GetChildAt(1);
            m_Label_Desc = (GTextField)GetChildAt(2);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);

            OnCreate();
        }

        private void OnCreate()
        {
            
        }

        /// <summary>
        /// Fills the enlarged card with a building's picture, name and description; a null setting
        /// leaves it unchanged.
        /// </summary>
        public void Show(BuildingSetting buildingSetting)
        {
            if (buildingSetting == null)
            {
                return;
            }

            string settingName = buildingSetting.SettingName;
            TextSetting text = null;
            // With no language setting or no entry for the name, text stays null and the fallbacks
            // below apply: the raw name, and the name plus "_Description".
            Main.Game.LanguageSetting?.Texts_Building.TryGetValue(settingName, out text);
            string name = text?.ShowName ?? settingName;
            string desc = text?.Description_Effect ?? settingName + "_Description";

            icon = UISystem.UIManager.URL_Prefix + UISystem.UIManager.PackageName_Main + "/" + settingName;
            m_Label_Name.text = name;
            m_Label_Desc.text = desc;
            // The card type page is fixed at 4 for every building rather than taken from an item
            // category.
            m_Controller_CardType.selectedIndex = 4;
        }

        public void Hide()
        {

        }
    }
}
