/*
 * Shows a backpack item tooltip: the title and one description, either looked up by setting name
 * in the equipment text table or passed in directly.
 */
namespace UIPackage_Main
{
	public partial class UI_Tooltip_BackpackItem : FairyGUI.GLabel
	{
		public FairyGUI.GTextField m_TextField_Desc;
		public const string URL = "ui://oky0ubd1l5ht9iz";

		public static UI_Tooltip_BackpackItem CreateInstance()
		{
			return (UI_Tooltip_BackpackItem)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "Tooltip_BackpackItem");
		}

		public UI_Tooltip_BackpackItem()
		{
		}

		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_TextField_Desc = (FairyGUI.GTextField)this.GetChildAt(2);
			OnCreate();
		}

		partial void OnCreate();

		public void UpdateUI(string? settingName)
		{
			// A null name returns without touching the texts, so the previous tooltip's title and
			// description stay shown. Since ShowName uses ??, only null falls back to the name,
			// not an empty string.
			if (settingName == null) return;
			DataSystem.TextSetting setting = null;
			Main.Game.LanguageSetting?.Texts_Equipment.TryGetValue(settingName, out setting);
			title = setting?.ShowName ?? settingName;
			m_TextField_Desc.text = setting?.Description_Effect ?? $"{settingName}_Description";
		}
		
		/// <summary>
		/// Writes both values as given, null included, with no lookup.
		/// </summary>
		public void UpdateUI(string? panelTitle, string? desc)
		{
			title = panelTitle;
			m_TextField_Desc.text = desc;
		}
	}
}
