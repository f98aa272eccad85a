/*
 * Runs a panel of face-down supply cards. Clicking a back-side card flips it, and the first flip
 * also initialises the supply. Clicking a face-up card selects it, and clicking the selected card
 * again once flipping is done takes that building. Four buttons offer other ways to take from the
 * selection: the craft product, the downgrade, a 2-in-1 upgrade or a 3-in-1 double upgrade.
 * Hovering a card or button swaps the IsHighlight rule and asks the construction view to redraw
 * its craft table. Card state lives in the shared construction save data (SupplyList and
 * SupplyFlipedIndices), indexed by list position.
 */
using DataSystem;
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UISystem;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_DrawCard : GComponent
    {
        /// <summary>
        /// Children are bound by position in ConstructFromXML, so reordering the package layout
        /// makes those explicit casts throw.
        /// </summary>
        public GButton m_Button_Close;
        public GList m_list;
        public GButton m_Btn_Craft;
        public GButton m_Btn_TakeDowngrade;
        public GButton m_Btn_2in1;
        public GButton m_Btn_3in1;
        public UI_UIPanel_Building_Upgrade m_UIPanel_Building_Upgrade;
        public GTextField m_TextField_RemainFlipCount;
        public const string URL = "ui://oky0ubd1lv1t3";

        /// <summary>
        /// Current highlight rule for building settings. The rollover handlers switch it to a
        /// per-button rule, and OnRollOutButton restores the hovered-card rule before the craft
        /// table is redrawn.
        /// </summary>
        public Func<BuildingSetting, bool> IsHighlight;

        public static UI_UIPanel_DrawCard CreateInstance()
        {
            return (UI_UIPanel_DrawCard)UIPackage.CreateObject("UIPackage_Main", "UIPanel_DrawCard");
        }

        /// <summary>
        /// Stays -1 while no face-up card is hovered, and is otherwise the hovered card's list
        /// position.
        /// </summary>
        private int RollOveredIndex = -1;

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            // The base call must build the children first so the GetChildAt indexes below exist,
            // and OnCreate runs last because it uses the bound fields.
            base.ConstructFromXML(xml);

            m_Button_Close = (FairyGUI.GButton)GetChildAt(1);
            m_list = (FairyGUI.GList)GetChildAt(2);
            m_Btn_Craft = (FairyGUI.GButton)GetChildAt(3);
            m_Btn_TakeDowngrade = (FairyGUI.GButton)GetChildAt(4);
            m_Btn_2in1 = (FairyGUI.GButton)GetChildAt(5);
            m_Btn_3in1 = (FairyGUI.GButton)GetChildAt(6);
            m_UIPanel_Building_Upgrade = (UI_UIPanel_Building_Upgrade)GetChildAt(7);
            m_TextField_RemainFlipCount = (FairyGUI.GTextField)GetChildAt(8);

            OnCreate();
        }

        private void OnCreate()
        {
            // Setting numItems creates one card per supply choice, and the loop then wires each
            // card's events.
            m_list.numItems = Construction.TotalSupplyChoices;
            for (int i = 0; i < m_list.numItems; i++)
            {
                if (m_list.GetChildAt(i) is UI_Item_Supply ui_Item_Supply)
                {
                    ui_Item_Supply.onClick.Add(OnClicked_Item);
                    ui_Item_Supply.onRollOver.Add(OnRollOver_Item);
                    ui_Item_Supply.onRollOut.Add(OnRollOut_Item);
                    // Speeds up the cards' two transitions (4x and 2x) and starts every card on
                    // controller page 1.
                    ui_Item_Supply.m_t0.timeScale = 4f;
                    ui_Item_Supply.m_t1.timeScale = 2f;
                    ui_Item_Supply.m_c_side.selectedIndex = 1;
                }
            }

            m_Btn_Craft.onClick.Add(OnClicked_Btn_Craft);
            m_Btn_TakeDowngrade.onClick.Add(OnClicked_Btn_TakeDowngrade);
            m_Btn_2in1.onClick.Add(OnClicked_Btn_Take2in1);
            m_Btn_3in1.onClick.Add(OnClicked_Btn_Take3in1);

            // Default rule: highlight whatever the hovered card holds.
            IsHighlight = IsHighlight_OnRollOverSetting;
            m_Btn_TakeDowngrade.onRollOver.Add(OnRollOverBtn_TakeDowngrade);
            m_Btn_2in1.onRollOver.Add(OnRollOverBtn_2in1);
            m_Btn_3in1.onRollOver.Add(OnRollOverBtn_3in1);
            m_Btn_Craft.onRollOver.Add(OnRollOverBtn_Craft);

            m_Btn_TakeDowngrade.onRollOut.Add(OnRollOutButton);
            m_Btn_2in1.onRollOut.Add(OnRollOutButton);
            m_Btn_3in1.onRollOut.Add(OnRollOutButton);
            m_Btn_Craft.onRollOut.Add(OnRollOutButton);

            m_Button_Close.onClick.Add(OnClicked_Btn_Close);

            // Kept hidden until a face-up card is hovered.
            m_UIPanel_Building_Upgrade.visible = false;
        }

        /// <summary>
        /// These shortcuts re-read Main.Game on every access, so they follow whatever game is
        /// current when they are called.
        /// </summary>
        private static Game Game => Main.Game;
        private static Game_Construction Construction => Game.Construction;
        private static Game_Construction.SaveData ConstructionData => Game.Data.ConstructionData;
        private static List<BuildingSetting> SupplyList => Game.Data.ConstructionData.SupplyList;

        /// <summary>
        /// Null when nothing is selected (a negative selectedIndex) or the index is outside the
        /// item count.
        /// </summary>
        private UI_Item_Supply SelectedUIItem
        {
            get
            {
                if (m_list.selectedIndex < 0 || m_list.selectedIndex >= m_list.numItems)
                    return null;
                return m_list.GetChildAt(m_list.selectedIndex) as UI_Item_Supply;
            }
        }

        private int SelectedIndex => m_list.selectedIndex;


        private bool IsHighlight_OnRollOverSetting(BuildingSetting setting)
            => RollOveredBuildingSetting == setting;

        private bool IsHighlight_OnRollOverBtn_TakeDowngrade(BuildingSetting setting)
            => Construction.Supply_FlipDone && ExistDowngrade &&
            SelectedBuildingSetting_DownGrade == setting;

        /// <summary>
        /// CanMerge2 checks that UpgradeTarget exists before it is dereferenced, and the &amp;&amp;
        /// short-circuit keeps this safe when there is no upgrade.
        /// </summary>
        private bool IsHighlight_OnRollOverBtn_2in1(BuildingSetting setting)
            => Construction.Supply_FlipDone && CanMerge2() &&
            SelectedBuildingSetting.UpgradeTarget == setting;

        private bool IsHighlight_OnRollOverBtn_3in1(BuildingSetting setting)
            => Construction.Supply_FlipDone && CanMerge3() &&
            SelectedBuildingSetting.UpgradeTarget.UpgradeTarget == setting;
        private UI_UIPanel_EligibleCraftSettings Panel_EligibleCraftSettings
            => UIManager.Inst.UIView_Game_Construction.Panel_EligibleCraftSettings;
        private void UpdateCraftTableUI()
            => UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();

        /// <summary>
        /// Calling TryGetCraftSetting here also refills EligibleCraftSetting_Set, which the craft
        /// tooltip and popup show later.
        /// </summary>
        private void UpdateTakeButtons()
        {
            var flipDone = Construction.Supply_FlipDone;
            m_Btn_Craft.enabled = flipDone && TryGetCraftSetting(SelectedBuildingSetting, out _);
            m_Btn_TakeDowngrade.enabled = flipDone && ExistDowngrade;
            m_Btn_2in1.enabled = flipDone && CanMerge2();
            m_Btn_3in1.enabled = flipDone && CanMerge3();
        }

        public void UpdateUI()
        {
            for (int i = 0; i < m_list.numItems; i++)
            {
                if (m_list.GetChildAt(i) is UI_Item_Supply ui_Item_Supply)
                {
                    // A card is face up exactly when its list index appears among the flipped
                    // indices. Its content is only updated when SupplyList has an entry at that
                    // index.
                    ui_Item_Supply.FrontSide = ConstructionData.SupplyFlipedIndices.Contains(i);
                    var buildingSetting = ListEX.TryGet(SupplyList, i);
                    if (buildingSetting != null)
                    {
                        var item = new Item(buildingSetting);
                        ui_Item_Supply.UpdateUI(item);
                    }
                }
            }

            UpdateTakeButtons();
            m_TextField_RemainFlipCount.visible = !Construction.Supply_FlipDone;
            // Shows the flips left, for example MaxFlipCount 3 with 1 flipped gives "2". The
            // counter is hidden once flipping is done.
            m_TextField_RemainFlipCount
                .SetVar("count", (Construction.MaxFlipCount - Construction.Supply_FlippedCount).ToString())
                .FlushVars();
        }

        /// <summary>
        /// Both Show and Hide clear the upgrade panel so a stale hover preview does not linger.
        /// </summary>
        public void Show()
        {
            this.visible = true;
            m_UIPanel_Building_Upgrade.visible = false;
        }

        public void Hide()
        {
            this.visible = false;
            m_UIPanel_Building_Upgrade.visible = false;
        }

        private void OnRollOverBtn_TakeDowngrade()
        {
            IsHighlight = IsHighlight_OnRollOverBtn_TakeDowngrade;
            UpdateCraftTableUI();
        }

        private void OnRollOverBtn_2in1()
        {
            IsHighlight = IsHighlight_OnRollOverBtn_2in1;
            UpdateCraftTableUI();
        }

        private void OnRollOverBtn_3in1()
        {
            IsHighlight = IsHighlight_OnRollOverBtn_3in1;
            UpdateCraftTableUI();
        }

        private void OnRollOverBtn_Craft()
        {
            // Shows the eligible-recipe panel as a tooltip with a null click action, so its
            // entries are display-only. It lists the set left by the last TryGetCraftSetting call,
            // normally the one from UpdateTakeButtons.
            GRoot.inst.ShowTooltipsWin(Panel_EligibleCraftSettings);
            Panel_EligibleCraftSettings.Show(EligibleCraftSetting_Set, null);
        }

        private void OnRollOutButton()
        {
            // Restores the hovered-card rule and closes any craft tooltip.
            IsHighlight = IsHighlight_OnRollOverSetting;
            UpdateCraftTableUI();
            GRoot.inst.HideTooltips();
        }

        private void OnClicked_Btn_Craft()
        {
            if (!Construction.Supply_FlipDone)
                return;

            // When exactly one recipe is eligible, its product is taken directly. Otherwise a
            // popup lets the player pick a recipe, and the draw-card action takes the chosen
            // recipe's product.
            if (TryGetCraftSetting(SelectedBuildingSetting, out var craftSetting))
            {
                if (EligibleCraftSetting_Set.Count == 1)
                {
                    Construction.Supply_Take(craftSetting.Product.FixedIngredient);
                    UpdateCraftTableUI();
                    return;
                }

                GRoot.inst.ShowPopup(Panel_EligibleCraftSettings, m_Btn_Craft, true);
                Panel_EligibleCraftSettings.Show(EligibleCraftSetting_Set, Panel_EligibleCraftSettings.Action_OnClickItem_PanelDrawCard);
            }
        }

        private void OnClicked_Btn_TakeDowngrade()
        {
            if (!Construction.Supply_FlipDone)
                return;

            if (ExistDowngrade)
            {
                Construction.Supply_Take(SelectedBuildingSetting_DownGrade);
                UpdateCraftTableUI();
            }
        }

        private void OnClicked_Btn_Take2in1()
        {
            if (!Construction.Supply_FlipDone)
                return;

            if (CanMerge2())
            {
                Construction.Supply_Take(SelectedBuildingSetting.UpgradeTarget);
                UpdateCraftTableUI();
            }
        }

        private void OnClicked_Btn_Take3in1()
        {
            if (!Construction.Supply_FlipDone)
                return;

            if (CanMerge3())
            {
                Construction.Supply_Take(SelectedBuildingSetting.UpgradeTarget.UpgradeTarget);
                UpdateCraftTableUI();
            }
        }

        /// <summary>
        /// Three cases. A selected face-up card is taken, but only once flipping is done. An
        /// unselected face-up card becomes the sole selection. A face-down card is flipped and
        /// selected while flips remain. The take buttons are refreshed in every case, including
        /// clicks that change nothing.
        /// </summary>
        private void OnClicked_Item(EventContext context)
        {
            if (context.sender is UI_Item_Supply ui_Item_Supply)
            {
                if (ui_Item_Supply.FrontSide)
                {
                    if (SelectedUIItem == ui_Item_Supply)
                    {
                        if (Construction.Supply_FlipDone)
                        {
                            // Finishes every running t1 transition immediately before the take,
                            // since taking changes the supply the cards display.
                            foreach (var child in m_list.GetChildren())
                            {
                                if (child is UI_Item_Supply ui_Item_Supply2 && ui_Item_Supply2.m_t1.playing)
                                {
                                    ui_Item_Supply2.m_t1.Stop(true, true);
                                }
                            }
                            Construction.Supply_Take(SelectedBuildingSetting);
                            UpdateCraftTableUI();
                        }
                    }
                    else
                    {
                        m_list.ClearSelection();
                        ui_Item_Supply.selected = true;
                        UpdateCraftTableUI();
                    }
                }
                else
                {
                    if (!Construction.Supply_FlipDone)
                    {
                        // The first flip of a round initialises the supply before any card is
                        // flipped.
                        if (Construction.Supply_FlippedCount == 0)
                            Construction.Supply_TryInit(true);
                        Construction.Supply_Flip(m_list.GetChildIndex(ui_Item_Supply));
                        m_list.ClearSelection();
                        ui_Item_Supply.selected = true;
                        UpdateCraftTableUI();
                        UIManager.Inst.PlaySound_FlipCard(1f);
                    }
                }
            }
            UpdateTakeButtons();
        }

        private void OnRollOver_Item(EventContext context)
        {
            // Only face-up cards show the upgrade preview and record a hover index. Roll-out below
            // clears both regardless of side.
            if (context.sender is UI_Item_Supply ui_Item_Supply && ui_Item_Supply.FrontSide)
            {
                m_UIPanel_Building_Upgrade.SetBuilding(ui_Item_Supply.BuildingSetting);
                m_UIPanel_Building_Upgrade.visible = true;
                RollOveredIndex = m_list.GetChildIndex(ui_Item_Supply);
                UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
            }
        }
        private void OnRollOut_Item(EventContext context)
        {
            m_UIPanel_Building_Upgrade.visible = false;
            RollOveredIndex = -1;
            UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
        }
        private DataSystem.BuildingSetting RollOveredBuildingSetting
            => ListEX.TryGet(SupplyList, RollOveredIndex);

        private void OnClicked_Btn_Close()
        {
            // The panel can only be cancelled before any card has been flipped. After that, the
            // close button does nothing.
            if (Construction.Supply_FlippedCount == 0)
                Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel, null);
        }

        private DataSystem.BuildingSetting SelectedBuildingSetting
            => ListEX.TryGet(SupplyList, SelectedIndex);

        private DataSystem.BuildingSetting SelectedBuildingSetting_DownGrade => GetDowngrade();
        private bool ExistUpgrade => SelectedBuildingSetting?.UpgradeTarget != null;
        private bool ExistUpgrade2 => SelectedBuildingSetting?.UpgradeTarget?.UpgradeTarget != null;
        private bool ExistDowngrade => SelectedBuildingSetting_DownGrade != null;
        /// <summary>
        /// Counts the other flipped cards that hold the same setting as the selection, skipping the
        /// selected index itself. Example: flipped {0,2,4}, selected 2, and SupplyList[0] equals
        /// SupplyList[2] gives 1. That allows a 2-in-1 if an upgrade exists; a 3-in-1 needs 2.
        /// </summary>
        private int GetRepeatCount()
        {
            int repeatCount = 0;
            foreach (var supplyFlipedIndex in ConstructionData.SupplyFlipedIndices)
            {
                if (supplyFlipedIndex == SelectedIndex)
                    continue;
                if (SupplyList[supplyFlipedIndex] == SelectedBuildingSetting)
                    repeatCount++;
            }

            return repeatCount;
        }

        private bool CanMerge2() => ExistUpgrade && GetRepeatCount() >= 1;

        private bool CanMerge3() => ExistUpgrade2 && GetRepeatCount() >= 2;

        /// <summary>
        /// Returns null without a selected card, otherwise the entry for the selected setting in
        /// BuildingDowngradeDict, or null if there is none.
        /// </summary>
        private BuildingSetting GetDowngrade()
        {
            if (SelectedUIItem == null)
                return null;
            return !Main.GameSetting.BuildingDowngradeDict.TryGetValue(SelectedBuildingSetting, out var downgrade)
                ? null
                : downgrade;
        }

        /// <summary>
        /// Created lazily and reused. The eligible-recipe panel keeps a reference to this same set,
        /// so each TryGetCraftSetting call changes what that panel renders.
        /// </summary>
        private HashSet<DataSystem.BuildingCraftSetting> _eligibleCraftSetting_Set;
        private HashSet<DataSystem.BuildingCraftSetting> EligibleCraftSetting_Set
            => this._eligibleCraftSetting_Set ?? (this._eligibleCraftSetting_Set = new HashSet<DataSystem.BuildingCraftSetting>());

        /// <summary>
        /// Clears the set first, even for a null setting, then adds every eligible recipe listed
        /// for the setting. The out value is the last eligible recipe in list order.
        /// </summary>
        private bool TryGetCraftSetting(BuildingSetting setting, out DataSystem.BuildingCraftSetting craftSetting)
        {
            craftSetting = null;
            bool ret = false;
            EligibleCraftSetting_Set.Clear();
            if (setting == null)
                return false;
            if (Main.Game.Data.BuildingSetting_BuildingCraftSettingList_Dict.TryGetValue(setting, out var craftSettingList))
            {
                foreach (var craftSetting2 in craftSettingList)
                {
                    if (IsEligibleCraftSetting(craftSetting2))
                    {
                        craftSetting = craftSetting2;
                        EligibleCraftSetting_Set.Add(craftSetting2);
                        ret = true;
                    }
                }
            }

            return ret;
        }


        private bool IsEligibleCraftSetting(DataSystem.BuildingCraftSetting craftSetting)
        {
            // 若配方的材料数量大于已翻的卡牌数量，则不满足
            if (craftSetting.Components.Count > Construction.Supply_FlippedCount)
                return false;

            // Both buffers are disposed when their using blocks end, including on the early
            // returns.
            using (var listBuildingSetting = BufferList<BuildingSetting>.Spawn())
            {
                // A working copy of the flipped indices, so matched cards can be removed without
                // touching save data.
                using (var listSupplyIndex = BufferList<int>.Spawn(ConstructionData.SupplyFlipedIndices))
                {
                    foreach (var ingredient in craftSetting.Components)
                    {
                        bool isMatch = false;
                        for (int i = 0; i < listSupplyIndex.Count; i++)
                        {
                            int supplyIndex = listSupplyIndex[i];
                            var building = ListEX.TryGet(SupplyList, supplyIndex);
                            if (building != null && ingredient.IsMatch(building.SettingName))
                            {
                                listBuildingSetting.Add(building);
                                // Removing the matched index means each card satisfies at most one
                                // ingredient. Matching is greedy, so each ingredient takes the
                                // first free card in flipped order.
                                listSupplyIndex.Remove(supplyIndex);
                                isMatch = true;
                                break;
                            }
                        }

                        if (!isMatch)
                            return false;
                    }

                    // For TotalLevel recipes, the levels parsed from the matched cards' setting
                    // names must add up exactly. For example, cards at levels 1 and 2 pass only
                    // when TotalLevel is 3.
                    if (craftSetting.CraftCondition == DataSystem.BuildingCraftSetting.CraftConditions.TotalLevel)
                    {
                        if (craftSetting.TotalLevel != listBuildingSetting.Sum(DataSystem.BuildingCraftIngredientSetting.Parse_SettingNameToLevel))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }
}
