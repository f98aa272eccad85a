/*
 * Displays the battle-preparation entries held in the game data as a list of craft recipes.
 * UpdateUI sizes the list from the entry sequence, and the renderer fills each row from the same
 * sequence by index. Reset enables every row again.
 */
namespace UIPackage_Main
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;

    using FairyGUI;
    using UISystem;
    using Fields;
    using DataSystem;
    using static Main;
    using Utility;
    using static Fields.F_Game;

    public class UI_UIPanel_CraftTable : GComponent
    {
        public GList m_list;
        public const string URL = "ui://oky0ubd1lq2415";

        public static UI_UIPanel_CraftTable CreateInstance()
        {
            return (UI_UIPanel_CraftTable)UIPackage.CreateObject("UIPackage_Main", "UIPanel_CraftTable");
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);
            m_list = (GList)GetChildAt(1);

            OnCreate();
        }

        void OnCreate()
        {
            m_list.itemRenderer = Renderer_CraftRecipe;
        }

        /// <summary>
        /// Read from Main.Game.Data on each access, so the renderer and UpdateUI both see the
        /// current list.
        /// </summary>
        static IEnumerable<SystemPluginSystem.BattlePreparationEntry> CraftSettingsPicked => Main.Game.Data.OldOrNewEntryList;

        void Renderer_CraftRecipe(int index, GObject obj)
        {
            if(obj is UI_CraftRecipe component)
            {
                // Each row shows the entry at its own index in the sequence.
                component.UpdateUI(CraftSettingsPicked.TryGet(index));
            }
        }

        public void UpdateUI()
        {
            // Count() enumerates the sequence to set the number of rows.
            m_list.numItems = CraftSettingsPicked.Count();
        }
    
        public void Reset()
        {
            // Only rows that exist as list children are re-enabled.
            foreach (var child in m_list.GetChildren())
            {
                child.enabled = true;
            }
        }
    }
}
