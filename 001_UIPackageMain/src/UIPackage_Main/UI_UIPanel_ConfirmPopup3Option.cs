/*
 * A three-choice popup that Show adds to GRoot, with an optional close button. The title and each
 * button label are looked up by key in the UI language texts, and the key itself is shown when no
 * entry exists. Each button runs the callback stored for it by the latest Show, then removes the
 * popup from GRoot. Unlike the other popups, the close button is the first child bound.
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

    public class UI_UIPanel_ConfirmPopup3Option : GLabel
    {
        public GButton m_Button_Close;
        public GButton m_Button_1;
        public GButton m_Button_2;
        public GButton m_Button_3;
        public const string URL = "ui://oky0ubd1cfhb9p5";

        public static UI_UIPanel_ConfirmPopup3Option CreateInstance()
        {
            return (UI_UIPanel_ConfirmPopup3Option)UIPackage.CreateObject("UIPackage_Main", "UIPanel_ConfirmPopup3Option");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            // Here the close button sits at child index 1 and the choice buttons at 2 to 4, a
            // different layout order from the one- and two-option popups.
            m_Button_Close = (GButton)GetChildAt(1);
            m_Button_1 = (GButton)GetChildAt(2);
            m_Button_2 = (GButton)GetChildAt(3);
            m_Button_3 = (GButton)GetChildAt(4);

            OnCreate();
        }

        void OnCreate()
        {
            // Handlers are added once at creation. The actions they call are swapped by each Show.
            m_Button_1.onClick.Add(OnClickBtn1);
            m_Button_2.onClick.Add(OnClickBtn2);
            m_Button_3.onClick.Add(OnClickBtn3);
            m_Button_Close.onClick.Add(OnClickClose);
        }

        System.Action _action1;
        System.Action _action2;
        System.Action _action3;
        System.Action _closeAction;

        void OnClickBtn1()
        {
            // The popup closes after the callback, whether or not an action was given.
            _action1?.Invoke();

            // 关闭.
            GRoot.inst.RemoveChild(this);
        }

        void OnClickBtn2()
        {
            _action2?.Invoke();

            // 关闭.
            GRoot.inst.RemoveChild(this);

        }

        void OnClickBtn3()
        {
            _action3?.Invoke();

            // 关闭.
            GRoot.inst.RemoveChild(this);
        }

        void OnClickClose()
        {
            _closeAction?.Invoke();

            // 关闭.
            GRoot.inst.RemoveChild(this);
        }

        public void Show(string panelTitleKey, 
            string btnTitleKey1, string btnTitleKey2, string btnTitleKey3,
            System.Action action1, System.Action action2, System.Action action3,
            System.Action closeAction = null, bool closeBtnVisible = false)
        {
            // All four lookups are independent. For any key without a language entry, the key
            // string is shown unchanged.
            TextSetting textSetting_title = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(panelTitleKey, out textSetting_title);
            TextSetting textSetting_btn1 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey1, out textSetting_btn1);
            TextSetting textSetting_btn2 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey2, out textSetting_btn2);
            TextSetting textSetting_btn3 = null;
            Main.Game.LanguageSetting?.Texts_UI.TryGetValue(btnTitleKey3, out textSetting_btn3);

            title = textSetting_title?.ShowName ?? panelTitleKey;
            m_Button_1.title = textSetting_btn1?.ShowName ?? btnTitleKey1;
            m_Button_2.title = textSetting_btn2?.ShowName ?? btnTitleKey2;
            m_Button_3.title = textSetting_btn3?.ShowName ?? btnTitleKey3;

            _action1 = action1;
            _action2 = action2;
            _action3 = action3;
            _closeAction = closeAction;
            // The close button stays hidden unless closeBtnVisible is true.
            m_Button_Close.visible = closeBtnVisible;
            // Show re-adds the popup to GRoot each time it is called.
            GRoot.inst.AddChild(this);
        }

    }
}
