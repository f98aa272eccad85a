/*
 * Achievement settings pair a serialized object holding a list of event action objects with a
 * runtime setting. At init, the runtime setting turns that list into a read-only collection of
 * EventActionSetting instances.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataSystem
{
    public class AchievementSettingObject : Utility.DataSystem.SettingScriptableObject<AchievementSetting>
    {
        /// <summary>
        /// An achievement is valid only when every event action is valid. An empty list counts as
        /// valid.
        /// </summary>
        public override bool IsValid => eventActions.TrueForAll(ea => ea.IsValid);
        public List<Utility.DataSystem.EventActionSettingObject> eventActions = new();
    }
    public class AchievementSetting : Utility.DataSystem.Setting<AchievementSettingObject>
    {
        protected override void Init()
        {
            base.Init();
            // Null items are skipped rather than turned into fresh instances, so EventActions can
            // be shorter than the serialized list.
            EventActions = Utility.ListEX.ToReadOnly(Utility.DataSystem.SettingObjectUtility.TakeSettings(SettingObject.eventActions, 
                ignoreNullItem: true, // 忽略未启用的设置
                createInstanceWhenItemSettingNull: false));
        }
        public System.Collections.ObjectModel.ReadOnlyCollection< Utility.DataSystem.EventActionSetting> EventActions { get; private set; }
    }
}
