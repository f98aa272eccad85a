using EquipmentSystem;
using FairyGUI;
using FairyGUI.Utils;
using Fields;
using UISystem;

namespace UIPackage_Main
{
    /// <summary>
    /// One piece of equipment in the backpack list: its icon, name and remaining lifetime.
    /// </summary>
    public class UI_Button_BackpackItem : GButton
    {
        public GTextField m_label_lifetime;
        public const string URL = "ui://oky0ubd1ucls16";

        /// <summary>
        /// The equipment shown; null for an empty item.
        /// </summary>
        public Equipment Data { get; private set; }

        public static UI_Button_BackpackItem CreateInstance()
        {
            return (UI_Button_BackpackItem)UIPackage.CreateObject("UIPackage_Main", "Button_BackpackItem");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_label_lifetime = (GTextField)GetChildAt(3);
        }

        public void UpdateUI(Equipment equipment)
        {
            Data = equipment;
            if (equipment?.Setting == null)
            {
                title = icon = "";
                m_label_lifetime.visible = false;
                return;
            }
            string settingName = equipment.Setting.SettingName;
            DataSystem.TextSetting textSetting = null;
            Main.Game.LanguageSetting?.Texts_Equipment.TryGetValue(settingName, out textSetting);
            title = textSetting?.ShowName ?? settingName;
            // Equipment without its own icon in the main package shows the shared one, as the
            // building panel's slots do.
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + '/'
                 + (FairyGUIExt.IsResourceExist(UIManager.PackageName_Main, settingName) ? settingName : UIManager.FallbackEquipmentIcon);
            var context = equipment.Context;
            m_label_lifetime.visible = !context.GetValue(F_Equipment.Equipment_IsPermanent).AsBool();
            m_label_lifetime.text = context.GetValue(F_Equipment.Equipment_LifeTime).ToString("N0");
        }
    }
}
