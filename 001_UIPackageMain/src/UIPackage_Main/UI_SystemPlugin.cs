/*
 * Fills a FairyGUI button that shows one system plugin: its localized name and two effect
 * descriptions, each with its own timing display. ConstructFromXML binds the named children and
 * controllers by their position in the built component. UpdateUI then reads the plugin's setting
 * and the language table, and sets the title, the texts and each timing controller's page. Both
 * effects run the same steps: pick the controller page from the effect's time type, then, for
 * CountDown or LevelRange, write the numbers into the matching text field. UpdateUI relies on the
 * fields bound during construction, so it must run after it.
 */
namespace UIPackage_Main
{
	public partial class UI_SystemPlugin : FairyGUI.GButton
	{
		public FairyGUI.Controller m_Controller_TimeType_1;
		public FairyGUI.Controller m_Controller_TimeType_2;
		public FairyGUI.GTextField m_TextField_Desc1;
		public FairyGUI.GTextField m_TextField_Delay1;
		public FairyGUI.GTextField m_TextField_Duration1;
		public FairyGUI.GGroup m_CountDown1;
		public FairyGUI.GTextField m_TextField_LevelRange1;
		public FairyGUI.GGroup m_LevelRange1;
		public FairyGUI.GTextField m_TextField_Infinite1;
		public FairyGUI.GGroup m_Infinite1;
		public FairyGUI.GTextField m_TextField_Invalid1;
		public FairyGUI.GGroup m_Invalid1;
		public FairyGUI.GTextField m_TextField_Desc2;
		public FairyGUI.GTextField m_TextField_Delay2;
		public FairyGUI.GTextField m_TextField_Duration2;
		public FairyGUI.GGroup m_CountDown2;
		public FairyGUI.GTextField m_TextField_LevelRange2;
		public FairyGUI.GGroup m_LevelRange2;
		public FairyGUI.GTextField m_TextField_Infinite2;
		public FairyGUI.GGroup m_Infinite2;
		public FairyGUI.GTextField m_TextField_Invalid2;
		public FairyGUI.GGroup m_Invalid2;
		public const string URL = "ui://oky0ubd1lv1tc";

		public static UI_SystemPlugin CreateInstance()
		{
			return (UI_SystemPlugin)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "SystemPlugin");
		}

		public UI_SystemPlugin()
		{
		}

