/*
 * Wraps the start-battle button and keeps a reference to its controller at index 1, looked up once
 * the base class has constructed the component.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_StartBattle : GButton
    {
        public Controller m_Controller_HasDrawnCard;
        public const string URL = "ui://oky0ubd1lv1tg";

        public static UI_Button_StartBattle CreateInstance()
        {
            return (UI_Button_StartBattle) UIPackage.CreateObject("UIPackage_Main", "Button_StartBattle");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_HasDrawnCard = GetControllerAt(1);
        }
    }
}
