/*
 * Defines an equipment item's serialized data, EquipmentSettingObject, and its runtime wrapper,
 * EquipmentSetting. The object checks its own validity through its effectors and event actions,
 * and finds its display name in the Chinese language table by asset name. Init parses the tag
 * string, converts the effector and event-action lists, and refills the shared RarityList. GetData
 * answers four field queries from raw lifetime and use-count fields that have no public property.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    public class EquipmentSettingObject : SettingScriptableObject<EquipmentSetting>, ISettingObjectShowname
    {
        /// <summary>
        /// Several tags go in one string, separated by ASCII or full-width semicolons; Init splits
        /// it.
        /// </summary>
        public string tags_cantEquip;
        public EquipmentSetting.Rarities rarity = EquipmentSetting.Rarities.Common;
        public bool isPermanent = true;
        public float lifetime;
        public bool isUnlimitedUse = true;
        public int useTimes;

        public int requiredMinDifficulty;
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();
        public bool canUnEquip = true;
        public bool cannotEquip;
        public bool inIllustration_VisibleWhenUnlock;

        public bool startLocked;
        public float unlockWeight = 1f;
        public EquipmentSettingObject downgradeVersion;

        public bool enableCache = true; // 是否可以被缓存（用于满足只进行一次的效果经过缓存可以不再重复执行）

        /// <summary>
        /// Short-circuits on the first invalid effector or event action. Empty lists count as
        /// valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                foreach (var item in effectors)
                {
                    if (!item.IsValid) return false;
                }
                foreach (var item in eventActions)
                {
                    if (!item.IsValid) return false;
                }
                return true;
            }
        }
        public string Showname
        {
            get
            {
                // Looks up the Chinese language table, then finds this asset's name in the
                // equipment texts. It returns "" when either the language setting or the entry is
                // missing.
                var setting = SettingCenter.GetSetting<LanguageSetting>("Chinese");

                TextSetting textSetting = null;
                setting?.Texts_Equipment.TryGetValue(name, out textSetting);

                return textSetting?.ShowName ?? "";
            }
        }
    }
    public class EquipmentSetting : Setting<EquipmentSettingObject>
    {
        /// <summary>
        /// Static, so it is shared by all equipment and reassigned with identical contents each
        /// time any instance runs Init.
        /// </summary>
        public static ReadOnlyCollection<Rarities> RarityList { get; private set; }
        public ReadOnlyCollection<string> Tags_CantEquip { get; private set; }
        public Rarities Rarity { get => SettingObject.rarity; }
        public int RequiredMinDifficulty { get => SettingObject.requiredMinDifficulty; }
        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }
        public bool CanUnEquip { get => SettingObject.canUnEquip; }
        public bool CannotEquip { get => SettingObject.cannotEquip; }
        public bool InIllustrationVisibleWhenUnlock { get => SettingObject.inIllustration_VisibleWhenUnlock; }
        public bool StartLocked { get => SettingObject.startLocked; }
        public float UnlockWeight { get => SettingObject.unlockWeight; }
        public EquipmentSetting DowngradeVersion => SettingObject.downgradeVersion?.GetSetting();
        public bool EnableCache { get => SettingObject.enableCache; }
        protected override void Init()
        {
            // Enum.GetValues returns the members sorted by value, so the list is Common, Rare,
            // Epic.
            RarityList = ((Rarities[])System.Enum.GetValues(typeof(Rarities))).ToReadOnly();

            // Empty pieces are dropped but whitespace is kept. For example, "fire;；ice; wet" gives
            // "fire", "ice" and " wet".
            Tags_CantEquip = new ReadOnlyCollection<string>(SettingObject.tags_cantEquip.Split(new[] { ';', '；' }, System.StringSplitOptions.RemoveEmptyEntries));

            Effectors = SettingObject.effectors.TakeSettings(true, false).ToReadOnly();
            EventActions = SettingObject.eventActions.TakeSettings(true, false).ToReadOnly();
        }

        /// <summary>
        /// isInterested is set to true first, so it stays true for the four keys answered here. The
        /// base call overwrites it through its own out parameter whenever the query is passed on.
        /// </summary>
        protected override DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
        {
            isInterested = true;
            switch (fieldQuery.Setting.ComponentType)
            {
                case FieldComponents.None:

                    // Each bool, float or int arm is implicitly converted to DataValue. Keys are
                    // matched exactly and are case-sensitive.
                    return fieldQuery.Setting.ResultKey switch
                    {
                        "Equipment_IsPermanent" => SettingObject.isPermanent,
                        "Equipment_InitLifeTime" => SettingObject.lifetime,
                        "Equipment_IsUnlimitedUse" => SettingObject.isUnlimitedUse,
                        "Equipment_InitUseTimes" => SettingObject.useTimes,
                        _ => base.GetData(context, fieldQuery, out isInterested),
                    };
                // Queries with any component type other than None go straight to the base
                // implementation.
                default:
                    return base.GetData(context, fieldQuery, out isInterested);
            }
        }
        public enum Rarities
        {
            Common = 0, // 普通
            Rare = 1, // 稀有
            Epic = 2, // 史诗
        }
    }
}
