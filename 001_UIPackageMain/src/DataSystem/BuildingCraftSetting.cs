/*
 * Defines a crafting entry, either a recipe or a chip, that combines component ingredients into a
 * product, along with its lock, reward, weight and display options. Init builds read-only lists
 * from the asset: components sorted by ingredient type, plus effectors and event actions. It then
 * creates a FieldContext that feeds the field system. That context adds the game as a parent
 * context, the effectors as field sources and the event actions as listeners. ConditionMet_Current
 * queries it for the battle-preparation condition. Components, Effectors, EventActions and Context
 * stay null until Init has run.
 */
using Fields;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;
using Utility.DataSystem;
using Utility.DataSystem.Condition;

namespace DataSystem
{
    public class BuildingCraftSettingObject : SettingScriptableObject<BuildingCraftSetting>
    {
        public BuildingCraftSetting.EntryTypes entryType;
        public bool isOriginalCraftSetting;

        /// <summary>
        /// Initialized inline, so a newly created asset starts with an embedded product entry
        /// rather than null.
        /// </summary>
        public BuildingCraftIngredientSettingObject product = new BuildingCraftIngredientSettingObject();
        public List<BuildingCraftIngredientSettingObject> components = new List<BuildingCraftIngredientSettingObject>();

        public BuildingCraftSetting.CraftConditions craftCondition;

        public int totalLevel = 11;

        public BuildingCraftSetting.DisplayTypes displayType = BuildingCraftSetting.DisplayTypes.Fraction;

        public bool startLocked;

        public SettingScriptableObject rewardObject;

        public string rewardGraphicName;

        public float unlockWeight = 1;

        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();

        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();
    }

    public class BuildingCraftSetting : Setting<BuildingCraftSettingObject>
    {
        public enum CraftConditions
        {
            None,
            TotalLevel
        }

        public enum DisplayTypes
        {
            Numerator,
            Denominator,
            Fraction
        }

        public enum EntryTypes
        {
            Recipe,
            Chip
        }

        #region Implementation

        /// <summary>
        /// Bridges this craft setting into the field system; it holds the setting it was built for
        /// and supplies its data during collection.
        /// </summary>
        public class FieldContext : DataFieldContext
        {
            BuildingCraftSetting Setting;

            public FieldContext(BuildingCraftSetting setting)
            {
                this.Setting = setting;
            }

            public override string Name => nameof(BuildingCraftSetting);

            protected override void CollectContexts(int contextFlag, FieldContexts contexts)
            {
                base.CollectContexts(contextFlag, contexts);

                // Adds the global game context after the base contexts, so queries through this
                // context can also resolve fields from Main.Game.
                contexts.Add(Main.Game);
            }

            protected override void CollectFieldSources(FieldSources sources)
            {
                base.CollectFieldSources(sources);

                // Setting is null-checked, but the effector list is still null if this runs before
                // Init has assigned it.
                sources.Add(Setting?.Effectors);
            }

            protected override void CollectEventListeners(FieldEventListeners listeners)
            {
                base.CollectEventListeners(listeners);

                listeners.Add(Setting?.EventActions);
            }
        }

        protected override void Init()
        {
            Context = new FieldContext(this);

            // Components are taken with isValid: false, unlike the effector and action lists.
            // OrderBy follows the enum order and is stable, so Category_Level entries come first,
            // then Category, then Level, then Wildcard, with asset order kept within each group.
            Components = this.SettingObject.components
                .TakeSettings(isValid: false)
                .OrderBy(c => c.IngredientType)
                .ToReadOnly();

            Effectors = SettingObject.effectors.TakeSettings(isValid: true).ToReadOnly();

            EventActions = SettingObject.eventActions.TakeSettings(isValid: true).ToReadOnly();
        }

        public BuildingCraftSetting.EntryTypes EntryType => SettingObject.entryType;

        public bool IsRecipe => EntryType == EntryTypes.Recipe;

        public bool IsChip => EntryType == EntryTypes.Chip;

        public bool IsOriginalCraftSetting => SettingObject.isOriginalCraftSetting;

        public BuildingCraftIngredientSetting Product => SettingObject.product?.GetSetting();

        public ReadOnlyCollection<BuildingCraftIngredientSetting> Components { get; private set; }

        public bool HasUnFixedIngredient()
        {
            // A null component yields null from the null-conditional, which is not equal to false,
            // so it is skipped. An empty list returns false.
            return Components.Any(ingredientSetting => ingredientSetting?.HasFixedIngredient == false);
        }

        public BuildingCraftSetting.CraftConditions CraftCondition => SettingObject.craftCondition;

        public int TotalLevel => SettingObject.totalLevel;

        public DisplayTypes DisplayType => SettingObject.displayType;

        public string RewardGraphicName => SettingObject.rewardGraphicName;

        public bool StartLocked => SettingObject.startLocked;

        public float UnlockWeight => SettingObject.unlockWeight;

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }

        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }

        public FieldContext Context { get; private set; }

        /// <summary>
        /// Evaluated through Context on every read, so the result reflects the effectors and the
        /// game state at call time; Init must have run first.
        /// </summary>
        public bool ConditionMet_Current => this.Context.GetValue(Fields.F_BattlePreparation.BattlePreparation_Condition).AsBool();
        #endregion
    }
}
