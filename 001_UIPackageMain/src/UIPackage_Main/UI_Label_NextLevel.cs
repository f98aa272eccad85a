using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    /// <summary>
    /// Top-bar label: the next level's number, the battle time, or a test/elite level tag.
    /// </summary>
    public class UI_Label_NextLevel : GLabel
    {
        /// <summary>
        /// Page indices of m_Controller_LevelOrTime, in the package's page order.
        /// </summary>
        public enum Modes
        {
            Level,
            Time,
            Level_Test,
            Level_Elite,
        }

        public Controller m_Controller_LevelOrTime;
        public GTextField m_TextField_Level;
        public GTextField m_TextField_BattleTime;
        public const string URL = "ui://oky0ubd1ucls12";

        public static UI_Label_NextLevel CreateInstance()
        {
            return (UI_Label_NextLevel)UIPackage.CreateObject("UIPackage_Main", "Label_NextLevel");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_LevelOrTime = GetControllerAt(0);
            m_TextField_Level = (GTextField)GetChildAt(0);
            m_TextField_BattleTime = (GTextField)GetChildAt(1);
        }
    }
}
