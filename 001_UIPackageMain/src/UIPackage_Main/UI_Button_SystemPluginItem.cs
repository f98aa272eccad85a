/*
 * Shows one system plugin as a button: UpdateUI stores the plugin in Data and sets the title to
 * its localized show name, falling back to the setting's own name. State and odd/even controllers
 * are bound at indexes 1 and 2.
 */
using FairyGUI;
using FairyGUI.Utils;
using SystemPluginSystem;
using UnityEngine;

namespace UIPackage_Main
{
    public class UI_Button_SystemPluginItem : GButton
    {

        public Controller m_Controller_State;
        public Controller m_Controller_OddEven;
        public const string URL = "ui://oky0ubd1z2mkid";

        public static UI_Button_SystemPluginItem CreateInstance()
        {
            return (UI_Button_SystemPluginItem) UIPackage.CreateObject("UIPackage_Main", "Button_SystemPluginItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_State = GetControllerAt(1);
            m_Controller_OddEven = GetControllerAt(2);
            OnCreate();
        }

        void OnCreate()
        {
            
        }

        public SystemPlugin Data { get; private set; }

        public void UpdateUI(SystemPlugin systemPlugin)
        {
            Data = systemPlugin;
            
            DataSystem.TextSetting textSetting = null;
            // When LanguageSetting is null the lookup is skipped and textSetting stays null; a
            // missing key also leaves it null, and both cases, like an empty show name, fall back
            // to the raw setting name below.
            Main.Game.LanguageSetting?.Texts_SystemPlugin.TryGetValue(Data.Setting.SettingName, out textSetting);
            title = !string.IsNullOrEmpty(textSetting?.ShowName) ? textSetting.ShowName : Data.Setting.SettingName;
        }
    }
}
