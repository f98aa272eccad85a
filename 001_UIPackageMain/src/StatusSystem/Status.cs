/*
 * Represents one timed status effect with a value and an owner, and exposes it to the data-field
 * system through a nested FieldContext. Update counts LifeTime down each tick and clears cached
 * field values, and IsEnd turns true once LifeTime reaches zero or below. TryMerge folds a
 * repeated application into this instance by the setting's merge rules, while OnStart, OnMerge and
 * OnRemove fire the matching status events through the context, which answers status queries and
 * links in the game and owner.
 */
#region

using BuildingSystem;
using MonsterSystem;
using Newtonsoft.Json;
using Utility.DataSystem;

#endregion

namespace StatusSystem {
/// <summary>
/// Opt-in serialization saves LifeTime, Value and Setting; Owner and Context are not written.
/// </summary>
[JsonObject (MemberSerialization = MemberSerialization.OptIn)]
public class Status : IDataFieldContextOwner {
    [JsonProperty]
    public float LifeTime;

    [JsonProperty] public decimal Value;
    public object Owner { get; set; }

    public bool IsEnd => LifeTime <= 0;

    [JsonProperty] public DataSystem.StatusSetting Setting { get; private set; }


    public FieldContext Context { get; private set; }

    IDataFieldContext IDataFieldContextOwner.Context => Context;

    public Status(DataSystem.StatusSetting setting, float duration, decimal value, object owner, object source) {
        Setting = setting;
        // The context keeps a reference back to this status and reads its Setting and fields only
        // when queried.
        Context = new FieldContext(this);
        Owner = owner;
        LifeTime = duration;
        Value = value;
    }

    public bool TryMerge(float duration, decimal value, object source) {
        // Returns false and leaves Value and LifeTime unchanged when the setting forbids merging.
        if (!Setting.CanMerge) {
            return false;
        }

        // Example: Value 3 merged with 2 becomes 2 under Override, 5 under Add, and stays 3 under
        // Ignore.
        switch (Setting.ValueMergeType) {
            case DataSystem.StatusSetting.ValueMergeTypes.Override:
                Value = value;
                break;
            case DataSystem.StatusSetting.ValueMergeTypes.Add:
                Value += value;
                break;
            case DataSystem.StatusSetting.ValueMergeTypes.Ignore:
                break;
        }

        // Duration merges independently of value, e.g. LifeTime 4 with duration 6 becomes 6 under
        // Override or 10 under Add.
        switch (Setting.DurationMergeType) {
            case DataSystem.StatusSetting.DurationMergeTypes.Override:
                LifeTime = duration;
                break;
            case DataSystem.StatusSetting.DurationMergeTypes.Add:
                LifeTime += duration;
                break;
            case DataSystem.StatusSetting.DurationMergeTypes.Ignore:
                break;
        }

        return true;
    }

    public void Update(float dt) {
        // LifeTime can go negative, e.g. 0.05 minus dt 0.1 gives -0.05, which IsEnd counts as
        // ended.
        LifeTime -= dt;
        // Cached field values may depend on LifeTime, so they are cleared after each change.
        Context.ClearCache_Values();
    }

    public void OnStart() {
        Fields.DataFieldContextEX_EventAction.InvokeEvent(Context, Fields.Events_Status.Status_OnStart);
    }

    public void OnRemove() {
        Fields.DataFieldContextEX_EventAction.InvokeEvent(Context, Fields.Events_Status.Status_OnRemove);
    }

    public void OnMerge() {
        Fields.DataFieldContextEX_EventAction.InvokeEvent(Context, Fields.Events_Status.Status_OnMerge);
    }


    public class FieldContext : DataFieldContext {
        private Game game;
        private Status status;

        public FieldContext(Status status) {
            this.status = status;
            // Main.Game is captured at construction, so the context stays tied to the game current
            // when the status was created.
            this.game = Main.Game;
        }


        public override bool EnableValueCaching => status.Setting.EnableCache;
        public override string Name => "Status: " + status.Setting.SettingName;

        /// <summary>
        /// Parent contexts are the game plus the owner cast to its type; the cast yields null when
        /// the owner is of another type, and game-type statuses add no owner.
        /// </summary>
        protected override void CollectContexts(int contextFlag, FieldContexts contexts) {
            base.CollectContexts(contextFlag, contexts);
            contexts.Add(game);

            switch (status.Setting.StatusType) {
                case DataSystem.StatusSetting.StatusTypes.Monster:
                    contexts.Add(status.Owner as Monster);
                    break;
                case DataSystem.StatusSetting.StatusTypes.Turret:
                    contexts.Add(status.Owner as Building_Turret);
                    break;
            }
        }

        protected override void CollectContexts(FieldEvent e, FieldContexts contexts) {
            // When the flags are exactly Status with no other bit set, only this status
            // context is collected and the base collection is skipped.
            if (e.Setting.ContextFlags == (int)Fields.ContextFlags.Status) {
                contexts.Add(this);
            }
            else {
                base.CollectContexts(e, contexts);
            }
        }

        protected override void CollectContexts(FieldAction a, FieldContexts contexts) {
            // Same exact-flag check as for events.
            if (a.Setting.ContextFlags == (int)Fields.ContextFlags.Status) {
                contexts.Add(this);
            }
            else {
                base.CollectContexts(a, contexts);
            }
        }

        protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested) {
            isInterested = true;

            // Example: a query keyed Status_Value returns Value; any other key leaves isInterested
            // false, so the query is not answered here.
            switch (fieldQuery.Setting.ResultKey) {
                case "Status_LifeTime":
                    return status.LifeTime;
                case "Status_Value":
                    return status.Value;
                case "Status_IsMonsterStatus":
                    return status.Setting.StatusType == DataSystem.StatusSetting.StatusTypes.Monster;
                case "Status_IsTurretStatus":
                    return status.Setting.StatusType == DataSystem.StatusSetting.StatusTypes.Turret;
                case "Status_IsGameStatus":
                    return status.Setting.StatusType == DataSystem.StatusSetting.StatusTypes.Game;
            }

            isInterested = false;
            return default;
        }

        protected override void CollectFieldSources(FieldSources sources) {
            base.CollectFieldSources(sources);
            sources.Add(status.Setting.Effectors);
        }

        protected override void CollectEventListeners(FieldEventListeners listeners) {
            base.CollectEventListeners(listeners);
            listeners.Add(status.Setting.EventActions);
        }

        protected override void CollectActionPerformers(FieldActionPerformers performers)
        {
            base.CollectActionPerformers(performers);
        }
    }
}
}
