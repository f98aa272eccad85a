/*
 * Dialogue entry label that calls CenteredAndFullScreen on creation and hides when its close
 * button is clicked. Hide both clears visibility and sets alpha to 0, so showing it again needs
 * both values restored, not just visible.
 */
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using UnityEngine;
using Utility;
using Utility.UpdateSystem;

namespace UIPackage_Main
{
    public partial class UI_Label_DialogueEntry : GLabel
    {
        public GImage m_img_TipBG;
        public GButton m_Button_Close;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1d158aq";

        public static UI_Label_DialogueEntry CreateInstance()
        {
            return (UI_Label_DialogueEntry)UIPackage.CreateObject("UIPackage_Main", "Label_DialogueEntry");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_img_TipBG = (GImage)GetChildAt(0);
            m_Button_Close = (GButton)GetChildAt(2);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);

            OnCreate();
        }

        private void OnCreate()
        {
            this.CenteredAndFullScreen();

            m_Button_Close.onClick.Add(OnClick_BtnClose);
        }

        private void OnClick_BtnClose()
        {
            Hide();
        }

        public void Hide()
        {
            visible = false;
            alpha = 0;
        }
    }
}
