/*
 * Shows one battle preparation entry, built from a BuildingCraftSetting looked up by name.
 * ConstructFromXML binds the children by index, then OnCreate gathers the four component slots
 * into a list, so the list exists before any UpdateUI call. UpdateUI uses the setting's entry type
 * to pick a controller page. The recipe page fills the component slots and the product. Any other
 * page shows a localized name, a numerator/denominator text read from the setting's field context,
 * and a reward graphic.
 */
using DataSystem;
using Fields;
using FairyGUI;
using FairyGUI.Utils;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using static Utility.ListEX;

namespace UIPackage_Main
{
    public partial class UI_Item_BattlePreparation : GComponent
    {
        public Controller m_Controller_EntryType;
        public UI_BattlePreparationComponent m_product;
        public UI_BattlePreparationComponent m_Component_0;
        public UI_BattlePreparationComponent m_Component_1;
        public UI_BattlePreparationComponent m_Component_2;
        public UI_BattlePreparationComponent m_Component_3;
        public GGroup m_Group_Recipe;
        public GTextField m_TextField_BattlePreparationName;
        public GTextField m_TextField_Fraction;
        public UI_BattlePreparationComponent m_reward;
        public GGroup m_Group_EffectorsAndEventActions;
        public const string URL = "ui://oky0ubd1afo69wf";

        public static UI_Item_BattlePreparation CreateInstance()
        {
            return (UI_Item_BattlePreparation)UIPackage.CreateObject("UIPackage_Main", "Item_BattlePreparation");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Each cast relies on the child at that position having that type; child 7 is not
            // bound to a field.
            m_Controller_EntryType = GetControllerAt(0);
            m_product = (UI_BattlePreparationComponent)GetChildAt(1);
            m_Component_0 = (UI_BattlePreparationComponent)GetChildAt(2);
            m_Component_1 = (UI_BattlePreparationComponent)GetChildAt(3);
            m_Component_2 = (UI_BattlePreparationComponent)GetChildAt(4);
            m_Component_3 = (UI_BattlePreparationComponent)GetChildAt(5);
            m_Group_Recipe = (GGroup)GetChildAt(6);
            m_TextField_BattlePreparationName = (GTextField)GetChildAt(8);
            m_TextField_Fraction = (GTextField)GetChildAt(9);
            m_reward = (UI_BattlePreparationComponent)GetChildAt(10);
            m_Group_EffectorsAndEventActions = (GGroup)GetChildAt(11);

            OnCreate();
        }

        private void OnCreate()
        {
            // The order of this list decides which slot shows which recipe component: component i
            // of the setting goes to m_Component_i.
            ui_components = new List<UI_BattlePreparationComponent>
            {
                m_Component_0,
                m_Component_1,
                m_Component_2,
                m_Component_3
            };
        }

        private List<UI_BattlePreparationComponent> ui_components;
        /// <summary>
        /// Holds the last setting passed to UpdateUI, and is set even when that setting is null.
        /// </summary>
        private BuildingCraftSetting BuildingCraftSetting { get; set; }

        public void UpdateUI(string craftSettingName)
        {
            UpdateUI(Utility.DataSystem.SettingCenter.GetSetting<BuildingCraftSetting>(craftSettingName));
        }

        private void UpdateUI(BuildingCraftSetting buildingCraftSetting)
        {
            BuildingCraftSetting = buildingCraftSetting;

            // A null setting leaves every child showing what it showed before.
            if (BuildingCraftSetting == null)
            {
                return;
            }

            // The entry type is used as a page index clamped to the controller's pages. With two
            // pages, a value of 5 selects page 1 and a negative value selects page 0.
            m_Controller_EntryType.selectedIndex = Mathf.Clamp((int)BuildingCraftSetting.EntryType, 0, m_Controller_EntryType.pageCount - 1);

            // The branch is chosen from the clamped index, not the raw entry type, so an
            // out-of-range type takes whichever branch its clamped page matches.
            if (m_Controller_EntryType.selectedIndex == (int)DataSystem.BuildingCraftSetting.EntryTypes.Recipe)
            {
                for (int i = 0; i < ui_components.Count; i++)
                {
                    var component = ui_components[i];

                    // Slots past the setting's component count are hidden. With two components,
                    // slots 0 and 1 show and slots 2 and 3 hide; components past the fourth have
                    // no slot.
                    if (i < BuildingCraftSetting.Components.Count)
                    {
                        component.visible = true;
                        var requirement = BuildingCraftSetting.Components.TryGet(i);
                        component.UpdateUI(requirement);
                    }
                    else
                    {
                        component.visible = false;
                    }
                }
                m_product.UpdateUI(BuildingCraftSetting.Product);
            }
            else
            {
                TextSetting battlePreparationTextSetting;
                // With no localized entry, the out value stays null and the setting's own name is
                // shown instead.
                Main.Game.LanguageSetting.Texts_BattlePreparation.TryGetValue(BuildingCraftSetting.SettingName, out battlePreparationTextSetting);
                m_TextField_BattlePreparationName.text = battlePreparationTextSetting?.ShowName
                    ?? BuildingCraftSetting.SettingName;

                var numerator = BuildingCraftSetting.Context.GetValue(F_BattlePreparation.BattlePreparation_Numerator, FieldComponents.Cache).AsNumber();

                var denominator = BuildingCraftSetting.Context.GetValue(F_BattlePreparation.BattlePreparation_Denominator, FieldComponents.Cache).AsNumber();

                // A display type other than these three leaves the fraction text as it was.
                // Fraction with 3 and 5 shows "3/5".
                switch (BuildingCraftSetting.DisplayType)
                {
                    case BuildingCraftSetting.DisplayTypes.Numerator:
                        m_TextField_Fraction.text = $"{numerator}";
                        break;
                    case BuildingCraftSetting.DisplayTypes.Denominator:
                        m_TextField_Fraction.text = $"{denominator}";
                        break;
                    case BuildingCraftSetting.DisplayTypes.Fraction:
                        m_TextField_Fraction.text = $"{numerator}/{denominator}";
                        break;
                }

                m_reward.UpdateUI(BuildingCraftSetting.RewardGraphicName);
            }
        }
    }
}
