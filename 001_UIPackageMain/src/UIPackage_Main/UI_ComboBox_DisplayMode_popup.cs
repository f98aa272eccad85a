/*
 * Typed wrapper for a display-mode combo box popup from the main package; ConstructFromXML binds
 * the list at child index 1 once the base component is built.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_ComboBox_DisplayMode_popup : GComponent
    {
        public GList m_list;
        public const string URL = "ui://oky0ubd1s5207b";

        public static UI_ComboBox_DisplayMode_popup CreateInstance()
        {
            return (UI_ComboBox_DisplayMode_popup) UIPackage.CreateObject("UIPackage_Main", "ComboBox_DisplayMode_popup");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_list = (GList)GetChildAt(1);
        }
    }
}
