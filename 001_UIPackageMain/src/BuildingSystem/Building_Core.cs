/*
 * Extends the base building with hurt and death timelines, which are found by child object name
 * and cached on first use, plus the matching sounds. Each spawn turns off play-on-awake and stops
 * both timelines; despawn rewinds the death timeline and evaluates both so the next spawn starts
 * from their first frame. OnHurt raises the UI core-hurt event, plays the hurt sound and restarts
 * the hurt timeline; OnDie plays the death sound and restarts the death timeline.
 */
using UnityEngine;
using UnityEngine.Playables;
using UISystem;
using static Fields.Events_UI;
namespace BuildingSystem {
    public class Building_Core : Building {

        private PlayableDirector _playableDirector_Hurt;
        private PlayableDirector _PlayableDirector_Hurt => _playableDirector_Hurt ??= transform.FindDeepChild("fx_hexin_shoushang")?.GetComponentInChildren<PlayableDirector>();

        private PlayableDirector _playableDirector_Die;
        private PlayableDirector _PlayableDirector_Die => _playableDirector_Die ??= transform.FindDeepChild("fx_hexin_siwang")?.GetComponentInChildren<PlayableDirector>();

        protected override void OnSpawn() {
            base.OnSpawn();
            if (_PlayableDirector_Hurt) { _PlayableDirector_Hurt.playOnAwake = false; _PlayableDirector_Hurt.Stop(); }
            if (_PlayableDirector_Die) { _PlayableDirector_Die.playOnAwake = false; _PlayableDirector_Die.Stop(); }

        }
        protected override void OnDespawn() {
            base.OnDespawn();
            if (_PlayableDirector_Die != null) _PlayableDirector_Die.time = 0;

            _PlayableDirector_Hurt?.Evaluate();
            _PlayableDirector_Die?.Evaluate();
        }

        public void OnHurt() {
            SingletonBehaviour<UIManager>.Inst.InvokeInstantEvent(UI_OnCoreHurt);
            Audio_PlayOnHurt();
            if (_PlayableDirector_Hurt) { _PlayableDirector_Hurt.Stop(); _PlayableDirector_Hurt.Play(); }
        }

        public void OnDie() {
            Audio_PlayOnDie();
            _PlayableDirector_Die?.Stop();
            _PlayableDirector_Die?.Play();
        }

        /// <summary>
        /// A null audio setting passes null, which PlayAudio treats as having no clip.
        /// </summary>
        private void Audio_PlayOnHurt() => PlayAudio(Setting.AudioSetting?.ClipSetting_CoreHurt);
        private void Audio_PlayOnDie() => PlayAudio(Setting.AudioSetting?.ClipSetting_CoreDie);

    }
}
