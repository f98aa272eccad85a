/*
 * Drives the construction phase through scripted player commands (clicks, drags, hovers, keys,
 * frames) and then checks the shared game state in Main.Game, Main.Terrain, the UI tree and the
 * name of the state machine's current state. Each test starts a player and a run itself. Helpers
 * set up the board and hand: PlaceTurret builds a platform with a turret on it, FlipThree lays
 * chosen cards into the supply list after the first flip has rerolled it, and StartRunWithRecipes
 * and StartWithEquipment seed the profile or the inventory. The "Engine" collection keeps xunit
 * from running these tests in parallel with one another, and every test ends by checking that
 * Errors is empty.
 */
using System.Linq;
using BuildingSystem;
using DataSystem;
using EquipmentSystem;
using FairyGUI;
using SystemPluginSystem;
using UISystem;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The construction phase's card jobs through the Player: drawing supply cards, the supply level, crafting
    // turrets, equipment, the rule-driven choice dialogs and the system plugin rewards.
    [Collection("Engine")]
    public class CardTests : GameTest
    {
        /// <summary>
        /// UI paths are slash-joined object names under the construction view, and tests append
        /// child indices such as list/0; Slot ends at the first equipment slot of the building
        /// panel.
        /// </summary>
        private const string View = "UIView_Game_Construction/";
        private const string Draw = View + "UIPanel_DrawCard/";
        private const string Slot = View + "UIPanel_Building/List_EquipmentSlots/0";
        private const string Reward = View + "UIPanel_SystemPluginReward/";

        /// <summary>
        /// This returns the live list rather than a copy, so assigning Supply[i] changes the card
        /// that a later flip reveals.
        /// </summary>
        private static System.Collections.Generic.List<BuildingSetting> Supply => Main.Game.Data.ConstructionData.SupplyList;

        /// <summary>
        /// Tests compare these results against list entries, as in DoesNotContain(Building("C1"),
        /// Supply), so the same name must give an equal setting each time.
        /// </summary>
        private static BuildingSetting Building(string name) => SettingCenter.GetSetting<BuildingSetting>(name);

        /// <summary>
        /// A new Equipment is created on each call and added to the inventory; it is returned so
        /// the caller can mount, remove or look it up.
        /// </summary>
        private static Equipment Gain(string name)
        {
            var equipment = new Equipment(SettingCenter.GetSetting<EquipmentSetting>(name));
            Main.Game.Inventory.Add(equipment);
            return equipment;
        }

        /// <summary>
        /// Names come out in mount order, so tests compare them as exact arrays.
        /// </summary>
        private static string[] Equipped(Building_Turret turret) => turret.Equipments.Select(e => e.Setting.SettingName).ToArray();

        /// <summary>A platform, then the turret on it, at (x, y); the placing ends.</summary>
        private static Building_Turret PlaceTurret(string name, int x, int y)
        {
            ClickHand("Platform_1x1");
            Ok($"tile {x} {y}");
            ClickHand(name);
            Ok($"tile {x} {y}");
            // After the second tile the game can still be in State_Build; clicking the hand card
            // again ends placing, so the next command starts from a clean state.
            if (State == nameof(FSM_Main.State_Game_Construction.State_Build))
                ClickHand(name);
            // The cast throws if the building at that tile is not a turret.
            return (Building_Turret)Main.Terrain.Data.GetBuilding(new UnityEngine.Vector2Int(x, y)).Component;
        }

        /// <summary>
        /// The draw is open: the first card flipped (its roll), then the cards laid as named (the rest B2) so the
        /// next two flips show them; card 2 is left selected.
        /// </summary>
        private static void FlipThree(params string[] names)
        {
            // The first flip rerolls the whole supply, so the named cards must be laid after it or
            // the reroll would overwrite them.
            Ok("click " + Draw + "list/0");
            // Names beyond the list's length are ignored and missing ones become B2. With nine
            // slots, FlipThree("A1", "A1", "B1") lays A1, A1, B1 followed by six B2.
            for (int i = 0; i < Supply.Count; i++)
                Supply[i] = Building(i < names.Length ? names[i] : "B2");
            // These two flips use up the remaining flip chances, which is why no later flip is
            // possible in the same draw.
            Ok("click " + Draw + "list/1");
            Ok("click " + Draw + "list/2");
        }

        /// <summary>A returning player with the A3 and C1 recipes picked for battle preparation: the first level's construction.</summary>
        private void StartRunWithRecipes()
        {
            StartPlayer();
            var profile = SaveCenter.Data.PlayerData;
            // Both progress fields are set to the same value so the run starts as the returning
            // player described above.
            profile.progressPointLast = profile.progressPointCurrent = 4;
            // A3 is unlocked before its entry is picked.
            StatisticsManager.Set_BattlePreparation_unlock("Recipe_A3", true);
            foreach (string recipe in new[] { "Recipe_A3", "Recipe_C1" })
                profile.BattlePreparationEntry_Picked.Add(new BattlePreparationEntry(SettingCenter.GetSetting<BuildingCraftSetting>(recipe)));
            StartNewRun();
            Ok("click UIView_Game/UIPanel_PickCraftSetting/Button_Confirm");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
        }

        [Fact]
        public void DrawCard_FirstFlipRolls_FlipsToTheLimit_ThenTheCardClickedTwiceGoesToTheHand()
        {
            StartPlayer();
            StartNewRun();
            int a1 = InHand("A1");
            // The odds of supply level 1 (weights 1 and 0.2 for turret levels 1 and 2) on hover.
            Ok("hover " + View + "Btn_DrawCard");
            // The weight-1 share of the total 1 + 0.2 is 100 / 1.2 ≈ 83.333 percent, and both
            // sides are compared after rounding to three decimals.
            Assert.Equal(100 / 1.2, ((GProgressBar)UIHost.Find("UIPanel_SupplyInfo/list/0")).value, 3);

            Ok("key T");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_DrawCard), State);
            // The first flip rolls the nine cards again: C1 weighs nothing at this level.
            for (int i = 0; i < Supply.Count; i++)
                Supply[i] = Building("C1");
            Ok("click " + Draw + "list/0");
            Assert.Equal(9, Supply.Count);
            Assert.DoesNotContain(Building("C1"), Supply);

            // Once flipping began the draw stays open, and nothing is taken before the flips are done.
            Ok("click " + Draw + "Button_Close");
            Ok("key T");
            Ok("click " + Draw + "list/0");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_DrawCard), State);
            // Card 2 is set before it is flipped, so the card taken later is known to be A1.
            Supply[2] = Building("A1");
            Ok("click " + Draw + "list/1");
            Ok("click " + Draw + "list/2");
            // Three flips (the game setting's chances), then face-down cards stay down.
            Ok("click " + Draw + "list/3");
            // The order of the flipped indices is not relied on, so they are sorted before
            // comparing.
            Assert.Equal(new[] { 0, 1, 2 }, Main.Game.Data.ConstructionData.SupplyFlipedIndices.OrderBy(i => i));
            Assert.False(UIHost.Find(Draw + "TextField_RemainFlipCount").visible);

            // Card 2 is clicked a second time, which takes it into the hand.
            Ok("click " + Draw + "list/2");
            Assert.Equal(a1 + 1, InHand("A1"));
            Assert.Equal(0, Main.Game.Data.SupplyCount);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            Assert.False(UIManager.Inst.UIView_Game_Construction.m_UIPanel_DrawCard.visible);
            // Program.Run returns the refusal text instead of throwing, so the exact message is
            // asserted.
            Assert.Equal("refused: 'Btn_DrawCard' is disabled", Player.Program.Run("click " + View + "Btn_DrawCard"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void DrawCard_MergesNeedCopies_DowngradeNeedsALowerLevel_SeveralRecipesAskWhichToCraft()
        {
            StartRunWithRecipes();
            // Each take opens the next draw while draws are left.
            Main.Game.Data.SupplyCount = 4;
            Ok("key T");
            // Buttons are listed in a fixed order, so each assertion compares an exact array of
            // the buttons that are enabled.
            string[] Enabled() => new[] { "Btn_2in1", "Btn_3in1", "Btn_TakeDowngrade", "Btn_Craft" }
                .Where(b => UIHost.Find(Draw + b).enabled).ToArray();

            // One other copy: 2 in 1; the C1 recipe has A1 and B1 face up.
            FlipThree("A1", "A1", "B1");
            // This selects card 0 in place of the card 2 that FlipThree left selected.
            Ok("click " + Draw + "list/0");
            Assert.Equal(new[] { "Btn_2in1", "Btn_Craft" }, Enabled());
            Ok("click " + Draw + "Btn_2in1");
            Assert.Equal(1, InHand("A2"));
            Assert.Equal(3, Main.Game.Data.SupplyCount);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_DrawCard), State);
            // Flipped indices are cleared after a take, so the next FlipThree starts with a fresh
            // flip count.
            Assert.Empty(Main.Game.Data.ConstructionData.SupplyFlipedIndices);

            // Two other copies: 3 in 1.
            FlipThree("A1", "A1", "A1");
            // Card 2 stays selected here. Two other face-up A1 enable both merges, and Craft stays
            // off because no B1 is face up.
            Assert.Equal(new[] { "Btn_2in1", "Btn_3in1" }, Enabled());
            Ok("click " + Draw + "Btn_3in1");
            Assert.Equal(1, InHand("A3"));

            // A2 downgrades to A1; alone it merges into nothing.
            FlipThree("A2", "B2", "A1");
            // The count is read before the take so the gain of one can be checked.
            int a1 = InHand("A1");
            Ok("click " + Draw + "list/0");
            // No other A2 is face up, so only the downgrade is offered.
            Assert.Equal(new[] { "Btn_TakeDowngrade" }, Enabled());
            Ok("click " + Draw + "Btn_TakeDowngrade");
            Assert.Equal(a1 + 1, InHand("A1"));

            // B1 with A1 and A2 face up fits C1 and A3 (levels 2 + 1): the player picks one.
            FlipThree("A1", "A2", "B1");
            // Craft acts on card 2, the B1 that FlipThree left selected.
            Ok("click " + Draw + "Btn_Craft");
            var recipes = UIManager.Inst.UIView_Game_Construction.Panel_EligibleCraftSettings.m_GList_EligibleCraftSetting;
            Assert.Equal(2, recipes.numChildren);
            // The order of the offered recipes is not assumed; C1's row is found by its setting
            // name.
            int c1 = recipes.GetChildren().ToList().FindIndex(r => ((UIPackage_Main.UI_CraftRecipe)r).BuildingCraftSetting.SettingName == "Recipe_C1");
            Ok("click UIPanel_EligibleCraftSettings/GList_EligibleCraftSetting/" + c1);
            Assert.Equal(1, InHand("C1"));
            Assert.Equal(0, Main.Game.Data.SupplyCount);
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BannedCategory_ChosenOnGainingThePlugin_IsNotDrawn()
        {
            StartPlayer();
            StartNewRun();
            // Adding P_Ban opens the turret chooser at once; picking entry 0 and confirming sets
            // the banned category.
            Main.Game.Inventory.Add(new SystemPlugin(SettingCenter.GetSetting<SystemPluginSetting>("P_Ban")));
            Ok("click Panel_ChooseTurret/List/0");
            Ok("click Panel_ChooseTurret/Button_1");
            Assert.Equal("A", Main.Game.Data.CannotDrawnCardCategory);

            Ok("key T");
            Ok("click " + Draw + "list/0");
            // The draw's first flip rerolls the supply, and every rolled card's name must then
            // lack "A".
            Assert.All(Supply, card => Assert.DoesNotContain("A", card.SettingName));
            Assert.Empty(Errors);
        }

        [Fact]
        public void SupplyLevel_UpgradesWhileAffordable_UpToTheLastLevel()
        {
            StartPlayer();
            StartNewRun();
            var view = UIManager.Inst.UIView_Game_Construction;
            Assert.Equal((1, 30), (Main.Game.Data.SupplyLevel, Main.Game.Data.Currency));
            // The next level's odds beside this one's on hover: weights 1, 0.6 and 0.1.
            Ok("hover " + View + "Btn_UpgradeSupplyLevel");
            // The level-1 share at the next level is 100 / (1 + 0.6 + 0.1) ≈ 58.824. It is read
            // from the label's text with the percent sign trimmed.
            Assert.Equal(100 / 1.7, double.Parse(((UIPackage_Main.UI_ProgressBar_SupplyInfo)UIHost.Find("UIPanel_SupplyInfo/list/0")).m_TextField_Value.text.TrimEnd('%')), 3);

            // The first upgrade costs 15, so 30 drops to 15.
            Ok("click " + View + "Btn_UpgradeSupplyLevel");
            Assert.Equal((2, 15), (Main.Game.Data.SupplyLevel, Main.Game.Data.Currency));
            // Level 2 costs 30: shown unaffordable, the button gone, and the game refuses it.
            Assert.Equal("30", view.m_Label_UpgradeSupplyLevelCost.text);
            Assert.Equal(0, view.m_Label_UpgradeSupplyLevelCost.m_Controller_Color.selectedIndex);
            Assert.Equal("refused: 'Btn_UpgradeSupplyLevel' is hidden", Player.Program.Run("click " + View + "Btn_UpgradeSupplyLevel"));
            // The rule is checked directly on Construction as well as through the UI, and neither
            // level nor money may change.
            Assert.False(Main.Game.Construction.Supply_TryUpgradeLevel(false));
            Assert.Equal((2, 15), (Main.Game.Data.SupplyLevel, Main.Game.Data.Currency));

            Main.Game.Data.Currency = 100;
            // One frame lets the view refresh the button after the money changes, since it was
            // hidden while unaffordable.
            Ok("frames 1");
            Ok("click " + View + "Btn_UpgradeSupplyLevel");
            // Level 2 costs 30, so 100 drops to 70 and the supply reaches level 3.
            Assert.Equal((3, 70), (Main.Game.Data.SupplyLevel, Main.Game.Data.Currency));
            // The last level: no further upgrade, whatever the money.
            Assert.False(view.m_Btn_UpgradeSupplyLevel.visible);
            Assert.False(Main.Game.Construction.Supply_TryUpgradeLevel(false));
            Assert.Equal((3, 70), (Main.Game.Data.SupplyLevel, Main.Game.Data.Currency));
            Assert.Empty(Errors);
        }

        [Fact]
        public void CraftTable_ProductCraftsFromTheHand_WhileTheIngredientsLast()
        {
            StartPlayer();
            StartNewRun();
            int a1 = InHand("A1");
            Ok("key Y");
            // The first recipe row turns one A1 and one B1 from the hand into a C1; the start hand
            // holds a single B1.
            Ok("click " + View + "UIPanel_CraftTable/list/0/product");
            Assert.Equal((a1 - 1, 0, 1), (InHand("A1"), InHand("B1"), InHand("C1")));

            // No B1 left: nothing is crafted.
            Ok("click " + View + "UIPanel_CraftTable/list/0/product");
            Assert.Equal((a1 - 1, 1), (InHand("A1"), InHand("C1")));
            // Y toggles the table closed, so a further click on the product is refused as hidden.
            Ok("key Y");
            Assert.Equal("refused: 'UIPanel_CraftTable' is hidden", Player.Program.Run("click " + View + "UIPanel_CraftTable/list/0/product"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void BuildingPanelCraft_UsesTheSelectedTurret_AUniversalPartOnlyOnceConfirmed()
        {
            StartPlayer();
            StartNewRun();
            PlaceTurret("A1", -1, 1);
            // Clicking the turret's tile selects it and opens the building panel.
            Ok("tile -1 1");
            Ok("click " + View + "UIPanel_Building/GList_Functions/Btn_Craft");
            // The placed A1 and the hand's B1 made C1; the panel closed.
            Assert.Null(Main.Terrain.Data.GetBuilding(new UnityEngine.Vector2Int(-1, 1)).Component);
            Assert.Equal((0, 1), (InHand("B1"), InHand("C1")));
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);

            // The last A1 placed, a universal part drawn in place of the missing B1.
            PlaceTurret("A1", -1, 0);
            Ok("key T");
            // U1 is laid in slot 0; the two clicks on card 0 select it and then take it into the
            // hand.
            FlipThree("U1", "B2", "B2");
            Ok("click " + Draw + "list/0");
            Ok("click " + Draw + "list/0");
            Assert.Equal(1, InHand("U1"));
            Ok("tile -1 0");
            Ok("click " + View + "UIPanel_Building/GList_Functions/Btn_Craft");
            // Crafting while B1 is missing asks through this popup before it uses the universal
            // part.
            Assert.Equal("是否使用万能零件合成", ShownText("UIPanel_ConfirmPopup2Option"));
            // Answering No consumes nothing and leaves the turret in place.
            Ok("click UIPanel_ConfirmPopup2Option/Button_No");
            Assert.Equal((1, 1), (InHand("U1"), InHand("C1")));
            // The tile is selected again before the retry.
            Ok("tile -1 0");
            Ok("click " + View + "UIPanel_Building/GList_Functions/Btn_Craft");
            Ok("click UIPanel_ConfirmPopup2Option/Button_Yes");
            // Answering Yes spends U1 in place of the missing B1, and a second C1 is made from the
            // placed A1.
            Assert.Equal((0, 2), (InHand("U1"), InHand("C1")));
            Assert.Null(Main.Terrain.Data.GetBuilding(new UnityEngine.Vector2Int(-1, 0)).Component);

            // A crafted turret offers no Craft.
            ClickHand("C1");
            Ok("tile -1 0");
            ClickHand("C1");
            Ok("tile -1 0");
            Assert.False(UIManager.Inst.UIView_Game_Construction.m_UIPanel_Building.m_Btn_Craft.visible);
            Assert.Empty(Errors);
        }

        [Fact]
        public void IngredientChooser_DropsFillTheSlots_RightClickReturns_TheProductCraftsAtTheTotalLevel()
        {
            StartRunWithRecipes();
            // A2 goes into the hand so the A3 recipe has an ingredient besides B1.
            Main.Game.Inventory.Add(Building("A2"));
            const string chooser = "UIPanel_ChooseCraftIngredient/";
            Ok("key Y");
            // The A3 row is found by setting name because the row order is not assumed.
            int a3 = UIManager.Inst.UIView_Game_Construction.m_UIPanel_CraftTable.m_list.GetChildren().ToList()
                .FindIndex(r => ((UIPackage_Main.UI_CraftRecipe)r).BuildingCraftSetting.SettingName == "Recipe_A3");
            Ok("click " + View + "UIPanel_CraftTable/list/" + a3 + "/product");
            var panel = UIManager.Inst.UIView_Game_Construction.Panel_ChooseCraftIngredient;
            // B1's entry in the chooser is found by its building setting.
            int b1 = panel.m_GList_Ingredient.GetChildren().ToList().FindIndex(i => ((UIPackage_Main.UI_ChooseCraftIngredient)i)._buildingData.buildingSetting == Building("B1"));
            // The product stays disabled until the required total level is reached.
            Assert.False(panel.m_CraftFormula.m_product.enabled);

            Ok("drag " + chooser + "GList_Ingredient/" + b1 + " " + chooser + "CraftFormula/GList_Component/1");
            // With B1 in slot 1 the condition reads 3 of 3; after the right click it reads 2 of 3,
            // so B1 adds one level.
            Assert.Equal("总等级 3/3", ShownText("TextField_Condition_TotalLevel"));
            // The enlarged card on hover shows the placed building's picture.
            Ok("hover " + chooser + "CraftFormula/GList_Component/1");
            Assert.Equal(UIManager.URL_Prefix + UIManager.PackageName_Main + "/B1", UIManager.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify.icon);
            Ok("rclick " + chooser + "CraftFormula/GList_Component/1");
            Assert.Equal("总等级 2/3", ShownText("TextField_Condition_TotalLevel"));
            Assert.Equal("refused: 'product' is disabled", Player.Program.Run("click " + chooser + "CraftFormula/product"));

            Ok("drag " + chooser + "GList_Ingredient/" + b1 + " " + chooser + "CraftFormula/GList_Component/1");
            Ok("click " + chooser + "CraftFormula/product");
            Assert.Equal((0, 0, 1), (InHand("A2"), InHand("B1"), InHand("A3")));
            // After crafting, the chooser panel has been removed from the display tree.
            Assert.Null(panel.parent);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Backpack_SelectedEquipmentGoesOnTheSlot_RightClickTakesItOff()
        {
            StartPlayer();
            StartNewRun();
            var turret = PlaceTurret("A1", -1, 1);
            // The turret is selected and the backpack opened only after the equipment is gained,
            // so it appears in the list.
            Gain("1");
            Ok("tile -1 1");
            Ok("key U");
            // The backpack index is looked up by name because the inventory order is not assumed.
            int index = Main.Game.Inventory.Equipments.ToList().FindIndex(e => e.Setting.SettingName == "1");
            Ok("click " + View + "UIPanel_Backpack/List/" + index);
            Ok("click " + Slot);
            Assert.Equal(new[] { "1" }, Equipped(turret));
            Assert.DoesNotContain(Main.Game.Inventory.Equipments, e => e.Setting.SettingName == "1");
            Assert.Equal("8", ShownText("Label_Attack"));

            Ok("rclick " + Slot);
            Assert.Empty(Equipped(turret));
            Assert.Contains(Main.Game.Inventory.Equipments, e => e.Setting.SettingName == "1");
            Assert.Equal("5", ShownText("Label_Attack"));

            // A right click on an item in the backpack puts it on at once.
            index = Main.Game.Inventory.Equipments.ToList().FindIndex(e => e.Setting.SettingName == "1");
            Ok("rclick " + View + "UIPanel_Backpack/List/" + index);
            Assert.Equal(new[] { "1" }, Equipped(turret));
            Assert.Equal("8", ShownText("Label_Attack"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void Equipping_RefusesTheCopyKeyAndAFullTurret_TheHeadBarRefusesInBattle()
        {
            StartPlayer();
            StartNewRun();
            // A core at (0, 0) and a spawner at (1, 1) are placed before the turret; the test
            // later starts a battle.
            ClickHand("Core");
            Ok("tile 0 0");
            ClickHand("Spawner");
            Ok("tile 1 1");
            var turret = PlaceTurret("A1", -1, 1);
            Gain("1");
            Gain("2");
            // The path is resolved at each call because backpack indices shift as items move on
            // and off the turret.
            string Item(string name) => View + "UIPanel_Backpack/List/" + Main.Game.Inventory.Equipments.ToList().FindIndex(e => e.Setting.SettingName == name);
            Ok("tile -1 1");
            Ok("key U");

            // Item 20, the copy key, is refused by the slot.
            Ok("drag " + Item("20") + " " + Slot);
            Assert.Empty(Equipped(turret));
            Ok("drag " + Item("1") + " " + Slot);
            Assert.Equal(new[] { "1" }, Equipped(turret));
            // A1 has one slot.
            Ok("drag " + Item("2") + " " + Slot);
            Assert.Equal(new[] { "1" }, Equipped(turret));
            // With the panel open a right click on an item puts it on; here the slot is full.
            Ok("rclick " + Item("2"));
            Assert.Equal(new[] { "1" }, Equipped(turret));

            // The head bars (Ctrl) take the selected item, but not in battle.
            Ok("rclick " + Slot);
            Ok("hold LeftControl");
            // The head bar is the visible label in GRoot's children whose text is A1; its index is
            // looked up again at each call.
            string HeadBarSlot() => GRoot.inst.GetChildren().ToList().FindIndex(c => c is UIPackage_Main.UI_Label_BuildingHeadBar && c.visible && c.text == "A1") + "/List_EquipmentSlots/0";
            Ok("click " + Item("2"));
            Ok("click " + HeadBarSlot());
            Assert.Equal(new[] { "2" }, Equipped(turret));
            Ok("rclick " + HeadBarSlot());
            Assert.Empty(Equipped(turret));
            Ok("release LeftControl");
            Ok("click " + View + "Btn_StartBattle");
            Ok("frames 120");
            Assert.True(Main.Game.Battle.InBattle);
            Ok("hold LeftControl");
            Ok("click " + Item("2"));
            Ok("click " + HeadBarSlot());
            Assert.Empty(Equipped(turret));
            Assert.Empty(Errors);
        }

        /// <summary>A new run with an A1 placed, equipment 2 on it, 1 in the backpack (beside the copy key 20).</summary>
        private (Building_Turret turret, Equipment mounted, Equipment loose) StartWithEquipment()
        {
            StartPlayer();
            StartNewRun();
            var turret = PlaceTurret("A1", -1, 1);
            var mounted = Gain("2");
            // The equipment leaves the inventory before it is mounted, so it is held only by the
            // turret.
            Main.Game.Inventory.Remove(mounted);
            turret.AddEquipment(mounted);
            return (turret, mounted, Gain("1"));
        }

        [Fact]
        public void CopyKey_CopiesTheEquipmentPicked_MountedOrNot()
        {
            var (turret, _, _) = StartWithEquipment();
            Ok("key U");
            // Selecting key 20 opens the turret chooser with the equipment that can be copied.
            Ok("click " + View + "UIPanel_Backpack/List/" + Main.Game.Inventory.Equipments.ToList().FindIndex(e => e.Setting.SettingName == "20"));

            // The key itself is not offered.
            var offered = UIManager.Inst.UI_Panel_ChooseTurret.m_List;
            // The two entries are the loose 1 and the mounted 2.
            Assert.Equal(2, offered.numChildren);
            // Entries are found by the suffix of their icon, which ends in the equipment's name.
            int two = offered.GetChildren().ToList().FindIndex(c => c.icon.EndsWith("/2"));
            Ok("click Panel_ChooseTurret/List/" + two);
            Ok("click Panel_ChooseTurret/Button_1");
            // The inventory now holds 1 and a new 2 and no longer holds 20, while the mounted 2
            // stays on the turret.
            Assert.Equal(new[] { "1", "2" }, Main.Game.Inventory.Equipments.Select(e => e.Setting.SettingName).OrderBy(n => n));
            Assert.Equal(new[] { "2" }, Equipped(turret));
            Assert.Empty(Errors);
        }

        [Fact]
        public void RecyclePlugin_RemovesTwoPicks_DeletingLooseOnes_UnmountingMountedOnes()
        {
            var (turret, mounted, loose) = StartWithEquipment();
            // Adding P_Recycle opens the chooser with the equipment it can take.
            Main.Game.Inventory.Add(new SystemPlugin(SettingCenter.GetSetting<SystemPluginSetting>("P_Recycle")));
            Assert.Equal(45, Main.Game.Data.Currency);

            var offered = UIManager.Inst.UI_Panel_ChooseTurret.m_List;
            // Pick finds the entry whose icon ends in the equipment's name and clicks it.
            string Pick(Equipment e) => "click Panel_ChooseTurret/List/" + offered.GetChildren().ToList().FindIndex(c => c.icon.EndsWith("/" + e.Setting.SettingName));
            Ok(Pick(loose));
            // One pick is enough to confirm.
            Assert.True(UIManager.Inst.UI_Panel_ChooseTurret.m_Button_1.enabled);
            Ok(Pick(mounted));
            Ok("click Panel_ChooseTurret/Button_1");
            // The loose pick is deleted, while the mounted one leaves the turret and returns to
            // the inventory.
            Assert.DoesNotContain(loose, Main.Game.Inventory.Equipments);
            Assert.Contains(mounted, Main.Game.Inventory.Equipments);
            Assert.Empty(Equipped(turret));
            Assert.Empty(Errors);
        }

        [Fact]
        public void PluginReward_PicksWithinTheLimits_RefreshUsesAnotherReward_AnEmptyOfferEnds()
        {
            StartPlayer();
            StartNewRun();
            // Finishing the fight leads into the plugin reward state with an offer of three.
            FightLevel();
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_PluginReward), State);
            var panel = UIManager.Inst.UIView_Game_Construction.m_UIPanel_SystemPluginReward;
            Assert.Equal(3, panel.m_list.numChildren);
            // Shortcuts are off meanwhile.
            Ok("key T");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_PluginReward), State);

            // At least one pick (the game setting's minimum); a second click drops a pick.
            Assert.False(panel.m_Button_Confirm.enabled);
            Ok("click " + Reward + "list/0");
            // The second click on entry 1 drops that pick, leaving only entry 0, which is still
            // enough to confirm.
            Ok("click " + Reward + "list/1");
            Ok("click " + Reward + "list/1");
            Assert.True(panel.m_Button_Confirm.enabled);

            // Refresh: a new offer for the run's one chance, and one more reward used.
            var first = Main.Game.Data.ConstructionData.PluginRewardList.Select(p => p.Setting).ToList();
            int rewards = Main.Game.Data.SystemPluginRewardCount;
            Ok("click " + Reward + "Button_Refresh");
            // The refresh uses up the run's single chance and also takes one reward from the
            // count.
            Assert.Equal((0, rewards - 1), (Main.Game.Data.SystemPluginRefreshChances, Main.Game.Data.SystemPluginRewardCount));
            Assert.Empty(Main.Game.Data.ConstructionData.PluginRewardList.Select(p => p.Setting).Intersect(first));
            Assert.False(panel.m_Button_Refresh.enabled);
            // Refreshing clears the picks, so confirm is off again.
            Assert.False(panel.m_Button_Confirm.enabled);

            // The setting of entry 2 is read before the click, so it can be matched against the
            // inventory afterwards.
            var taken = Main.Game.Data.ConstructionData.PluginRewardList[2].Setting;
            Ok("click " + Reward + "list/2");
            // The pools are empty now: a further reward offers nothing and is dropped.
            Main.Game.Data.SystemPluginRewardCount = 1;
            Ok("click " + Reward + "Button_Confirm");
            Assert.Equal(nameof(FSM_Main.State_Game_Construction.State_Idle), State);
            Assert.Equal(0, Main.Game.Data.SystemPluginRewardCount);
            // Only the pick made after the refresh reaches the inventory; the picks from the first
            // offer were cleared.
            Assert.Equal(new[] { taken }, Main.Game.Inventory.SystemPlugins.Select(p => p.Setting));

            Ok("key I");
            Assert.True(UIManager.Inst.UIView_Game_Construction.m_UIPanel_SystemPlugin.visible);
            Assert.Equal(1, UIManager.Inst.UIView_Game_Construction.m_UIPanel_SystemPlugin.m_List.numChildren);
            Assert.Empty(Errors);
        }
    }
}
