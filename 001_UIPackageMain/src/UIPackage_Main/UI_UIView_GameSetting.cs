/*
 * Runs the settings window: it binds the FairyGUI children and seeds each control from the saved
 * metadata in SaveCenter. It then routes control changes through properties that write back to
 * that metadata and apply the change at once. Display mode labels are built once for each language
 * and swapped when the language changes. Resolution and display-mode changes share a single path.
 * From the UI, that path applies the new mode and opens a 15-second keep-or-revert popup. At
 * startup it applies the saved values directly. The Close, Main Menu and Restart buttons hide the
 * window and hand control back to the main menu or the game.
 */
using FairyGUI;
using FairyGUI.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIView_GameSetting : GComponent
    {
        public GButton m_Button_Close;
        public GComboBox m_ComboBox_Resolution;
        public GComboBox m_ComboBox_DisplayMode;
        public GComboBox m_ComboBox_Language;
        public GSlider m_Slider_Volume_BGM;
        public GSlider m_Slider_Volume_SFX;
        public GButton m_Button_BoundaryMovement;
        public GButton m_Btn_Shortcut;
        public GButton m_Btn_MainMenu;
        public GButton m_Btn_Restart;
        public UI_Panel_Shortcut m_Panel_Shortcut;
        public const string URL = "ui://oky0ubd1mnw783";

        /// <summary>
        /// Labels in "WIDTHxHEIGHT" form. They serve as both items and values of the resolution
        /// combo box, and TrySetResolution and SetResolution parse them back.
        /// </summary>
        private string[] resolutionLabels;
        /// <summary>
        /// Maps a language setting name to the display mode labels in that language, in the same
        /// order as displayModeArray.
        /// </summary>
        private Dictionary<string, string[]> languageKey_DisplayModeArray_Dict;

        /// <summary>
        /// The order sets the meaning: index 0 is windowed and index 1 is full screen, matching
        /// Convert.ToInt32 of the full-screen flag used on the combo box's selectedIndex.
        /// </summary>
        private static readonly string[] displayModeArray = new string[] { "窗口", "全屏" };
        public static UI_UIView_GameSetting CreateInstance()
        {
            return (UI_UIView_GameSetting)UIPackage.CreateObject("UIPackage_Main", "UIView_GameSetting");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            // Children are bound by position in the component, so reordering children in the UI
            // package breaks these casts.
            m_Button_Close = (GButton)GetChildAt(1);
            m_ComboBox_Resolution = (GComboBox)GetChildAt(8);
            m_ComboBox_DisplayMode = (GComboBox)GetChildAt(9);
            m_ComboBox_Language = (GComboBox)GetChildAt(10);
            m_Slider_Volume_BGM = (GSlider)GetChildAt(11);
            m_Slider_Volume_SFX = (GSlider)GetChildAt(12);
            m_Button_BoundaryMovement = (GButton)GetChildAt(13);
            m_Btn_Shortcut = (GButton)GetChildAt(14);
            m_Btn_MainMenu = (GButton)GetChildAt(15);
            m_Btn_Restart = (GButton)GetChildAt(16);
            m_Panel_Shortcut = (UI_Panel_Shortcut)GetChildAt(17);

            // OnCreate reads the fields bound above, so it must run after them.
            this.OnCreate();
        }

        private void OnCreate()
        {
            GRoot.inst.AddChild(this);

            // default hide.
            this.Center();
            this.visible = false;

            this.fairyBatching = true;

            m_Button_Close.onClick.Add(OnClicked_Btn_Close);
            m_Btn_Shortcut.onClick.Add(OnClicked_Btn_Shortcut);
            m_Btn_MainMenu.onClick.Add(OnClicked_Btn_MainMenu);
            m_Btn_Restart.onClick.Add(OnClicked_Btn_Restart);

            languageKey_DisplayModeArray_Dict = new Dictionary<string, string[]>();
            // For each language, each base label is translated through that language's UI texts.
            foreach (DataSystem.LanguageSetting setting in Utility.DataSystem.SettingCenter.GetSettings<DataSystem.LanguageSetting>())
            {
                string[] displayModeArray_Language = displayModeArray.Select(
                    displayMode => setting.GetShowNameFromTexts_UI(displayMode)).ToArray();
                languageKey_DisplayModeArray_Dict.GetOrNew(setting.SettingName, () => displayModeArray_Language);
            }

            // Labels must be present before selectedIndex is set below.
            ChangeDisplayModeArray(this.CurrentLanguage);
            m_ComboBox_DisplayMode.onChanged.Add(OnResolutionChanged);
            m_ComboBox_DisplayMode.selectedIndex = Convert.ToInt32(this.CurrentIsFullScreen);

            var languageSettings = Utility.DataSystem.SettingCenter.GetSettings<DataSystem.LanguageSetting>();
            m_ComboBox_Language.items = languageSettings.Select(setting => setting.ShowName).ToArray();
            m_ComboBox_Language.values = languageSettings.Select(setting => setting.SettingName).ToArray();
            m_ComboBox_Language.onChanged.Add(OnLanguageChanged);
            m_ComboBox_Language.value = this.CurrentLanguage;

            // The resolution list must be built before TrySetResolution, which picks from it. The
            // handler is attached afterwards, so the startup apply goes straight through without
            // the revert popup.
            this.RefreshResolution();
            this.TrySetResolution(this.CurrentResolution, this.CurrentIsFullScreen);
            m_ComboBox_Resolution.onChanged.Add(OnResolutionChanged);

            // The sliders are seeded before their handlers are attached.
            m_Slider_Volume_BGM.value = this.CurrentVolume_BGM;
            m_Slider_Volume_SFX.value = this.CurrentVolume_SFX;
            m_Slider_Volume_BGM.onChanged.Add(OnVolume_BGM_Changed);
            m_Slider_Volume_SFX.onChanged.Add(OnVolume_SFX_Changed);

            m_Button_BoundaryMovement.onChanged.Add(OnBoundaryMovementChanged);
            m_Button_BoundaryMovement.selected = this.CurrentBoundaryMovement;
        }

        private string CurrentResolution
        {
            get => SaveCenter.MetaData.resolution;
            // Saves only when the value actually changes. This makes restoring an unchanged
            // original in SetResolution's revert path a no-op write.
            set
            {
                if (SaveCenter.MetaData.resolution != value)
                {
                    SaveCenter.MetaData.resolution = value;
                    SaveCenter.SaveMetaData();
                }
            }
        }

        /// <summary>
        /// The getter has a side effect: every read resets the cursor lock, confined in windowed mode
        /// and free in full screen.
        /// </summary>
        private bool CurrentIsFullScreen
        {
            get
            {
                Cursor.lockState = SaveCenter.MetaData.fullScreen ? CursorLockMode.None : CursorLockMode.Confined;
                return SaveCenter.MetaData.fullScreen;
            }
            set
            {
                if (SaveCenter.MetaData.fullScreen != value)
                {
                    SaveCenter.MetaData.fullScreen = value;
                    SaveCenter.SaveMetaData();
                }

                Cursor.lockState = SaveCenter.MetaData.fullScreen ? CursorLockMode.None : CursorLockMode.Confined;
            }
        }

        private string CurrentLanguage
        {
            get => SaveCenter.MetaData.LanguageKey;
            // Always saves. It also swaps the display mode labels and re-texts the whole GUI for
            // the new language.
            set
            {
                SaveCenter.MetaData.LanguageKey = value;
                SaveCenter.SaveMetaData();
                this.ChangeDisplayModeArray(value);
                UISystem.UIManager.Inst.ChangeGUIText(value);
            }
        }

        private float CurrentVolume_BGM
        {
            get => SaveCenter.MetaData.volume_bgm;
            set
            {
                // The chained assignment applies the volume to the music source and stores it in
                // the metadata in one step.
                Main.AudioSource.volume = SaveCenter.MetaData.volume_bgm = value;
                SaveCenter.SaveMetaData();
            }
        }

        private float CurrentVolume_SFX
        {
            get => SaveCenter.MetaData.volume_sfx;
            set
            {
                SaveCenter.MetaData.volume_sfx = value;
                // The UI sound volume is half the stored value; for example, a slider at 0.8 gives
                // a soundVolume of 0.4.
                GRoot.inst.soundVolume = value / 2;
                SaveCenter.SaveMetaData();
            }
        }

        private bool CurrentBoundaryMovement
        {
            get => SaveCenter.MetaData.boundaryMovement;
            set
            {
                SaveCenter.MetaData.boundaryMovement = value;
                SaveCenter.SaveMetaData();
            }
        }

        public void Init()
        {

        }

        private void ChangeDisplayModeArray(string languageKey)
        {
            // An unknown language key leaves the current labels in place.
            if (this.languageKey_DisplayModeArray_Dict.TryGetValue(languageKey, out string[] displayModeArray_Language))
            {
                m_ComboBox_DisplayMode.items = displayModeArray_Language;
            }
        }

        public void OnEnter()
        {
            UISystem.UIManager.Inst.PlaySound_ButtonDown(1);
            // Adding it again places the window above the other GRoot children before it is shown.
            GRoot.inst.AddChild(this);
            this.visible = true;
            this.Center();

            // Edge scrolling is turned off while the window is open and turned back on in OnExit
            // and OnClicked_Btn_Close.
            Main.Game.GameCamera.enableBoundaryMovement = false;
        }

        public void OnExit()
        {
            this.visible = false;
            UISystem.UIManager.Inst.PlaySound_ButtonUp(1);

            Main.Game.GameCamera.enableBoundaryMovement = true;
        }

        /// <summary>
        /// Both the resolution and display mode combo boxes trigger this. It reads both controls,
        /// so a change to either applies the pair together; selectedIndex 1 becomes true (full
        /// screen).
        /// </summary>
        private void OnResolutionChanged(EventContext context)
        {
            this.SetResolution(m_ComboBox_Resolution.value, Convert.ToBoolean(m_ComboBox_DisplayMode.selectedIndex));
        }

        private void RefreshResolution()
        {
            // The list is rebuilt only when it is missing or its length differs from the count
            // Screen.resolutions reports.
            if (this.resolutionLabels == null || this.resolutionLabels.Length != Screen.resolutions.Length)
            {
                // Only modes of at most 1920 by 1080 are offered; for example, 2560x1440 is
                // dropped and 1280x720 becomes "1280x720".
                this.resolutionLabels = Screen.resolutions.Where(r => r.width <= 1920 && r.height <= 1080).Select(r => $"{r.width}x{r.height}").ToArray();
                m_ComboBox_Resolution.items = this.resolutionLabels;
                m_ComboBox_Resolution.values = this.resolutionLabels;
            }
        }

        private void TrySetResolution(string resolution, bool isFullScreen)
        {
            if(this.resolutionLabels != null)
            {
                // If the saved resolution is not offered, the last label is used instead. With an
                // empty list, LastOrDefault gives null and SetResolution returns without doing
                // anything.
                SetResolution(this.resolutionLabels.Contains(resolution) ? resolution : this.resolutionLabels.LastOrDefault(), isFullScreen, false);
            }
        }

        private void SetResolution(string resolution,  bool isFullScreen, bool canRevert = true)
        {
            if (string.IsNullOrEmpty(resolution))
            {
                return;
            }

            // For example, "1280x720" splits into "1280" and "720". Any string that does not split
            // into exactly two parts is ignored.
            string[] resolutionSplit = resolution.Split('x');
            if (resolutionSplit.Length == 2)
            {
                // With canRevert, the mode is applied right away but saved only if the player
                // confirms. With canRevert false, the mode is saved and the combo boxes are synced
                // before it is applied.
                if (canRevert)
                {
                    // The current saved values are captured before the change so that revert can
                    // restore them. Reading CurrentIsFullScreen also resets the cursor lock.
                    string resolutionStringOriginal =  this.CurrentResolution;
                    bool fullScreenOriginal = this.CurrentIsFullScreen;

                    int width = Convert.ToInt32(resolutionSplit[0]);
                    int height = Convert.ToInt32(resolutionSplit[1]);
                    Screen.SetResolution(width, height, isFullScreen);
                    // Counts from 15 down to 0 over 15 seconds and writes the rounded value into
                    // the popup's "count" variable. When the countdown ends, the popup is hidden
                    // and the original mode is restored without another prompt.
                    GTweener tweener = GTween.To(15, 0, 15f).OnUpdate((gTweener) => {
                        UISystem.UIManager.Inst.UIPanelConfirmPopup2Option.GetTextField().SetVar("count", $"{gTweener.value.x:N0}").FlushVars();
                    }).OnComplete(() => {
                        UISystem.UIManager.Inst.HideConfirmPopup2Option();
                        this.SetResolution(resolutionStringOriginal, fullScreenOriginal, false);
                    });
                    // The first callback keeps the change and the second reverts it. Each one
                    // kills the tween first, with Kill(false), so that its completion revert does
                    // not fire as well.
                    UISystem.UIManager.Inst.ShowConfirmPopup2Option("{count=15}秒后还原", "保留更改", "还原", () => {
                        tweener.Kill(false);
                        UISystem.UIManager.Inst.HideConfirmPopup2Option();
                        // Only now are the new resolution and mode persisted, and the combo boxes
                        // brought into line with what was confirmed.
                        this.CurrentResolution = resolution;
                        this.CurrentIsFullScreen = isFullScreen;
                        m_ComboBox_Resolution.value = resolution;
                        m_ComboBox_DisplayMode.selectedIndex = Convert.ToInt32(isFullScreen);
                    },
                    () => {
                        tweener.Kill(false);
                        UISystem.UIManager.Inst.HideConfirmPopup2Option();
                        // Passing false means the restore applies immediately and cannot open
                        // another popup.
                        this.SetResolution(resolutionStringOriginal, fullScreenOriginal, false);
                    }, null, false);
                }
                else
                {
                    this.CurrentResolution = resolution;
                    this.CurrentIsFullScreen = isFullScreen;
                    m_ComboBox_Resolution.value = resolution;
                    m_ComboBox_DisplayMode.selectedIndex = Convert.ToInt32(isFullScreen);

                    int width = Convert.ToInt32(resolutionSplit[0]);
                    int height = Convert.ToInt32(resolutionSplit[1]);
                    Screen.SetResolution(width, height, isFullScreen);
                }
            }
        }

        private void OnLanguageChanged(EventContext context)
        {
            this.CurrentLanguage = m_ComboBox_Language.value;
        }

        private void OnVolume_BGM_Changed(EventContext context)
        {
            this.CurrentVolume_BGM = (float)m_Slider_Volume_BGM.value;
        }

        private void OnVolume_SFX_Changed(EventContext context)
        {
            this.CurrentVolume_SFX= (float)m_Slider_Volume_SFX.value;
        }

        private void OnBoundaryMovementChanged(EventContext context)
        {
            this.CurrentBoundaryMovement = m_Button_BoundaryMovement.selected;
        }

        private void OnClicked_Btn_Shortcut()
        {
            m_Panel_Shortcut.Show();
        }

        /// <summary>
        /// Restores the main menu group and the Restart button hidden by the main menu's settings
        /// handler, then abandons the current game.
        /// </summary>
        private void OnClicked_Btn_MainMenu()
        {
            this.visible = false;

            m_Btn_Restart.visible = true;
            UISystem.UIManager.Inst.UIView_MainMenu.m_Group.visible = true;
            Main.Game.GameGiveUp();
        }

        private void OnClicked_Btn_Restart()
        {
            this.visible = false;

            m_Btn_Restart.visible = true;
            UISystem.UIManager.Inst.UIView_MainMenu.m_Group.visible = true;

            // The game restarts directly only when there is no unlock progress. Otherwise the main
            // state machine is sent the GameWin signal.
            if (!StatisticsManager.HasUnlockProgress)
            {
                Main.Game.GameRestart();
            }
            else
            {
                Main.FSMAgent.SendSignal(FSM_Main.Signals.GameWin);
            }
        }

        private void OnClicked_Btn_Close()
        {
            this.visible = false;

            m_Btn_Restart.visible = true;
            UISystem.UIManager.Inst.UIView_MainMenu.m_Group.visible = true;
            // Re-enables the shortcuts and edge scrolling that the main menu turns off in its
            // OnEnter.
            ShortcutManager.Inst.enableShortcut = true;
            Main.Game.GameCamera.enableBoundaryMovement = true;
        }
    }
}
