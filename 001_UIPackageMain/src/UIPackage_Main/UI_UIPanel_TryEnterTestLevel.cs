/*
 * A reusable dialog with three choices. Show looks up the panel title and three button titles in
 * the UI text table and falls back to the raw key when no language setting or entry exists. It
 * also stores one callback per button and an optional close callback. Each button runs its stored
 * callback, if any, and then hides the dialog. Callbacks stay stored after hiding until the next
 * Show replaces them.
 */
using DataSystem;
using FairyGUI;
using static FSM_Main;
using UnityEngine;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_TryEnterTestLevel : GLabel
    {
        public GButton m_Button_Close;
        public GButton m_Button_1;
        public GButton m_Button_2;
        public GButton m_Button_3;
        public const string URL = "ui://oky0ubd1lmya9pl";

        public static UI_UIPanel_TryEnterTestLevel CreateInstance()
        {
            return (UI_UIPanel_TryEnterTestLevel)UIPackage.CreateObject("UIPackage_Main", "UIPanel_TryEnterTestLevel");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Button_Close = (GButton)GetChildAt(1);
            m_Button_1 = (GButton)GetChildAt(2);
            m_Button_2 = (GButton)GetChildAt(3);
            m_Button_3 = (GButton)GetChildAt(4);
            OnCreate();
        }
    
        private void OnCreate()
        {
            m_Button_1.onClick.Add(OnClickBtn1);
            m_Button_2.onClick.Add(OnClickBtn2);
            m_Button_3.onClick.Add(OnClickBtn3);
            m_Button_Close.onClick.Add(OnClickClose);
        }

        /// <summary>
        /// Set by Show; a null callback makes its button only hide the dialog.
        /// </summary>
        private System.Action _action1;
        private System.Action _action2;
        private System.Action _action3;
        private System.Action _closeAction;

        private void OnClickBtn1()
        {
            // The callback runs before Hide, so a callback that calls Show again is hidden
            // straight away by this Hide.
            _action1?.Invoke();
            Hide();
        }
        
        private void OnClickBtn2()
        {
            _action2?.Invoke();
            Hide();
        }

        private void OnClickBtn3()
        {
            _action3?.Invoke();
            Hide();
        }

        private void OnClickClose()
        {
            _closeAction?.Invoke();
            Hide();
        }

        public void Show(string panelTitleKey, string btnTitleKey1, string btnTitleKey2, string btnTitleKey3,
            System.Action action1, System.Action action2, System.Action action3, System.Action closeAction = null, 
            bool closeBtnVisible = false)
        {
            TextSetting settingPanel = null;
            // When the key is missing, TryGetValue leaves the out value null; when LanguageSetting
            // is null the lookup is skipped; in both cases the title below falls back to the key
            // itself.
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(panelTitleKey, out settingPanel);
            TextSetting settingBtn1 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey1, out settingBtn1);
            TextSetting settingBtn2 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey2, out settingBtn2);
            TextSetting settingBtn3 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey3, out settingBtn3);
            title = settingPanel?.ShowName ?? panelTitleKey;
            m_Button_1.title = settingBtn1?.ShowName ?? btnTitleKey1;
            m_Button_2.title = settingBtn2?.ShowName ?? btnTitleKey2;
            m_Button_3.title = settingBtn3?.ShowName ?? btnTitleKey3;
            _action1 = action1;
            _action2 = action2;
            _action3 = action3;
            _closeAction = closeAction;
            // The close button is hidden unless requested, while closeAction is stored either way.
            m_Button_Close.visible = closeBtnVisible;
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }
    }
}
