/*
 * Tracks whether a building craft setting's unlock condition has been met and fires a one-time
 * event when it first is. Update clears the setting context's cached values before checking, so
 * the condition is read fresh. ConditionMet_Last then latches true, is serialized with the
 * setting, and only Reset clears it. The nested FieldContext turns off caching and adds the game
 * as a context, the setting's effectors as field sources and its event actions as listeners.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utility;
using Utility.DataSystem;
using Fields;

namespace SystemPluginSystem
{
	[JsonObject(MemberSerialization.OptIn)]
	public class BattlePreparationEntry : IDataFieldContextOwner
	{
		public BattlePreparationEntry(DataSystem.BuildingCraftSetting setting) { Setting = setting; }

		#region 序列化
		[JsonProperty]
		public DataSystem.BuildingCraftSetting Setting { get; }
		#endregion

		#region 非序列化成员
		public DataSystem.BuildingCraftSetting.FieldContext Context { get { return Setting?.Context; } }
		IDataFieldContext IDataFieldContextOwner.Context => Setting?.Context;
		#endregion

		public void Update()
		{
			Context.ClearCache_Values();
			CheckCondition();
		}

		#region 是否满足
		// 
		// 是否满足解锁条件。
		// Current 本身只是负责反馈。
		// Last 在 Current 满足时自动更新，并触发条件满足事件。
		// 
		[JsonProperty]
		public bool ConditionMet_Last;						// 满足条件。
		public bool ConditionMet_Current { get { return Setting?.ConditionMet_Current == true; } }

		private void CheckCondition()
		{
			// Fires only on the false-to-true edge; later calls with the condition still met do
			// nothing.
			if (!ConditionMet_Last && ConditionMet_Current)
			{
				ConditionMet_Last = ConditionMet_Current;
				Context.InvokeEvent(Events_BattlePreparation.BattlePreparation_OnConditionCheckOut);
			}
		}

		public void Reset()
		{
			ConditionMet_Last = false;
		}
		#endregion

		public class FieldContext : DataFieldContext
		{
			private Game game;
			private BattlePreparationEntry entry;

			public FieldContext(BattlePreparationEntry entry)
			{
				this.entry = entry;
				game = Main.Game;
			}

			public override bool EnableValueCaching { get { return false; } }
			public override string Name => "Entry: " + entry.Setting.SettingName;

			protected override void CollectContexts(int contextFlag, FieldContexts contexts)
			{
				base.CollectContexts(contextFlag, contexts);
				contexts.Add(Main.Game, true);
			}

			protected override void CollectFieldSources(FieldSources sources)
			{
				base.CollectFieldSources(sources);
				sources.Add(entry?.Setting?.Effectors);
			}

			protected override void CollectEventListeners(FieldEventListeners listeners)
			{
				base.CollectEventListeners(listeners);
				listeners.Add(entry?.Setting?.EventActions);
			}
		}
	}
}
