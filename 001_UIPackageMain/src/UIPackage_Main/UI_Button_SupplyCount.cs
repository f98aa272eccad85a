/*
 * Wraps a supply-count button, binding the images at child indexes 0 and 2 and three transitions,
 * then marking the button selected as soon as construction ends, so each new instance starts in
 * its selected state.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_SupplyCount : GButton
    {
        public GImage m_img_Left;
        public GImage m_img_Right;
        public Transition m_Transition_Show;
        public Transition m_Transition_TearOff;
        public Transition m_Transition_TearOffThenShow;
        public const string URL = "ui://oky0ubd1ttxghl";

        public static UI_Button_SupplyCount CreateInstance()
        {
            return (UI_Button_SupplyCount) UIPackage.CreateObject("UIPackage_Main", "Button_SupplyCount");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_img_Left = (GImage)GetChildAt(0);
            m_img_Right = (GImage)GetChildAt(2);
            m_Transition_Show = GetTransitionAt(0);
            m_Transition_TearOff = GetTransitionAt(1);
            m_Transition_TearOffThenShow = GetTransitionAt(2);
            // Runs after the bindings, so OnCreate sees every field already filled.
            OnCreate();
        }

        void OnCreate()
        {
            selected = true;
        }
    }
}
