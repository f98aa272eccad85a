using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    /// <summary>
    /// UI scripting (tutorial hints, showing and hiding HUD parts): effectors and event actions
    /// that take part in the game context.
    /// </summary>
    public class UISettingObject : SettingScriptableObject<UISetting>
    {
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();
    }

    public class UISetting : Setting<UISettingObject>
    {
        protected override void Init()
        {
            base.Init();
            // Invalid entries are dropped.
            Effectors = SettingObject.effectors.TakeSettings(true, false).ToReadOnly();
            EventActions = SettingObject.eventActions.TakeSettings(true, false).ToReadOnly();
        }

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }
    }
}
