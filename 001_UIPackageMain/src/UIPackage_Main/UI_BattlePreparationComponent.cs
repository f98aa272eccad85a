/*
 * Fills one crafting-ingredient slot in battle preparation. The overload that takes an ingredient
 * setting clears the name, count, title and icon, then sets only the parts that match the
 * ingredient type. The overload that takes a setting name clears the same fields and shows only
 * that setting's icon.
 */
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using UnityEngine;

namespace UIPackage_Main
{
	using static Main;
	public class UI_BattlePreparationComponent : GButton
	{
		public Controller m_c_highlight;
		public Controller m_c_highlightBackboard;
		public GTextField m_label_name;
		public GTextField m_label_count;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1afo69we";

		public static UI_BattlePreparationComponent CreateInstance()
		{
			return (UI_BattlePreparationComponent)UIPackage.CreateObject("UIPackage_Main", "BattlePreparationComponent");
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

		private void OnCreate()
		{
		}

		private BuildingSetting _fixedIngredient { get; set; }
		private BuildingCraftIngredientSetting _buildingIngredientSetting { get; set; }

		public void UpdateUI(BuildingCraftIngredientSetting buildingIngredientSetting)
		{
			_buildingIngredientSetting = buildingIngredientSetting;
			_fixedIngredient = buildingIngredientSetting?.FixedIngredient;
			// Clearing first means a null setting, or a type no case handles, leaves the slot
			// blank instead of showing the previous ingredient.
			m_label_name.text = m_label_count.text = title = icon = string.Empty;

			if (_buildingIngredientSetting == null) return;
			switch (_buildingIngredientSetting.IngredientType)
			{
				case BuildingCraftIngredientSetting.IngredientTypes.Wildcard:
					title = "*";
					return;
				// When a Category_Level ingredient has no fixed building, no case matches and the
				// slot stays empty.
				case BuildingCraftIngredientSetting.IngredientTypes.Category_Level
					when _fixedIngredient != null:
					var id = _fixedIngredient.SettingName;
					// The icon URL joins the UI prefix, the main package name and the building's
					// setting name.
					icon = $"{UIManager.URL_Prefix}{UIManager.PackageName_Main}/{id}";
					m_label_name.text = id;
					return;
				case BuildingCraftIngredientSetting.IngredientTypes.Category:
					title = Game.LanguageSetting
						?.GetShowNameFromTexts_UI("{category}类");
					// The localized title holds a {category} placeholder, which SetVar fills and
					// FlushVars applies; if the language setting is missing, the title stays null.
					GetTextField().SetVar("category", _buildingIngredientSetting.Category).FlushVars();
					return;
				case BuildingCraftIngredientSetting.IngredientTypes.Level:
					title = Game.LanguageSetting
						?.GetShowNameFromTexts_UI("{level}级");
					GetTextField().SetVar("level", _buildingIngredientSetting.Level.ToString()).FlushVars();
					return;
			}
		}

		public void UpdateUI(string settingName)
		{
			m_label_name.text = m_label_count.text = title = icon = string.Empty;
			icon = $"{UIManager.URL_Prefix}{UIManager.PackageName_Main}/{settingName}";
		}
	}
}
