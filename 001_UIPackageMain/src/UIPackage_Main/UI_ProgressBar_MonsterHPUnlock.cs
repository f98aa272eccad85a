/*
 * Extends a progress bar with a track, an arrow button and a progress marker, bound by child
 * index, and hides the bar's own title child if it has one. InitProgressPoint hands the unlock
 * values and the arrow to the track, then labels the arrow.
 */
namespace UIPackage_Main
{
    public class UI_ProgressBar_MonsterHPUnlock : FairyGUI.GProgressBar
    {
        public UI_Component_Track m_Track;
        public FairyGUI.GButton m_Arrow;
        public UI_Component_ProgressPoint m_Marker;
        public const string URL = "ui://oky0ubd1ulcn9ob";

        public static UI_ProgressBar_MonsterHPUnlock CreateInstance()
        {
            return (UI_ProgressBar_MonsterHPUnlock)FairyGUI.UIPackage.CreateObject("UIPackage_Main", "ProgressBar_MonsterHPUnlock");
        }

        public UI_ProgressBar_MonsterHPUnlock()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            this.m_Track = (UI_Component_Track)this.GetChildAt(1);
            this.m_Arrow = (FairyGUI.GButton)this.GetChildAt(2);
            this.m_Marker = (UI_Component_ProgressPoint)this.GetChildAt(6);

            this.OnCreate();
        }

        private void OnCreate()
        {
            var titleObject = this.GetChild("title");
            if (titleObject != null) titleObject.visible = false;
        }

        #region API
        public void InitProgressPoint(float lastUnlockProgress, float currentUnlockProgress, bool hasUnlockedDifficultyLevel)
        {
            this.m_Track.InitProgressPoint(lastUnlockProgress, currentUnlockProgress, hasUnlockedDifficultyLevel, this.m_Arrow);
            // Set after the track call, so the arrow ends with this title; invariant culture keeps
            // 0.5 as "0.5" on any locale.
            this.m_Arrow.title = lastUnlockProgress.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
