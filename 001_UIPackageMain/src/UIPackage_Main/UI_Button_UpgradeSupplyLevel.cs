/*
 * Typed wrapper for the button that upgrades the supply level, binding its colour controller at
 * index 1 after the base class has read the component's XML.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_UpgradeSupplyLevel : GButton
    {
        public Controller m_Controller_Color;
        public const string URL = "ui://oky0ubd1kst6x";

        public static UI_Button_UpgradeSupplyLevel CreateInstance()
        {
            return (UI_Button_UpgradeSupplyLevel) UIPackage.CreateObject("UIPackage_Main", "Button_UpgradeSupplyLevel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_Color = GetControllerAt(1);
        }
    }
}
