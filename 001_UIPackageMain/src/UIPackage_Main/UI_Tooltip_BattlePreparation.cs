/*
 * Shows a battle preparation tooltip with a name label and a description label, filled either from
 * the battle preparation text table by setting name or from strings passed in. ConstructFromXML
 * binds three controllers, two labels and two transitions by index before OnCreate runs.
 */
using JetBrains.Annotations;


namespace UIPackage_Main
{
	public partial class UI_Tooltip_BattlePreparation : FairyGUI.GComponent
	{
		public FairyGUI.Controller m_c_side;
		public FairyGUI.Controller m_button;
		public FairyGUI.Controller m_Controller_CardType;
		public FairyGUI.GTextField m_Label_Name;
		public FairyGUI.GTextField m_Label_Desc;
		public FairyGUI.Transition m_t0;
		public FairyGUI.Transition m_t1;
		public const string URL = "ui://oky0ubd1ur609w3";
		public static UI_Tooltip_BattlePreparation CreateInstance()
		{
			return (UI_Tooltip_BattlePreparation)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "Tooltip_BattlePreparation");
		}
		public UI_Tooltip_BattlePreparation()
		{
		}
		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_c_side = this.GetControllerAt(0);
			this.m_button = this.GetControllerAt(1);
			this.m_Controller_CardType = this.GetControllerAt(2);
			this.m_Label_Name = (FairyGUI.GTextField)this.GetChildAt(1);
			this.m_Label_Desc = (FairyGUI.GTextField)this.GetChildAt(2);
			this.m_t0 = this.GetTransitionAt(0);
			this.m_t1 = this.GetTransitionAt(1);
			OnCreate();
		}

		partial void OnCreate();

		public void UpdateUI(string? settingName)
		{
			// Both labels are cleared first, so a null name leaves the tooltip blank rather than
			// showing the previous entry.
			m_Label_Name.text = m_Label_Desc.text = string.Empty;

			if (settingName == null) return;
			DataSystem.TextSetting setting = null;
			Main.Game.LanguageSetting?.Texts_BattlePreparation.TryGetValue(settingName, out setting);
			m_Label_Name.text = setting?.ShowName ?? settingName;
			// With no language entry, the name label shows the raw setting name and the
			// description shows the name plus "_Description"; only null values fall back, empty
			// strings are shown as they are.
			m_Label_Desc.text = setting?.Description_Effect ?? $"{settingName}_Description";
		}

		/// <summary>
		/// Marks the overload for JetBrains analysis as used, since none of the code shown here
		/// calls it.
		/// </summary>
		[UsedImplicitly]
		public void UpdateUI(string? panelTitle, string? desc)
		{
			m_Label_Name.text = panelTitle;
			m_Label_Desc.text = desc;
		}
	}
}
