/*
 * A label showing the current game mode's localized name, with arrow buttons that step the mode
 * index. A step only applies when the target index is reported unlocked. A mode change resets
 * difficulty to 0, deletes the saved game and refreshes both this title and the parent main menu.
 * The difficulty handler steps the difficulty index within unlocked levels below the
 * ultimate-challenge level.
 */
using DataSystem;
using FairyGUI;
using JetBrains.Annotations;
using UISystem;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_GameMode : GLabel
    {
        public GButton m_Btn_LeftArrow;
        public GButton m_Btn_RightArrow;
        public const string URL = "ui://oky0ubd1kks19w1";

        public static UI_UIPanel_GameMode CreateInstance()
        {
            return (UI_UIPanel_GameMode)UIPackage.CreateObject("UIPackage_Main", "UIPanel_GameMode");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Btn_LeftArrow = (FairyGUI.GButton)GetChildAt(1);
            m_Btn_RightArrow = (FairyGUI.GButton)GetChildAt(2);

            OnCreate();
        }

        private void OnCreate()
        {
            m_Btn_LeftArrow.onClick.Add(context => OnBtnClicked_Mode(context, false));
            m_Btn_RightArrow.onClick.Add(context => OnBtnClicked_Mode(context, true));

            this.Refresh();
        }

        private UI_UIView_MainMenu _uiViewMainMenu => this.parent as UI_UIView_MainMenu;

        private void OnBtnClicked_Mode(EventContext context, bool isAdd)
        {
            // Stops the click from bubbling up to the label and its parents.
            context?.StopPropagation();
            int newIndex = Main.Game.Data.GameModeIndex + (isAdd ? +1 : -1);
            // The unlock check is the only bound on the index. For example, stepping left from 0
            // asks about -1 and applies only if that is reported unlocked.
            if (StatisticsManager.Get_PerGameMode_unlock(newIndex))
            {
                Main.Game.Data.GameModeIndex = newIndex;
                Main.Game.Data.DifficultyIndex = 0;
                SaveCenter.Delete_SaveGame();
                this.Refresh();

                _uiViewMainMenu?.Refresh();
            }
        }

        private void OnBtnClicked_Difficulty(EventContext context, bool isAdd)
        {
            context?.StopPropagation();
            int newIndex = Main.Game.Data.DifficultyIndex + (isAdd ? +1 : -1);
            // The ultimate-challenge level and anything above it are never reached through this
            // step. For example, with that level at 3, the highest index reachable here is 2.
            if (newIndex >= Main.Game.GameSetting.DifficultyLevel_UltimateChallenge)
                return;
            if (StatisticsManager.Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, newIndex, out var statisticsPerDifficulty)
                && statisticsPerDifficulty.unlock)
            {
                Main.Game.Data.DifficultyIndex = Main.Game.Data.DifficultyIndex + (isAdd ? +1 : -1);
                this.Refresh();
            }
        }
        public void Refresh()
        {
            var gameModeSetting = Main.Game.Data.GameModeSetting;
            if (gameModeSetting == null)
                return;
            // Falls back to the raw SettingName when no localized text exists for the mode.
            Main.Game.LanguageSetting.Texts_GameMode.TryGetValue(gameModeSetting.SettingName, out var textSetting_Title);
            this.title = textSetting_Title?.Description ?? gameModeSetting.SettingName;
        }
        [UsedImplicitly]
        public void Show()
        {

        }
        [UsedImplicitly]
        public void Hide()
        {

        }
    }
}
