/*
 * Refreshes two rows of loot-level indicators each time Update is called, and skips the refresh
 * entirely while a battle is running. The bottom row marks the current LootLevel plus the pending
 * reward. The middle row marks only the current LootLevel. Children of all three lists are made
 * non-touchable so they never take pointer input.
 */
using FairyGUI;
using System.Linq;
using UISystem;

namespace UIPackage_Main
{
    public class UI_UIPanel_DropLevel : GComponent
    {
        public Controller m_Controller_DropLevel;
        public GList m_GlList_AnimBottom;
        public GList m_list;
        public GList m_GlList_AnimTop;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1m4jf7n";

        public static UI_UIPanel_DropLevel CreateInstance()
        {
            return (UI_UIPanel_DropLevel)UIPackage.CreateObject("UIPackage_Main", "UIPanel_DropLevel");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_DropLevel = GetControllerAt(0);
            m_GlList_AnimBottom = (FairyGUI.GList)GetChildAt(0);
            m_list = (FairyGUI.GList)GetChildAt(1);
            m_GlList_AnimTop = (FairyGUI.GList)GetChildAt(2);
            m_t0 = GetTransitionAt(0);

            OnCreate();
        }

        private void OnCreate()
        {
            foreach (var child in m_GlList_AnimBottom.GetChildren())
                child.touchable = false;
            foreach (var child in m_list.GetChildren())
                child.touchable = false;
            foreach (var child in m_GlList_AnimTop.GetChildren())
                child.touchable = false;
        }

        public void Update()
        {
            RefreshDropLevel();
        }

        private void RefreshDropLevel()
        {
            if (Main.Game.Battle.InBattle)
                return;
            // The reward is the next queued level's LootLevelReward, plus FastForwardCounter + 1
            // when no card has been drawn in this level. For example, LootLevel 2, reward 1, no
            // draw and FastForwardCounter 0 give a total of 4, so buttons 0 to 3 are selected. The
            // values do not depend on i but are recomputed for each button.
            for (int i = 0; i < m_GlList_AnimBottom.numItems; i++)
            {
                if (m_GlList_AnimBottom.GetChildAt(i) is GButton button)
                {
                    var levelSetting = Main.Game.Data.LevelQueue.FirstOrDefault();
                    int lootLevelReward = 0;
                    if (levelSetting != null)
                    {
                        lootLevelReward = levelSetting.LootLevelReward;
                    }
                    int fastForwardLootReward = StatisticsManager.HasDrawnCardInCurrentLevel ? 0 : (Main.Game.Data.FastForwardCounter + 1);
                    int totalLootLevelReward = lootLevelReward + fastForwardLootReward;
                    button.selected = i < Main.Game.Data.LootLevel + totalLootLevelReward;
                }
            }

            for (int i = 0; i < m_list.numItems; i++)
            {
                if (m_list.GetChildAt(i) is UI_Item_DropLevel ui_Item_DropLevel)
                {
                    // Page 1 marks positions below the current LootLevel and page 0 marks the
                    // rest.
                    ui_Item_DropLevel.m_c1.selectedIndex = i < Main.Game.Data.LootLevel ? 1 : 0;
                }
            }
        }
    }
}
