/*
 * Lays out one battle-preparation entry either as a craft recipe, with up to four ingredient slots
 * and a product, or as a named entry with a number or fraction and a reward icon. The EntryType
 * controller picks the page. UpdateUI with an entry reads its setting and fills the page that
 * index selects. UpdateUI with another recipe widget copies what that widget shows without reading
 * any data. Hovering over an entry whose setting is a chip fills and shows the shared
 * battle-preparation tooltip in the pick-craft panel, and leaving hides it.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Fields;
namespace UIPackage_Main
{
    public class UI_PickCraftRecipe : FairyGUI.GComponent
    {
        public FairyGUI.Controller m_Controller_EntryType;
        public UI_PickCraftComponent m_product;
        public UI_PickCraftComponent m_Component_0;
        public UI_PickCraftComponent m_Component_1;
        public UI_PickCraftComponent m_Component_2;
        public UI_PickCraftComponent m_Component_3;
        public FairyGUI.GGroup m_Group_Recipe;
        public FairyGUI.GTextField m_TextField_BattlePreparationName;
        public FairyGUI.GTextField m_TextField_Fraction;
        public UI_PickCraftComponent m_reward;
        public FairyGUI.GGroup m_Group_EffectorsAndEventActions;

        public const string URL = "ui://oky0ubd1iaxu9vf";

        /// <summary>
        /// The four ingredient slots in display order, built once in OnCreate; both UpdateUI
        /// overloads walk it by index.
        /// </summary>
        private List<UI_PickCraftComponent> ui_components;

        public static UI_PickCraftRecipe CreateInstance()
        {
            return (UI_PickCraftRecipe)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "PickCraftRecipe");
        }

        public UI_PickCraftRecipe()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Bound by layout index; children 0 and 7 get no field.
            this.m_Controller_EntryType = this.GetControllerAt(0);
            this.m_product = (UI_PickCraftComponent)this.GetChildAt(1);
            this.m_Component_0 = (UI_PickCraftComponent)this.GetChildAt(2);
            this.m_Component_1 = (UI_PickCraftComponent)this.GetChildAt(3);
            this.m_Component_2 = (UI_PickCraftComponent)this.GetChildAt(4);
            this.m_Component_3 = (UI_PickCraftComponent)this.GetChildAt(5);
            this.m_Group_Recipe = (FairyGUI.GGroup)this.GetChildAt(6);
            this.m_TextField_BattlePreparationName = (FairyGUI.GTextField)this.GetChildAt(8);
            this.m_TextField_Fraction = (FairyGUI.GTextField)this.GetChildAt(9);
            this.m_reward = (UI_PickCraftComponent)this.GetChildAt(10);
            this.m_Group_EffectorsAndEventActions = (FairyGUI.GGroup)this.GetChildAt(11);

            this.OnCreate();
        }

        private void OnCreate()
        {
            this.ui_components = new List<UI_PickCraftComponent> { this.m_Component_0, this.m_Component_1, this.m_Component_2, this.m_Component_3 };
            this.onRollOver.Add(this.OnRollOver);
            this.onRollOut.Add(this.OnRollOut);
        }

        #region Event

        private DataSystem.BuildingCraftSetting BuildingCraftSetting { get; set; }
        public SystemPluginSystem.BattlePreparationEntry BattlePreparationEntry { get; private set; }
        /// <summary>
        /// Looked up through the UIManager singleton on each access, so every recipe widget drives
        /// the same tooltip.
        /// </summary>
        private UI_Tooltip_BattlePreparation TooltipBattlePreparation => SingletonBehaviour<UISystem.UIManager>.Inst.UIView_Game.m_UIPanel_PickCraftSetting.m_Tooltip_BattlePreparation;

        private void OnRollOver()
        {
            // A missing setting yields null, which ?? turns into true, so the method returns
            // unless the setting exists and IsChip is true.
            if (!this.BuildingCraftSetting?.IsChip ?? true) return;
            this.TooltipBattlePreparation.UpdateUI(BuildingCraftSetting.SettingName);
            this.TooltipBattlePreparation.visible = true;
        }

        private void OnRollOut() => this.TooltipBattlePreparation.visible = false;

        public void UpdateUI(SystemPluginSystem.BattlePreparationEntry battlePreparationEntry)
        {
            this.BattlePreparationEntry = battlePreparationEntry;
            this.BuildingCraftSetting = battlePreparationEntry?.Setting;

            // With no setting, the entry is still stored but the widget keeps whatever it showed
            // before.
            if (this.BuildingCraftSetting == null) return;
            // Casting the entry type to int and clamping it keeps the index within the
            // controller's pages; with two pages, a type value of 5 selects page 1.
            this.m_Controller_EntryType.selectedIndex = Mathf.Clamp((int)this.BuildingCraftSetting.EntryType, 0, this.m_Controller_EntryType.pageCount - 1);

            if (this.m_Controller_EntryType.selectedIndex == 0)
            {
                // With two components, slots 0 and 1 show them and slots 2 and 3 are hidden;
                // components after the fourth are never shown.
                for (int i = 0; i < this.ui_components.Count; i++)
                {
                    UI_PickCraftComponent uiComponent = this.ui_components[i];
                    if (i < this.BuildingCraftSetting.Components.Count)
                    {
                        uiComponent.visible = true;
                        DataSystem.BuildingCraftIngredientSetting component = this.BuildingCraftSetting.Components.TryGet(i);
                        uiComponent.UpdateUI(component);
                    }
                    else
                    {
                        uiComponent.visible = false;
                    }
                }
                this.m_product.UpdateUI(this.BuildingCraftSetting.Product);
            }
            else
            {
                // Falls back to the raw setting name when no text entry exists or its ShowName is
                // null.
                Main.Game.LanguageSetting.Texts_BattlePreparation.TryGetValue(BuildingCraftSetting.SettingName, out DataSystem.TextSetting textSetting);
                this.m_TextField_BattlePreparationName.text = textSetting?.ShowName ?? BuildingCraftSetting.SettingName;

                // Both reads pass zero as the default. Interpolation uses the current culture, so
                // a numerator of 3 and a denominator of 5 give "3/5" under Fraction. A display
                // type outside these three cases leaves the old text.
                decimal numerator = this.BuildingCraftSetting.Context.GetValue(Fields.F_BattlePreparation.BattlePreparation_Numerator).AsNumber(decimal.Zero);
                decimal denominator = this.BuildingCraftSetting.Context.GetValue(Fields.F_BattlePreparation.BattlePreparation_Denominator).AsNumber(decimal.Zero);
                switch (this.BuildingCraftSetting.DisplayType)
                {
                    case DataSystem.BuildingCraftSetting.DisplayTypes.Numerator: this.m_TextField_Fraction.text = $"{numerator}"; break;
                    case DataSystem.BuildingCraftSetting.DisplayTypes.Denominator: this.m_TextField_Fraction.text = $"{denominator}"; break;
                    case DataSystem.BuildingCraftSetting.DisplayTypes.Fraction: this.m_TextField_Fraction.text = $"{numerator}/{denominator}"; break;
                }
                this.m_reward.UpdateUI(this.BuildingCraftSetting.RewardGraphicName);
            }
        }

        /// <summary>
        /// Copies only what another recipe widget shows; BuildingCraftSetting and
        /// BattlePreparationEntry are not copied, so this widget's roll-over tooltip still follows
        /// its own last entry.
        /// </summary>
        public void UpdateUI(UI_PickCraftRecipe sourceRecipe)
        {
            this.m_Controller_EntryType.selectedIndex = sourceRecipe.m_Controller_EntryType.selectedIndex;
            if (this.m_Controller_EntryType.selectedIndex == 0)
            {
                for (int i = 0; i < this.ui_components.Count; i++)
                {
                    UI_PickCraftComponent targetUIComponent = this.ui_components[i];
                    // A source slot that comes back null leaves the matching target slot
                    // unchanged.
                    UI_PickCraftComponent sourceUIComponent = sourceRecipe.ui_components.TryGet(i);
                    if (sourceUIComponent != null)
                    {
                        targetUIComponent.visible = sourceUIComponent.visible;
                        targetUIComponent.icon = sourceUIComponent.icon;
                        targetUIComponent.m_label_name.text = sourceUIComponent.m_label_name.text;
                        targetUIComponent.m_label_count.text = sourceUIComponent.m_label_count.text;
                        targetUIComponent.title = sourceUIComponent.title;
                        // Template variables are carried over along with the title, so the copied
                        // slot's text field holds the same Category or Level values.
                        targetUIComponent.GetTextField().templateVars = sourceUIComponent.GetTextField().templateVars;
                    }
                }
                // The product copies visibility, icon and labels but not its title or template
                // variables.
                this.m_product.visible = sourceRecipe.m_product.visible;
                this.m_product.icon = sourceRecipe.m_product.icon;
                this.m_product.m_label_name.text = sourceRecipe.m_product.m_label_name.text;
                this.m_product.m_label_count.text = sourceRecipe.m_product.m_label_count.text;
            }
            else
            {
                // The other page copies only the name, the fraction text and the reward icon.
                this.m_TextField_BattlePreparationName.text = sourceRecipe.m_TextField_BattlePreparationName.text;
                this.m_TextField_Fraction.text = sourceRecipe.m_TextField_Fraction.text;
                this.m_reward.icon = sourceRecipe.m_reward.icon;
            }
        }

        #endregion
    }
}
