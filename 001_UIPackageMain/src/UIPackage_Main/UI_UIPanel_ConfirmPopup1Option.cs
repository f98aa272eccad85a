/*
 * A one-button popup that Show adds to GRoot. The title and button text are looked up by key in
 * the UI language texts, and the key itself is shown when no entry is found. Pressing either
 * button runs its stored callback, then removes the popup from GRoot.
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

    public class UI_UIPanel_ConfirmPopup1Option : GLabel
    {
        public GButton m_Button_1;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1o0kv9v0";

        public static UI_UIPanel_ConfirmPopup1Option CreateInstance()
        {
            return (UI_UIPanel_ConfirmPopup1Option)UIPackage.CreateObject("UIPackage_Main", "UIPanel_ConfirmPopup1Option");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            m_Button_1 = (GButton)GetChildAt(1);
            // The close button is child 3. Child 2 is not bound.
            m_Button_Close = (GButton)GetChildAt(3);

            OnCreate();
        }

        void OnCreate()
        {
            m_Button_1.onClick.Add(OnClickBtn1);
            m_Button_Close.onClick.Add(OnClickClose);
        }

        System.Action _action1;
        System.Action _closeAction;

        void OnClickBtn1()
        {
            _action1?.Invoke();

            // The callback runs before removal, so it still sees the popup attached.
            GRoot.inst.RemoveChild(this);
        }

        void OnClickClose()
        {
            _closeAction?.Invoke();

            GRoot.inst.RemoveChild(this);
        }

        public void Show(string panelTitleKey, 
            string btnTitleKey1, System.Action action1, 
            System.Action closeAction = null, bool closeBtnVisible = false)
        {
            TextSetting textSetting_title = null;
            // A missing LanguageSetting leaves the TextSetting null, so the raw key is shown as
            // text.
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(panelTitleKey, out textSetting_title);
            TextSetting textSetting_btn1 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey1, out textSetting_btn1);

            title = textSetting_title?.ShowName ?? panelTitleKey;
            m_Button_1.title = textSetting_btn1?.ShowName ?? btnTitleKey1;

            _action1 = action1;
            // Each Show replaces the stored callbacks. With a null closeAction, closing only
            // removes the popup.
            _closeAction = closeAction;
            m_Button_Close.visible = closeBtnVisible;
            GRoot.inst.AddChild(this);
        }

    }
}
