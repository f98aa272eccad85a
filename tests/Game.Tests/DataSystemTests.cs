/*
 * These tests build hand-made contexts that answer fields from a data storage, effector lists,
 * sub-contexts and three fixed result keys, then read field values, invoke events and perform
 * actions through the engine to check composition, clamping, caching, conditional event actions
 * and action performers. The last test points the engine's asset root at a temporary folder of
 * JSON settings and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataSystem;
using Fields;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The rules engine through a test context, with the game's own field, event and action enums.
    // The engine's collectors are pooled statics, so these share the "Engine" collection.
    [Collection("Engine")]
    public class DataSystemTests
    {
        /// <summary>
        /// Its own owner: Context returns this, so the instance can be passed wherever an owner or
        /// a context is wanted, and nesting one in another's Children makes it a sub-context.
        /// </summary>
        private class TestContext : DataFieldContext, IDataFieldContextOwner
        {
            public IDataFieldContext Context => this;
            public readonly DataStorage DS = new DataStorage();
            public readonly List<EffectorSetting> Effectors = new List<EffectorSetting>();
            public readonly List<EventActionSetting> EventActions = new List<EventActionSetting>();
            public readonly List<IDataFieldContextOwner> Children = new List<IDataFieldContextOwner>();
            public IFieldActionPerformer Performer;
            /// <summary>
            /// Read live by GetData on every query, so a change after a read shows up only for
            /// fields the engine does not cache.
            /// </summary>
            public decimal Speed, HP, StoredValue;

            /// <summary>
            /// Children are handed over as sub-contexts, which is how a status's effectors reach
            /// the monster's fields.
            /// </summary>
            protected override void GetSubContexts(FieldContexts contexts) => contexts.Add(Children, true);

            /// <summary>
            /// Only the three keys below are answered here; any other result key falls to the base,
            /// which also decides isInterested.
            /// </summary>
            protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
            {
                isInterested = true;
                switch (fieldQuery.Setting.ResultKey)
                {
                    case "Monster_Speed": return Speed;
                    case "Monster_HP": return HP;
                    case "Equipment_StoredValue": return StoredValue;
                }
                return base.GetData(fieldQuery, out isInterested);
            }

            /// <summary>
            /// DS supplies stored values such as a field's base key, and Effectors supply the
            /// modifiers applied on top of them.
            /// </summary>
            protected override void CollectFieldSources(FieldSources sources)
            {
                sources.Add(DS);
                sources.Add(Effectors);
            }

            protected override void CollectEventListeners(FieldEventListeners listeners) => listeners.Add(EventActions);

            /// <summary>
            /// Equipment_GainStoredValue adds its first parameter to StoredValue; every other
            /// action goes to the base.
            /// </summary>
            protected override void PerformAction(FieldAction fieldAction, out bool isInterested)
            {
                isInterested = true;
                if (fieldAction.Setting.Key == "Equipment_GainStoredValue") StoredValue += fieldAction.Parameters[0].AsNumber();
                else base.PerformAction(fieldAction, out isInterested);
            }

            /// <summary>
            /// With no Performer set, nothing extra is collected, so actions the context itself
            /// does not handle find no performer.
            /// </summary>
            protected override void CollectActionPerformers(FieldActionPerformers performers)
            {
                if (Performer != null) performers.Add(Performer);
            }
        }

        // Records UI_ShowDialog and fires an event from inside the action.
        private class DialogPerformer : IFieldActionPerformer
        {
            public string Name => "Dialog";
            public readonly List<string> Shown = new List<string>();
            /// <summary>
            /// Claims only UI_ShowDialog. It records the first parameter and then fires
            /// Equipment_OnGain on the same context, so event actions run from inside an action.
            /// </summary>
            public void PerformAction(IDataFieldContext context, FieldAction fieldAction, out bool isInterested)
            {
                isInterested = fieldAction.Setting.Key == "UI_ShowDialog";
                if (!isInterested) return;
                Shown.Add(fieldAction.Parameters[0].AsString());
                context.InvokeEvent("Equipment_OnGain");
            }
        }

        /// <summary>
        /// Marked as an expression, the string is evaluated rather than taken as text, so "-30" and
        /// "a * 10" become numbers.
        /// </summary>
        private static EventActionSettingObject.Param Expr(string str) => new EventActionSettingObject.Param { isExpression = true, str = str };

        private static EffectorSetting Effector(string field, FieldComponents component, string value) =>
            new EffectorSettingObject { fieldName = field, component = component, value = Expr(value) }.GetSetting();

        // When the stored value is above 2, the gain event adds ten times it.
        private static EventActionSetting GainRule() => new EventActionSettingObject
        {
            eventName = "Equipment_OnGain",
            variables = { "Equipment_StoredValue" },
            conditions = { "a > 2" },
            actions = { new EventActionSettingObject.ActionEntry { actionName = "Equipment_GainStoredValue", parameters = new[] { Expr("a * 10") } } },
        }.GetSetting();

        /// <summary>
        /// Base 100 from the storage plus the sub-context's Ex effector of -30 gives 70.
        /// </summary>
        [Fact]
        public void ComplexNumberAddsBaseAndSubContextEffectorAndClampsAtMin()
        {
            var monster = new TestContext();
            var status = new TestContext();
            monster.Children.Add(status);
            monster.DS[F_Monster.Monster_MaxHP.GetBaseKey()] = 100;
            status.Effectors.Add(Effector("Monster_MaxHP", FieldComponents.Ex, "-30"));

            Assert.Equal(70m, F_Monster.Monster_MaxHP.GetValue(monster).AsNumber());
            // A complex number read for its Base component leaves the Ex effector out.
            Assert.Equal(100m, monster.GetValue(FieldComponentsEX.GetKey(FieldComponents.Base, "Monster_MaxHP")).AsNumber());

            // With -130 the sum is -30, which the field's minimum clamps to 0. The 70 is cached,
            // so both contexts are cleared before the reread.
            status.Effectors[0] = Effector("Monster_MaxHP", FieldComponents.Ex, "-130");
            status.Clear();
            monster.ClearCache_Values();
            Assert.Equal(0m, F_Monster.Monster_MaxHP.GetValue(monster).AsNumber());
        }

        /// <summary>
        /// Nothing answers this field, so its value comes from its init setting, a number, here 1.
        /// </summary>
        [Fact]
        public void UnansweredFieldTakesItsInitValueWithinMin()
        {
            var monster = new TestContext();
            Assert.Equal(1m, F_Monster.Monster_HPBarTotalCount.GetValue(monster).AsNumber());
            Assert.True(F_Monster.Monster_HPBarTotalCount.GetValue(monster).IsNumber);
        }

        /// <summary>
        /// Speed keeps the cached 1 after being set to 2 until ClearCache_Values, while HP shows 5
        /// at once because that field is not cached.
        /// </summary>
        [Fact]
        public void ValuesAreCachedUntilClearCacheValuesExceptUncachedFields()
        {
            var monster = new TestContext { Speed = 1, HP = 10 };
            Assert.Equal(1m, F_Monster.Monster_Speed.GetValue(monster).AsNumber());
            Assert.Equal(10m, F_Monster.Monster_HP.GetValue(monster).AsNumber());
            monster.Speed = 2;
            monster.HP = 5;
            Assert.Equal(1m, F_Monster.Monster_Speed.GetValue(monster).AsNumber());
            Assert.Equal(5m, F_Monster.Monster_HP.GetValue(monster).AsNumber());
            monster.ClearCache_Values();
            Assert.Equal(2m, F_Monster.Monster_Speed.GetValue(monster).AsNumber());
        }

        /// <summary>
        /// At StoredValue 1 the condition a &gt; 2 fails and nothing changes; at 3 the action adds
        /// 3 * 10, giving 33.
        /// </summary>
        [Fact]
        public void EventRunsEventActionWhenConditionPasses()
        {
            var equipment = new TestContext { StoredValue = 1 };
            equipment.EventActions.Add(GainRule());

            Events_Equipment.Equipment_OnGain.InvokeEvent(equipment);
            Assert.Equal(1m, equipment.StoredValue);

            equipment.StoredValue = 3;
            Events_Equipment.Equipment_OnGain.InvokeEvent(equipment);
            Assert.Equal(33m, equipment.StoredValue);
        }

        /// <summary>
        /// The action passes through TestContext's PerformAction to the collected performer, which
        /// records "hello" and fires the gain event; the rule then lifts StoredValue from 3 to 33.
        /// </summary>
        [Fact]
        public void ActionReachesPerformerWhichMayFireEvents()
        {
            var performer = new DialogPerformer();
            var game = new TestContext { StoredValue = 3, Performer = performer };
            game.EventActions.Add(GainRule());

            game.PerformAction("UI_ShowDialog", new List<DataValue> { "hello" });

            Assert.Equal(new[] { "hello" }, performer.Shown);
            Assert.Equal(33m, game.StoredValue);
        }

        /// <summary>
        /// A unique temporary root holds one loot setting with two chances and one achievement
        /// whose second event action names an event that does not exist.
        /// </summary>
        [Fact]
        public void SettingCenterFindsAssetsByNameAndTypeAndTakesOnlyValidEventActions()
        {
            var root = Path.Combine(Path.GetTempPath(), "DataSystemTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Settings"));
            File.WriteAllText(Path.Combine(root, "Settings", "Loot_A.json"),
                "{\"$type\":\"DataSystem.LootLevelSettingObject\",\"lootChances\":[0.5,0.25]}");
            File.WriteAllText(Path.Combine(root, "Settings", "Ach.json"),
                "{\"$type\":\"DataSystem.AchievementSettingObject\",\"eventActions\":[{\"eventName\":\"Equipment_OnGain\"},{\"eventName\":\"NoSuchEvent\"}]}");
            var oldRoot = EngineHost.AssetRoot;
            try
            {
                EngineHost.AssetRoot = root;
                SettingCenter.ClearCache();

                // Level 5 lies past both entries and yields the last chance, 0.25. "Ach" is an
                // achievement, so looking it up as a loot setting returns null, as does the absent
                // "Nope".
                Assert.Equal(0.25f, SettingCenter.GetSetting<LootLevelSetting>("Loot_A").GetLootChance(5));
                Assert.Null(SettingCenter.GetSetting<LootLevelSetting>("Ach"));
                Assert.Null(SettingCenter.GetSetting<LootLevelSetting>("Nope"));
                Assert.Single(SettingCenter.GetSettings<LootLevelSetting>());
                // Of the two event actions, only the one naming a real event is kept.
                Assert.Single(SettingCenter.GetSetting<AchievementSetting>("Ach").EventActions);
            }
            finally
            {
                // The asset root is restored, the host reset and the cache cleared so later tests
                // in the shared collection do not see the temporary settings.
                EngineHost.AssetRoot = oldRoot;
                EngineHost.Reset();
                SettingCenter.ClearCache();
                Directory.Delete(root, true);
            }
        }
    }
}
