/*
 * Shows the current level's icon and the icons of up to ten queued levels. Icon paths are built
 * from each level's setting name and cached per name in a dictionary created on first use. Nothing
 * refreshes on its own; the owner must call Update.
 */
using System.Collections.Generic;
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using JetBrains.Annotations;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_NextTenLevelType : GComponent
    {
        public GList m_list;
        public UI_Item_LevelType m_CurrentItem_LevelType;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1lrge7q";
        
        private Dictionary<string, string> levelName_LevelIcon_Dict;

        public static UI_UIPanel_NextTenLevelType CreateInstance()
        {
            return (UI_UIPanel_NextTenLevelType) UIPackage.CreateObject("UIPackage_Main", "UIPanel_NextTenLevelType");
        }

        public UI_UIPanel_NextTenLevelType()
        {
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_list = (GList)GetChildAt(2);
            m_CurrentItem_LevelType = (UI_Item_LevelType)GetChildAt(3);
            m_t0 = GetTransitionAt(0);
        }

        private Dictionary<string, string> LevelName_LevelIcon_Dict
        {
            get
            {
                return levelName_LevelIcon_Dict??
                (
                    levelName_LevelIcon_Dict = 
                        new Dictionary<string, string>()
                );    
            }
        }

        public void Update()
        {
            RefreshNextTenLevelType();
        }

        private void RefreshNextTenLevelType()
        {
            m_CurrentItem_LevelType.icon = 
                TryGetLevelIcon(Main.Game?.Data?.LevelSetting?.SettingName);

            // Ten slots are fixed. Each icon is cleared first, so with only 3 queued levels, slots
            // 3 to 9 show no icon.
            for(var i = 0; i < 10; i++)
            {
                if(m_list.GetChildAt(i) is not UI_Item_LevelType item)
                    continue;
                item.icon = null;
                if (Main.Game?.Data != null)
                {
                    var levelSetting = Main.Game.Data.LevelQueue.TryGet(i);
                    if (levelSetting != null)
                    {
                        item.icon = TryGetLevelIcon(levelSetting.SettingName);
                    }
                }
            }
        }
        
        [UsedImplicitly]
        bool IsEliteOrBoss(LevelSetting.Categorys category)
        {
            return category == LevelSetting.Categorys.Elite ||
                category == LevelSetting.Categorys.Boss;
        }
    
        private string TryGetLevelIcon(string levelName)
        {
            // A null name gives a null icon, which clears the current-level item.
            if (levelName == null)
                return null;
            
            // The path is looked up by level name and built by GetIcon when missing; for example,
            // "Forest" gives prefix + package + "/Level_Forest".
            return LevelName_LevelIcon_Dict.GetOrNew(levelName, GetIcon);
            
            string GetIcon()
            {
                var packageName = UISystem.UIManager.PackageName_Main;
                var levelIconUrl = 
                    packageName + "/" + "Level_"+ levelName;
                
                return UISystem.UIManager.URL_Prefix + levelIconUrl;
            }
        }
    }
}
