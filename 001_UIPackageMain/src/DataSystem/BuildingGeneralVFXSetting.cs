/*
 * Groups a list of building visual-effect entries into one asset. On Init the wrapper keeps the
 * entries taken with isValid: true and exposes them as a read-only collection, which stays null
 * until Init runs.
 */
using System.Collections.ObjectModel;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    [System.Serializable]
    public class BuildingGeneralVFXSettingObject : SettingScriptableObject<TurretGeneralVFXSetting>
    {
        public System.Collections.Generic.List<BuildingVFXSettingObject> vfxSettingObjects = new System.Collections.Generic.List<BuildingVFXSettingObject>();

    }

    public class TurretGeneralVFXSetting : Setting<BuildingGeneralVFXSettingObject>
    {
        #region implementation

        protected override void Init()
        {
            VFXSettings = SettingObject.vfxSettingObjects.TakeSettings(isValid: true).ToReadOnly();
        }

        public ReadOnlyCollection<BuildingVFXSetting> VFXSettings { get; private set; }

        #endregion implementation
    }
}
