/*
 * Pairs a serialized asset holding three audio clip entries, for firing and for core death and
 * core hurt, with a runtime setting that exposes them read-only. OnCreate fills all three entries
 * with the default, so a fresh asset starts with no clip and a volume scale of 1. Each wrapper
 * property reads through SettingObject on every access, so it returns whatever the asset holds at
 * that moment.
 */
using UnityEngine;

namespace DataSystem
{
    public class BuildingAudioSettingObject : Utility.DataSystem.SettingScriptableObject<BuildingAudioSetting>
    {
        public BuildingAudioSetting.AudioClipSetting clipSetting_fire;

        public BuildingAudioSetting.AudioClipSetting clipSetting_CoreDie;

        public BuildingAudioSetting.AudioClipSetting clipSetting_CoreHurt;

        public override void OnCreate()
        {
            clipSetting_fire = BuildingAudioSetting.AudioClipSetting.Default;
            clipSetting_CoreDie = BuildingAudioSetting.AudioClipSetting.Default;
            clipSetting_CoreHurt = BuildingAudioSetting.AudioClipSetting.Default;
        }

    }

    public class BuildingAudioSetting : Utility.DataSystem.Setting<BuildingAudioSettingObject>
    {
        #region Nested Class

        [System.Serializable]
        public struct AudioClipSetting
        {
            public AudioClip clip;
            public float volumeScale;
            /// <summary>
            /// Only volumeScale is set, so the clip stays null; a plain default struct would leave
            /// volumeScale at 0 and silence the entry once a clip is assigned.
            /// </summary>
            public static AudioClipSetting Default => new AudioClipSetting { volumeScale = 1f };

        }

        #endregion

        public AudioClipSetting ClipSetting_Fire => SettingObject.clipSetting_fire;
        public AudioClipSetting ClipSetting_CoreDie => SettingObject.clipSetting_CoreDie;
        public AudioClipSetting ClipSetting_CoreHurt => SettingObject.clipSetting_CoreHurt;
    }
}
