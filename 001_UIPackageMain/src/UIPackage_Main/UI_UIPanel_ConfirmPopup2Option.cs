/*
 * A yes/no popup that Show adds to GRoot, with an optional close button. The title and both button
 * labels are looked up by key in the UI language texts, and the key is shown when a lookup fails.
 * Each of the three buttons runs its own stored callback, then removes the popup. Hide removes the
 * popup without running any callback.
 */
namespace UIPackage_Main
{
    using System;
    using UnityEngine;

    using FairyGUI;
    using UISystem;
    using Fields;
    using DataSystem;
    using static Fields.F_Game;

    public class UI_UIPanel_ConfirmPopup2Option : GLabel
    {
        public GButton m_Button_Yes;
        public GButton m_Button_No;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1ckkq3f";

        public static UI_UIPanel_ConfirmPopup2Option CreateInstance()
        {
            return (UI_UIPanel_ConfirmPopup2Option)UIPackage.CreateObject("UIPackage_Main", "UIPanel_ConfirmPopup2Option");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            m_Button_Yes = (GButton)GetChildAt(1);
            m_Button_No = (GButton)GetChildAt(2);
            // The close button is child 4. Child 3 is not bound.
            m_Button_Close = (GButton)GetChildAt(4);

            OnCreate();
        }

        void OnCreate()
        {
            m_Button_Yes.onClick.Add(OnClickYes);
            m_Button_No.onClick.Add(OnClickNo);
            m_Button_Close.onClick.Add(OnClickClose);
        }

        System.Action _yesAction;
        System.Action _noAction;
        System.Action _closeAction;

        void OnClickYes()
        {
            // A null action is skipped, but the popup is still removed.
            _yesAction?.Invoke();

            GRoot.inst.RemoveChild(this);
        }

        void OnClickNo()
        {
            _noAction?.Invoke();

            GRoot.inst.RemoveChild(this);
        }

        void OnClickClose()
        {
            _closeAction?.Invoke();

            GRoot.inst.RemoveChild(this);
        }

        public void Show(string panelTitleKey, 
            string yesBtnTitleKey, string noBtnTitleKey, 
            System.Action yesAction, System.Action noAction,
            System.Action closeAction = null, bool closeBtnVisible = false)
        {
            TextSetting textSetting_title = null;
            // Each lookup uses its own out variable, so a key that is not found falls back on its
            // own without affecting the other labels.
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(panelTitleKey, out textSetting_title);
            TextSetting textSetting_btn1 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(yesBtnTitleKey, out textSetting_btn1);
            TextSetting textSetting_btn2 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(noBtnTitleKey, out textSetting_btn2);

            title = textSetting_title?.ShowName ?? panelTitleKey;
            m_Button_Yes.title = textSetting_btn1?.ShowName ?? yesBtnTitleKey;
            m_Button_No.title = textSetting_btn2?.ShowName ?? noBtnTitleKey;

            _yesAction = yesAction;
            _noAction = noAction;
            // The callbacks from the previous Show are overwritten here. Callbacks left null make
            // their buttons only close the popup.
            _closeAction = closeAction;
            m_Button_Close.visible = closeBtnVisible;
            GRoot.inst.AddChild(this);
        }

        /// <summary>
        /// Removes the popup without invoking the yes, no or close callbacks.
        /// </summary>
        public void Hide()
        {
            GRoot.inst.RemoveChild(this);
        }

        /// <summary>
        /// Sets the given text directly as the title, with no language lookup, unlike Show, which
        /// treats its title argument as a key.
        /// </summary>
        public void Update(string panelTitle)
        {
            title = panelTitle;
        }

    }
}