		/// <summary>
		/// Fields are bound by child and controller index, so these indices must match the
		/// component's layout order; skipped indices are children that have no field here. OnCreate
		/// runs last so any body given to it in another part of this partial class sees every field
		/// already bound; with no body the call does nothing.
		/// </summary>
		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_Controller_TimeType_1 = this.GetControllerAt(1);
			this.m_Controller_TimeType_2 = this.GetControllerAt(2);
			this.m_TextField_Desc1 = (FairyGUI.GTextField)this.GetChildAt(3);
			this.m_TextField_Delay1 = (FairyGUI.GTextField)this.GetChildAt(5);
			this.m_TextField_Duration1 = (FairyGUI.GTextField)this.GetChildAt(6);
			this.m_CountDown1 = (FairyGUI.GGroup)this.GetChildAt(7);
			this.m_TextField_LevelRange1 = (FairyGUI.GTextField)this.GetChildAt(9);
			this.m_LevelRange1 = (FairyGUI.GGroup)this.GetChildAt(10);
			this.m_TextField_Infinite1 = (FairyGUI.GTextField)this.GetChildAt(11);
			this.m_Infinite1 = (FairyGUI.GGroup)this.GetChildAt(13);
			this.m_TextField_Invalid1 = (FairyGUI.GTextField)this.GetChildAt(15);
			this.m_Invalid1 = (FairyGUI.GGroup)this.GetChildAt(16);
			this.m_TextField_Desc2 = (FairyGUI.GTextField)this.GetChildAt(18);
			this.m_TextField_Delay2 = (FairyGUI.GTextField)this.GetChildAt(20);
			this.m_TextField_Duration2 = (FairyGUI.GTextField)this.GetChildAt(21);
			this.m_CountDown2 = (FairyGUI.GGroup)this.GetChildAt(22);
			this.m_TextField_LevelRange2 = (FairyGUI.GTextField)this.GetChildAt(24);
			this.m_LevelRange2 = (FairyGUI.GGroup)this.GetChildAt(25);
			this.m_TextField_Infinite2 = (FairyGUI.GTextField)this.GetChildAt(26);
			this.m_Infinite2 = (FairyGUI.GGroup)this.GetChildAt(28);
			this.m_TextField_Invalid2 = (FairyGUI.GTextField)this.GetChildAt(30);
			this.m_Invalid2 = (FairyGUI.GGroup)this.GetChildAt(31);
			OnCreate();
		}

		partial void OnCreate();

		public void UpdateUI(SystemPluginSystem.SystemPlugin systemPlugin)
		{
			if (systemPlugin == null) return;

			// If LanguageSetting is null or the name has no entry, setting stays null and every
			// text below falls back to values built from SettingName.
			DataSystem.TextSetting setting = null;
			// 基于 systemPlugin.Setting!.SettingName 从 Main.Game.LanguageSetting!.Texts_SystemPlugin 获取 DataSystem.TextSetting
			Main.Game.LanguageSetting?.Texts_SystemPlugin.TryGetValue(systemPlugin.Setting!.SettingName, out setting);

			// 填充基本信息
			title = !string.IsNullOrEmpty(setting?.ShowName) ? setting.ShowName : systemPlugin.Setting!.SettingName;
			// The title treats an empty ShowName like a missing one, but this line uses ??, so an
			// empty Description_Effect is shown as empty and only null falls back to the name plus
			// "_Description".
			m_TextField_Desc1.text = setting?.Description_Effect ?? $"{systemPlugin.Setting!.SettingName}_Description";

			#region 填充特效1信息
			// 设置控制器状态
			m_Controller_TimeType_1.selectedIndex = (int)systemPlugin.Setting!.EffectTimeType_1;

			// The page index is cast straight from the enum, so enum values must line up with the
			// controller's page order; the switch only adds text for types that show numbers, and
			// a type with no case keeps the page set above.
			switch (systemPlugin.Setting!.EffectTimeType_1)
			{
				case DataSystem.SystemPluginSetting.EffectTimeTypes.CountDown:
					// 只显示已经进行的回合数
					int currentLevelNumber = Main.Game.Data.LevelNumber;

					// 计算 Delay 和 Duration 的状态
					int targetDelay = currentLevelNumber + systemPlugin.Setting.EffectDelay_1;
					// Both targets count from the current level, so the delay branch is taken
					// exactly when EffectDelay_1 is positive. Example: level 5, delay 2, duration
					// 3 gives targetDelay 7 and end 10, and the delay text shows 7, the target
					// level rather than the levels left.
					int targetDuration_End = currentLevelNumber + systemPlugin.Setting.EffectDelay_1 + systemPlugin.Setting.EffectDuration_1;

					if (currentLevelNumber < targetDelay)
					{
						// 显示延迟倒计时
						m_TextField_Delay1.visible = true;
						m_TextField_Duration1.visible = false;
						// SetVar fills the template variable "count" and FlushVars rewrites the
						// displayed text with it.
						m_TextField_Delay1.SetVar("count", targetDelay.ToString()).FlushVars();
					}
					else if (targetDelay <= currentLevelNumber && currentLevelNumber < targetDuration_End)
					{
						// 显示持续倒计时
						m_TextField_Delay1.visible = false;
						m_TextField_Duration1.visible = true;
						// Shows the levels left, which here equals EffectDelay_1 +
						// EffectDuration_1: delay 0 and duration 3 at level 5 give targets 5 and
						// 8, so 3. When neither window holds, e.g. delay 0 and duration 0, the
						// page switches to Invalid and both fields keep their earlier visibility.
						m_TextField_Duration1.SetVar("count", (targetDuration_End - currentLevelNumber).ToString()).FlushVars();
					}
					else
					{
						// 设置为无效
						m_Controller_TimeType_1.selectedIndex = (int)DataSystem.SystemPluginSetting.EffectTimeTypes.Invalid;
					}
					break;

				case DataSystem.SystemPluginSetting.EffectTimeTypes.LevelRange:
					// 显示关卡范围
					int startLevelNumber = systemPlugin.Setting.EffectLevelNumberRange_1.x;
					// The range's x and y fill the template's count1 and count2; here each SetVar
					// is flushed on its own, while effect 2 chains both before one flush.
					int endLevelNumber = systemPlugin.Setting.EffectLevelNumberRange_1.y;
					m_TextField_LevelRange1.SetVar("count1", startLevelNumber.ToString()).FlushVars();
					m_TextField_LevelRange1.SetVar("count2", endLevelNumber.ToString()).FlushVars();
					break;

				case DataSystem.SystemPluginSetting.EffectTimeTypes.Instant:
				// These types show only the controller page chosen above, with no numbers to fill.
				case DataSystem.SystemPluginSetting.EffectTimeTypes.Infinite:
					// Instant 和 Infinite 不需要额外处理
					break;
			}
			#endregion

			//======================================

			#region 填充特效2信息
			m_TextField_Desc2.text = setting?.Description_Effect2 ?? $"{systemPlugin.Setting!.SettingName}_Description";

			// 设置第二组控制器状态
			m_Controller_TimeType_2.selectedIndex = (int)systemPlugin.Setting!.EffectTimeType_2;

			// Effect 2 repeats effect 1's steps with the _2 setting fields and the second set of
			// controls; its description reads Description_Effect2 but falls back to the same
			// "_Description" suffix as effect 1.
			switch (systemPlugin.Setting!.EffectTimeType_2)
			{
				case DataSystem.SystemPluginSetting.EffectTimeTypes.CountDown:
					// 只显示已经进行的回合数
					int currentLevelNumber = Main.Game.Data.LevelNumber;

					// 计算 Delay 和 Duration 的状态
					int targetDelay = currentLevelNumber + systemPlugin.Setting.EffectDelay_2;
					// Same base as effect 1, the current level: e.g. level 4, delay 0, duration 2
					// gives targets 4 and 6, so the duration text shows 2.
					int targetDuration_End = currentLevelNumber + systemPlugin.Setting.EffectDelay_2 + systemPlugin.Setting.EffectDuration_2;

					if (currentLevelNumber < targetDelay)
					{
						// 显示延迟倒计时
						m_TextField_Delay2.visible = true;
						m_TextField_Duration2.visible = false;
						m_TextField_Delay2.SetVar("count", targetDelay.ToString()).FlushVars();
					}
					else if (targetDelay <= currentLevelNumber && currentLevelNumber < targetDuration_End)
					{
						// 显示持续倒计时
						m_TextField_Delay2.visible = false;
						m_TextField_Duration2.visible = true;
						m_TextField_Duration2.SetVar("count", (targetDuration_End - currentLevelNumber).ToString()).FlushVars();
					}
					else
					{
						// 设置为无效
						m_Controller_TimeType_2.selectedIndex = (int)DataSystem.SystemPluginSetting.EffectTimeTypes.Invalid;
					}
					break;

				case DataSystem.SystemPluginSetting.EffectTimeTypes.LevelRange:
					// 显示关卡范围
					int startLevelNumber = systemPlugin.Setting.EffectLevelNumberRange_2.x;
					int endLevelNumber = systemPlugin.Setting.EffectLevelNumberRange_2.y;
					m_TextField_LevelRange2.SetVar("count1", startLevelNumber.ToString())
						.SetVar("count2", endLevelNumber.ToString())
						.FlushVars();
					break;

				case DataSystem.SystemPluginSetting.EffectTimeTypes.Instant:
				case DataSystem.SystemPluginSetting.EffectTimeTypes.Infinite:
					// Instant 和 Infinite 不需要额外处理 
					break;
			}
			#endregion
		}
	}
}
