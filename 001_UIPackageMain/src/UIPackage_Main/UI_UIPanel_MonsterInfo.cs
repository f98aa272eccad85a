/*
 * Lists monster settings for the current level. Refresh chooses the source: the substitute list
 * when enabled, the normal list for the Normal type, otherwise a single setting. The renderer
 * prefers the single setting and else takes the list entry at the row index, so Refresh must run
 * before rows render. Each row also learns whether it is the last one.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
    public class UI_UIPanel_MonsterInfo : GLabel
    {
        public GList m_list;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1ckkq3e";
        private System.Collections.ObjectModel.ReadOnlyCollection<DataSystem.MonsterSetting> MonsterSettings;
        private DataSystem.MonsterSetting monsterSetting;
        
        
        public static UI_UIPanel_MonsterInfo CreateInstance()
        {
            return (UI_UIPanel_MonsterInfo) UIPackage.CreateObject("UIPackage_Main", "UIPanel_MonsterInfo");
        }

        public UI_UIPanel_MonsterInfo()
        {
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_list = (GList)GetChildAt(1);
            m_Button_Close = (GButton)GetChildAt(2);
            OnCreate();
        }

        #region CreateFunctions

        private void OnCreate()
        {
            m_Button_Close.onClick.Add(() => { visible = false; });
            m_list.itemRenderer = ItemRenderer;
        }

        void ItemRenderer(int index, GObject obj)
        {
            if (obj is not UI_MonsterInfo item)
                return;
            
            // The single setting wins when present. The second argument is true only on the last
            // row; for example, with 5 rows it is true at index 4.
            item.Refresh(this.monsterSetting?? MonsterSettings[index], 
                index == m_list.numItems - 1);
        }

        #endregion
        #region PublicFunctions

        public void Refresh()
        {
            DataSystem.LevelSetting levelSetting = Main.Game.Data.LevelSetting;
        
            // When enabled, the substitute list overrides whatever MonsterType says.
            if (levelSetting.EnableMonstersSubstitute)
            {
                MonsterSettings = levelSetting.MonsterSettingsSubstitute;
                monsterSetting = null;
                m_list.numItems = MonsterSettings?.Count?? 0;
                return;
            }
            switch (levelSetting.MonsterType)
            {
                case DataSystem.LevelSetting.MonsterTyps.Normal:
                    MonsterSettings = levelSetting.MonsterSettings;
                    monsterSetting = null;
                    m_list.numItems = MonsterSettings?.Count?? 0; 
                    return;
                // Any type other than Normal shows one row for the single setting, or none when it
                // is null.
                default:
                    MonsterSettings = null;
                    monsterSetting = levelSetting.MonsterSetting;
                    m_list.numItems = monsterSetting == null? 0 : 1; 
                    break;
            }
        }

        #endregion
    }
}
