using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;

namespace UIPackage_Main
{
    /// <summary>
    /// One monster of the level (or of the codex): picture, name and description.
    /// </summary>
    public class UI_MonsterInfo : GLabel
    {
        public GTextField m_TextField_Desc;
        public GImage m_Image_Line;
        public const string URL = "ui://oky0ubd1ucls10";

        public static UI_MonsterInfo CreateInstance()
        {
            return (UI_MonsterInfo)UIPackage.CreateObject("UIPackage_Main", "MonsterInfo");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_TextField_Desc = (GTextField)GetChildAt(3);
            m_Image_Line = (GImage)GetChildAt(4);
        }

        /// <summary>
        /// isLast hides the separator under the last row of a list.
        /// </summary>
        public void Refresh(MonsterSetting monsterSetting, bool isLast)
        {
            m_Image_Line.visible = !isLast;
            if (monsterSetting == null)
                return;
            TextSetting textSetting = null;
            Main.Game.LanguageSetting?.Texts_Monster.TryGetValue(monsterSetting.SettingName, out textSetting);
            title = textSetting?.ShowName ?? monsterSetting.SettingName;
            m_TextField_Desc.text = textSetting?.Description ?? "";
            icon = UIManager.URL_Prefix + UIManager.PackageName_Character + "/" + monsterSetting.SettingName;
        }
    }
}
