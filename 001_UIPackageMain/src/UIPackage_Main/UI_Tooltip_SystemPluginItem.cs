/*
 * Fills a tooltip for a system plugin setting: its localized title and two effect descriptions,
 * each with a timing display picked by a controller page. ConstructFromXML binds children and
 * controllers by index, then UpdateUI reads the setting and the language table. Unlike the plugin
 * button, countdowns are measured from levelNumber_OnGain, the level passed in by the caller, and
 * compared with the current level, so the shown numbers change as levels pass. Both effects run
 * the same steps on their own _1 and _2 fields and controls.
 */
namespace UIPackage_Main
{
	public partial class UI_Tooltip_SystemPluginItem : FairyGUI.GLabel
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
		public const string URL = "ui://oky0ubd1w5go9jc";

		public static UI_Tooltip_SystemPluginItem CreateInstance()
		{
			return (UI_Tooltip_SystemPluginItem)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "Tooltip_SystemPluginItem");
		}

		public UI_Tooltip_SystemPluginItem()
		{
		}

		/// <summary>
		/// The controllers sit at indices 0 and 1 here, and the children at the same indices as in
		/// the plugin button; all must match this component's layout. OnCreate runs only after
		/// every field is bound.
		/// </summary>
		public override void ConstructFromXML(FairyGUI.Utils.XML xml)
		{
			base.ConstructFromXML(xml);

			this.m_Controller_TimeType_1 = this.GetControllerAt(0);
			this.m_Controller_TimeType_2 = this.GetControllerAt(1);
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

		public void UpdateUI(DataSystem.SystemPluginSetting? systemPluginSetting, int levelNumber_OnGain)
		{
			// A null setting returns early and leaves whatever the tooltip showed before.
			if (systemPluginSetting == null) return;

			// If LanguageSetting is null or has no entry for the name, setting stays null and the
			// texts below fall back to values built from SettingName.
			DataSystem.TextSetting setting = null;
			// 基于 systemPluginSetting!.SettingName 从 Main.Game.LanguageSetting!.Texts_SystemPlugin 获取 DataSystem.TextSetting
			Main.Game.LanguageSetting?.Texts_SystemPlugin.TryGetValue(systemPluginSetting!.SettingName, out setting);

			// 填充基本信息
			title = !string.IsNullOrEmpty(setting?.ShowName) ? setting.ShowName : systemPluginSetting!.SettingName;
			// An empty ShowName falls back to the setting name, but an empty Description_Effect is
			// shown as empty, since only null triggers the "_Description" fallback.
			m_TextField_Desc1.text = setting?.Description_Effect ?? $"{systemPluginSetting!.SettingName}_Description";

			#region 填充特效1信息
			// 设置控制器状态
			m_Controller_TimeType_1.selectedIndex = (int)systemPluginSetting!.EffectTimeType_1;

			// The controller page comes straight from the enum value, so enum order must match the
			// page order; only CountDown and LevelRange add numbers.
			switch (systemPluginSetting!.EffectTimeType_1)
			{
				case DataSystem.SystemPluginSetting.EffectTimeTypes.CountDown:
					// 只显示已经进行的回合数
					int currentLevelNumber = Main.Game.Data.LevelNumber;
					
					// 计算 Delay 和 Duration 的状态
					// 从给予时开始作为基准，而不是全局的levelNumber
					int targetDelay = levelNumber_OnGain + systemPluginSetting.EffectDelay_1;
					// Example: gained at level 3 with delay 2 and duration 3 gives targetDelay 5
					// and end 8. At current level 4 the delay text shows 5, the level the effect
					// starts; at level 6 the duration text shows 8 - 6 = 2; at level 8 or later
					// the page switches to Invalid.
					int targetDuration_End = levelNumber_OnGain + systemPluginSetting.EffectDelay_1 + systemPluginSetting.EffectDuration_1;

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
						// The count is the number of levels left before targetDuration_End. In the
						// Invalid case the two fields keep their earlier visibility and only the
						// page changes.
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
					int startLevelNumber = systemPluginSetting.EffectLevelNumberRange_1.x;
					// The range's x and y fill count1 and count2; each SetVar is flushed
					// separately here, while effect 2 chains both before one flush.
					int endLevelNumber = systemPluginSetting.EffectLevelNumberRange_1.y;
					m_TextField_LevelRange1.SetVar("count1", startLevelNumber.ToString()).FlushVars();
					m_TextField_LevelRange1.SetVar("count2", endLevelNumber.ToString()).FlushVars();
					break;

				case DataSystem.SystemPluginSetting.EffectTimeTypes.Instant:
				// These types need only the page chosen above.
				case DataSystem.SystemPluginSetting.EffectTimeTypes.Infinite:
					// Instant 和 Infinite 不需要额外处理
					break;
			}
			#endregion

			//======================================

			#region 填充特效2信息
			m_TextField_Desc2.text = setting?.Description_Effect2 ?? $"{systemPluginSetting!.SettingName}_Description";

			// 设置第二组控制器状态
			m_Controller_TimeType_2.selectedIndex = (int)systemPluginSetting!.EffectTimeType_2;

			// Effect 2 mirrors effect 1 with the _2 setting fields and the second set of controls;
			// its description reads Description_Effect2 but falls back to the same "_Description"
			// suffix.
			switch (systemPluginSetting!.EffectTimeType_2)
			{
				case DataSystem.SystemPluginSetting.EffectTimeTypes.CountDown:
					// 只显示已经进行的回合数
					int currentLevelNumber = Main.Game.Data.LevelNumber;
					
					// 计算 Delay 和 Duration 的状态
					// 从给予时开始作为基准，而不是全局的levelNumber
					int targetDelay = levelNumber_OnGain + systemPluginSetting.EffectDelay_2;
					// Same base as effect 1: gained at level 2 with delay 0 and duration 4 gives
					// targets 2 and 6, so at level 3 the duration text shows 3.
					int targetDuration_End = levelNumber_OnGain + systemPluginSetting.EffectDelay_2 + systemPluginSetting.EffectDuration_2;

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
					int startLevelNumber = systemPluginSetting.EffectLevelNumberRange_2.x;
					int endLevelNumber = systemPluginSetting.EffectLevelNumberRange_2.y;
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
