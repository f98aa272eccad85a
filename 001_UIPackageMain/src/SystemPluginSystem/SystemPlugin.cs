/*
 * Represents an acquired system plugin whose two effect slots are switched on by level number,
 * according to each slot's time type in its setting. OnGain records the level at which the plugin
 * was gained, which the CountDown type measures from. The nested FieldContext exposes that level
 * and both slots' active state to field queries by result key. Update clears cached values on each
 * call, and caching itself is on only when the setting enables it.
 */
using Newtonsoft.Json;
using Fields;
using Utility.DataSystem;
using DataSystem;

namespace SystemPluginSystem
{
	[JsonObject]
	public class SystemPlugin : IDataFieldContextOwner
	{
		public SystemPlugin(SystemPluginSetting setting)
		{
			Setting = setting;
			Context = new FieldContext(this);
		}

		#region 序列化
		[JsonProperty]
		public SystemPluginSetting Setting { get; }
		#endregion

		#region 非序列化成员
		public FieldContext Context { get; }
		IDataFieldContext IDataFieldContextOwner.Context => Context;
		#endregion

		#region 生命周期时间
		// 获得后激活
		[JsonProperty]
		public int LevelNumber_OnGain { get; private set; }				// 获得时的关卡号
		#endregion

		public bool EffectIsActive_1 {
			get
			{
				// A null setting, Instant and any unlisted type all give false; Infinite always
				// gives true.
				if (Setting == null)
					return false;

				switch (Setting.EffectTimeType_1)
				{
					case SystemPluginSetting.EffectTimeTypes.Instant:
						return false;

					case SystemPluginSetting.EffectTimeTypes.CountDown:
						{
							var l = Main.Game.Data.LevelNumber;
							// Active from gain + delay up to but not including gain + delay +
							// duration. Gained at level 3 with delay 1 and duration 2, it is
							// active at levels 4 and 5 and off at 6.
							var l1 = LevelNumber_OnGain + Setting.EffectDelay_1;
							var l3 = LevelNumber_OnGain + Setting.EffectDelay_1 + Setting.EffectDuration_1;
							return l1 <= l && l < l3;
						}

					case SystemPluginSetting.EffectTimeTypes.LevelRange:
						{
							var l = Main.Game.Data.LevelNumber;
							var l1 = Setting.EffectLevelNumberRange_1.x;
							var l2 = Setting.EffectLevelNumberRange_1.y;
							// Both range ends are inclusive: a range of (2, 4) is active at 2, 3
							// and 4.
							return l1 <= l && l <= l2;
						}
					case SystemPluginSetting.EffectTimeTypes.Infinite:
						return true;
				}

				return false;
			}
		}

		public bool EffectIsActive_2
		{
			get
			{
				if (Setting == null)
					return false;

				switch (Setting.EffectTimeType_2)
				{
					case SystemPluginSetting.EffectTimeTypes.Instant:
						return false;

					case SystemPluginSetting.EffectTimeTypes.CountDown:
						{
							var l = Main.Game.Data.LevelNumber;
							// Same half-open countdown window as slot 1, using the slot 2 delay
							// and duration.
							var l1 = LevelNumber_OnGain + Setting.EffectDelay_2;
							var l3 = LevelNumber_OnGain + Setting.EffectDelay_2 + Setting.EffectDuration_2;
							return l1 <= l && l < l3;
						}
					case SystemPluginSetting.EffectTimeTypes.LevelRange:
						{
							var l = Main.Game.Data.LevelNumber;
							var l1 = Setting.EffectLevelNumberRange_2.x;
							var l2 = Setting.EffectLevelNumberRange_2.y;
							return l1 <= l && l <= l2;
						}
					case SystemPluginSetting.EffectTimeTypes.Infinite:
						return true;
				}

				return false;
			}
		}

		public void OnGain()
		{
			// The event fires before the level is stored, so listeners still see the previous
			// LevelNumber_OnGain.
			Context.InvokeEvent(Events_SystemPlugin.SystemPlugin_OnGain);
			// 记下获得时关卡号
			LevelNumber_OnGain = Main.Game.Data.LevelNumber;
		}

		public void Update()
		{
			Context.ClearCache_Values();
		}

		public class FieldContext : DataFieldContext
		{
			private Game game;
			private SystemPlugin plugin;


			public FieldContext(SystemPlugin plugin)
			{
				this.plugin = plugin;
				game = Main.Game;
			}

			public override bool EnableValueCaching => plugin?.Setting?.EnableCache == true;
			public override string Name => "SPlugin: " + plugin?.Setting?.SettingName;

			protected override void CollectContexts(int contextFlag, FieldContexts contexts)
			{
				base.CollectContexts(contextFlag, contexts);
				contexts.Add(game, true);
			}
			protected override void CollectContexts(FieldEvent e, FieldContexts contexts)
			{
				// The SystemPlugin flag alone makes the event use only this plugin context and skip base
				// collection.
				if (e.Setting.ContextFlags == (int)ContextFlags.SystemPlugin)
				{
					contexts.Add(this, true);
					return;
				}
				base.CollectContexts(e, contexts);
			}

			protected override void CollectContexts(FieldAction a, FieldContexts contexts)
			{
				// The SystemPlugin flag alone makes the action use only this plugin context and skip base
				// collection.
				if (a.Setting.ContextFlags == (int)ContextFlags.SystemPlugin)
				{
					contexts.Add(this, true);
					return;
				}
				base.CollectContexts(a, contexts);

			}

			protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
			{
				// Set true for the three keys below; any other key defers to base, which assigns
				// it itself.
				isInterested = true;
				switch (fieldQuery.Setting.ResultKey)
				{
					case "SystemPlugin_LevelNumberOfGain":
						return plugin.LevelNumber_OnGain;

					case "SystemPlugin_Effect1IsActive":
						return plugin.EffectIsActive_1;

					case "SystemPlugin_Effect2IsActive":
						return plugin.EffectIsActive_2;
				}
				return base.GetData(fieldQuery, out isInterested);
			}

			protected override void CollectFieldSources(FieldSources sources)
			{
				base.CollectFieldSources(sources);
				sources.Add(plugin?.Setting?.Effectors);
			}

			protected override void CollectEventListeners(FieldEventListeners listeners)
			{
				base.CollectEventListeners(listeners);
				listeners.Add(plugin?.Setting?.EventActions);
			}

			protected override void CollectActionPerformers(FieldActionPerformers performers)
			{
				base.CollectActionPerformers(performers);
			}
		}
	}
}
