/*
 * Runs the construction phase between battles, where the player draws turret cards, claims system
 * plugins, and places, upgrades, crafts and removes buildings and tile groups. Start and End
 * bracket the phase, and Update runs each frame for the UI tick and two idle and dialogue timers.
 * Supply, plugin and card-drawn state lives in the saved SaveData under
 * Game.Data.ConstructionData. Terrain.Data.NewAddedBuildable records what was placed this phase,
 * which limits what TryRemove may take back and where End opens fog. The phase moves on by sending
 * FSM signals such as DrawCard, Success, Cancel and StartBattle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildingSystem;
using DataSystem;
using EquipmentSystem;
using Fields;
using static FSM_Main;
using Newtonsoft.Json;
using UISystem;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.PoolSystem;
using Utility.Random;
using static FSM_Main.State_Game_Construction.Signals;
using static FSM_Main.Signals;
using static FSM_Main.State_Game_Battle.Signals;
using static FSM_Main.State_Game_Terrain.Signals;
using static TerrainSystem.TileGroup;
using Random = UnityEngine.Random;

// 这里只处理有关布线流程的部分
// 有关战斗流程的部分在 Game_Battle.cs

public class Game_Construction
{
    /// <summary>
    /// Pointer position from the previous frame, which AFKDetector compares against to decide
    /// whether the player is idle.
    /// </summary>
    Vector2 lastMousePosition;
    /// <summary>
    /// afkTimer counts seconds the pointer has not moved; timeSinceLastShowDialogueEntry is seconds
    /// since the UI last showed a dialogue entry, or 0 when none has been shown.
    /// </summary>
    public float afkTimer, timeSinceLastShowDialogueEntry;

    Game Game => Main.Game;
    TerrainSystem.TerrainObject Terrain => Game.Terrain;
    Inventory Inventory => Game.Inventory;
    /// <summary>
    /// Construction-specific save section, so supply cards, flips and plugin offers survive a save
    /// and load.
    /// </summary>
    SaveData Data => Game.Data.ConstructionData;

    public Vector2Int? MouseCoord => Game.MouseCoord;
    /// <summary>
    /// Set by Build_Update to the mouse coordinate only when the preview object can be placed
    /// there, otherwise null.
    /// </summary>
    public Vector2Int? BuildCoord { get; private set; }
    /// <summary>
    /// Preview object spawned by Build_Start; owned here until Build_TryPlace hands it to the
    /// terrain or Build_End despawns it.
    /// </summary>
    public IBuildable OnBuildObject { get; private set; }
    public UPRef<Building> SelectedBuilding { get; private set; }
    public Equipment SelectedEquipment { get; set; }

    public bool InConstruction { get; set; }

    /// <summary>
    /// The reset block runs only for a game that was not just loaded, so a restored save keeps its
    /// pending cards, plugin offers and new-added list; arrow display and timers reset on every
    /// start.
    /// </summary>
    public void Start()
    {
        InConstruction = true;
        ClearSelection();
        if (Game.IsLoaded is false)
        {
            Supply_Clear();
            Plugin_Clear();
            // Emptying this list here means only objects placed from now on count as removable by
            // TryRemove and reveal fog in End.
            Terrain.Data.NewAddedBuildable.Clear();

            foreach (var buildingRef in Terrain.Data.BuildingRefs)
            {
                buildingRef.Component?.OnConstructionStart(Game);
            }

            DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_OnConstructionStart);
        }

        Terrain.PathIndicator.EnableArrow = true;
        Main.GameLog.ConstructionStart();
        afkTimer = timeSinceLastShowDialogueEntry = 0;
    }

    /// <summary>
    /// Tile groups placed during the phase open fog around themselves with MapVisualRange, and
    /// regions are retested after each one; buildings in the list are skipped, and the list is
    /// cleared so the next phase starts empty.
    /// </summary>
    public void End()
    {
        foreach (var item in Terrain.Data.NewAddedBuildable)
        {
            if (item is TerrainSystem.TileGroup tileGroup)
            {
                Terrain.Data.OpenFog(tileGroup.UPRef, Game.GameSetting.MapVisualRange);
                Terrain.Data.Trigger_TestRegions();
            }
        }
        Terrain.Data.NewAddedBuildable.Clear();

        Terrain.PathIndicator.EnableArrow = false;
        Main.GameLog.ConstructionEnd();
        DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_OnConstructionEnd);
        InConstruction = false;
    }

    /// <summary>
    /// Called once per frame during construction: UI tick first, then the idle timer, then the
    /// dialogue timer.
    /// </summary>
    public void Update()
    {
        UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnConstructionTick);
        AFKDetector();
        ShowDialogueDetector();
    }

    // 检测玩家是否摆烂
    private void AFKDetector()
    {
        // Exact equality, so any pointer motion at all resets the idle timer to zero.
        if (lastMousePosition == FairyGUI.Stage.inst.touchPosition)
        {
            afkTimer += Time.deltaTime;
        }
        else
        {
            afkTimer = 0;
        }
        lastMousePosition = FairyGUI.Stage.inst.touchPosition;
    }

    /// <summary>
    /// A stored dialogue time within 0.01 of zero is treated as "none shown" and yields 0;
    /// otherwise it is elapsed level time since the entry, e.g. shown at 12.0 and now 15.5 gives
    /// 3.5.
    /// </summary>
    private void ShowDialogueDetector() =>
        timeSinceLastShowDialogueEntry = Math.Abs(UIManager.Inst.timeShowDialogueEntry) < 0.01f ? 0 :
            Time.timeSinceLevelLoad - UIManager.Inst.timeShowDialogueEntry;

    private void UpdatePathField()
    {
        Game.Terrain.UpdatePathField();
    }
    /// <summary>
    /// Swaps one building for another at the same coordinate and orientation. If the old one was
    /// placed this phase, the new one takes its place in the new-added list so it stays removable.
    /// The old building is removed before the new one is added so the coordinate is free. With
    /// keepEquipments, turret equipment is moved across before the old building is despawned last.
    /// </summary>
    private void ReplaceBuilding(UPRef<Building> from, UPRef<Building> to, bool keepEquipments)
    {
        if (from == null || to == null)
        {
            Debug.LogWarning("ReplaceBuilding : from == null || to == null");
            return;
        }
        to.Component.LocalOrientation = from.Component.LocalOrientation;
        var coord = from.Component.Coord;
        var newAddedBuildables = Terrain.Data.NewAddedBuildable;
        if (newAddedBuildables.Contains(from.Component))
        {
            newAddedBuildables.Remove(from.Component);
            newAddedBuildables.Add(to.Component);
        }
        Terrain.Data.RemoveBuilding(from, true, false);
        Terrain.Data.AddBuilding(coord, to, false, true);

        if (keepEquipments)
        {
            if (from.Component is Building_Turret turret_Old &&
                to.Component is Building_Turret turret_New)
            {
                // Iterates a pooled copy because RemoveEquipment changes the old turret's list;
                // RemoveExtraEquipment then trims what the new turret cannot hold.
                using (var buffer = BufferList<Equipment>.Spawn(turret_Old.Equipments))
                    foreach (var eq in buffer)
                    {
                        turret_Old.RemoveEquipment(eq, false, false, true);
                        turret_New.AddEquipment(eq);
                    }
                turret_New.RemoveExtraEquipment(true);
            }
        }

        UIManager.Inst.OnBuildingReplace(from, to);
        from.Despawn();
    }

    /// <summary>
    /// Flip allowance comes from the game context field and is 0 when the field has no value.
    /// </summary>
    public int MaxFlipCount =>
        Game.Context.GetValue(F_Game.Game_Supply_FlipChances, FieldComponents.Base).AsInt(0);
    public int TotalSupplyChoices => 9;
    public int Supply_FlippedCount => Data.SupplyFlipedIndices.Count;
    /// <summary>
    /// Done once flips reach either the allowance or all 9 cards: allowance 3 with 3 flipped is
    /// done, and allowance 12 is done at 9.
    /// </summary>
    public bool Supply_FlipDone => Supply_FlippedCount >= MaxFlipCount || Supply_FlippedCount >= TotalSupplyChoices;
    /// <summary>
    /// Any flipped card means a draw is in progress, which blocks CanStartBattle.
    /// </summary>
    public bool Supply_IsTaking => Supply_FlippedCount > 0;
    public bool Supply_IsInited => Data.SupplyList.Count > 0;

    /// <summary>
    /// Fills the list with 9 turret settings chosen by weight from the current supply level, unless
    /// a list already exists; forced rebuilds it. The UI is refreshed in both cases.
    /// </summary>
    public void Supply_TryInit(bool forced = false)
    {
        if (Data.SupplyList.Count is 0 || forced)
        {
            Supply_Clear();
            var levelSettings = Game.Data.SupplyLevelSetting;

            var turretSettings = Main.GameSetting.BuildingSettings_ByType[BuildingSetting.BuildingTypes.Turret];
            for (int i = 0; i < TotalSupplyChoices; i++)
            {
                var buildingSetting = SystemRandom.Inst.GetWeightedElement(
                    turretSettings,
                    levelSettings.GetWeight);

                // With the banned-category modifier on, a card whose name contains that category
                // is rerolled up to 50 times; after that the last roll is kept as it is.
                if (Game.Context.GetValue(F_Game.Game_CannotDrawnCertainCard, FieldComponents.Base).AsBool(false)
                    && !string.IsNullOrEmpty(Game.Data.CannotDrawnCardCategory))
                {
                    int limit = 50;
                    while (buildingSetting.SettingName.Contains(Game.Data.CannotDrawnCardCategory))
                    {
                        buildingSetting = SystemRandom.Inst.GetWeightedElement(
                        turretSettings,
                        levelSettings.GetWeight);
                        limit--;
                        if (limit <= 0)
                            break;
                    }
                }
                Data.SupplyList.Add(buildingSetting);
            }
        }
        Supply_UpdateUI();
    }

    /// <summary>
    /// An already flipped index is a no-op with no UI refresh. The reveal-all modifier flips every
    /// index at once, and the HashSet keeps each index once.
    /// </summary>
    public void Supply_Flip(int index)
    {
        if (Data.SupplyFlipedIndices.Contains(index))
            return;

        if(Game.Context.GetValue(F_Game.Game_RevealAllSupplyCards, FieldComponents.Base).AsBool(false))
        {
            for (int i = 0; i < Data.SupplyList.Count; i++)
            {
                Data.SupplyFlipedIndices.Add(i);
            }
        }
        else
        {
            Data.SupplyFlipedIndices.Add(index);
        }

        Supply_UpdateUI();
    }

    /// <summary>
    /// Logs the flipped cards with the chosen one and adds it to inventory. It then pays for the
    /// draw with a free SupplyCount if any remain, else with currency when the context allows it.
    /// </summary>
    public void Supply_Take(BuildingSetting buildingSetting)
    {
        Main.GameLog.RecordSupply(Data.SupplyFlipedIndices.Select(i => Data.SupplyList[i]), buildingSetting);
        StatisticsManager.HasDrawnCardInCurrentLevel = true;
        Data.CardDrew = true;
        Game.Inventory.Add(buildingSetting);

        if (Game.Data.SupplyCount > 0)
            Game.Data.SupplyCount--;
        else if ((bool)Game.Context.GetValue(F_Game.Game_AllowDrawingCardUsingCurrency, FieldComponents.Base))
            Game.DrawingCardUsingCurrency();

        // Resetting the counter restarts the growing loot bonus that TryStartGame gives for
        // skipped draws.
        Game.Data.FastForwardCounter = 0;

        // Cleared before Supply_TryDrawCard so that Supply_TryInit builds a fresh set of 9 for the
        // next draw; if no draw is left, the state machine gets Success.
        Supply_Clear();

        UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnDrawCard);

        UIManager.Inst.UIView_Game_Construction.PlayGainChipAnim();
        UIManager.Inst.UIView_Game_Construction.PlayTearOffThenShowAnim();

        if (Supply_TryDrawCard())
        {
            Supply_TryInit();
        }
        else
        {
            Main.FSMAgent.SendSignal(State_Game_Construction.Signals.Success);
        }
    }

    public void Supply_Clear()
    {
        Data.SupplyList.Clear();
        Data.SupplyFlipedIndices.Clear();
    }

    private void Supply_UpdateUI()
    {
        UIManager.Inst.UIView_Game_Construction.UpdateUI_DrawCard();
    }

    /// <summary>
    /// Uses one plugin reward and offers two Common plugins and one Rare. Each chosen plugin is
    /// removed from the pool so it cannot repeat. A rarity with nothing left only logs, leaving
    /// fewer than three offers. The shuffle varies where the rare one appears.
    /// </summary>
    public void Plugin_Init()
    {
        Plugin_Clear();
        Game.Data.SystemPluginRewardCount--;
        //两个等级一样的系统插件
        void _Plugin_Init(SystemPluginSetting.Rarities rarity)
        {
            var setting = Game.Data.Plugin_GetByRarity(rarity);
            if (setting != null)
            {
                Game.Data.Plugin_RemoveFromPool(setting);
                Data.PluginRewardList.Add(new SystemPluginSystem.SystemPlugin(setting));
            }
            else
            {
                Debug.LogWarning($"Plugin_GetByRarity:{rarity} == null");
            }
        }
        _Plugin_Init(SystemPluginSetting.Rarities.Common);
        _Plugin_Init(SystemPluginSetting.Rarities.Common);
        _Plugin_Init(SystemPluginSetting.Rarities.Rare);

        SystemRandom.Inst.Shuffle(Data.PluginRewardList);
        Plugin_UpdateUI();
        Main.GameLog.RecordSystemPlugins(Data.PluginRewardList);
    }
    /// <summary>
    /// With nothing to offer, the remaining reward count is zeroed and the phase advances instead
    /// of waiting for a pick.
    /// </summary>
    public void Plugin_CheckHasReward()
    {
        if (Data.PluginRewardList.Count == 0)
        {
            Game.Data.SystemPluginRewardCount = 0;
            Main.FSMAgent.SendSignal(State_Game_Construction.Signals.Success);
        }
    }
    /// <summary>
    /// A null result from TryGet for a bad index is logged; a valid pick is added to inventory and
    /// logged, and the offer list itself is left untouched here.
    /// </summary>
    public void Plugin_Take(int index)
    {
        var plugin = Data.PluginRewardList.TryGet(index);
        if (plugin != null)
        {
            Game.Inventory.Add(plugin);
            Main.GameLog.RecordSystemPlugin_Take(plugin);
        }
        else
        {
            Debug.LogWarning($"index ={index} of PluginRewardList is invalid");
        }
    }

    public void Plugin_Clear()
    {
        Data.PluginRewardList.Clear();
    }

    private void Plugin_UpdateUI()
    {
        UIManager.Inst.UIView_Game_Construction.UpdateUI_PluginReward();
    }

    public void ClearSelection()
    {
        SelectedBuilding = null;
    }


    /// <summary>
    /// Needs the mouse over a coordinate that fog has revealed; an empty tile returns false and
    /// keeps the previous selection.
    /// </summary>
    public bool TrySelectBuilding()
    {
        if (MouseCoord == null)
        {
            return false;
        }
        if (!Game.Terrain.Data.IsVisible(MouseCoord.Value))
        {
            return false;
        }

        //合成模式  选取  建筑
        var building = Terrain.Data.GetBuilding(MouseCoord.Value); ;

        if (building.Component == null)
        {
            return false;
        }
        SelectedBuilding = building;
        return true;
    }
    public void RotateSelectedBuilding()
    {
        var building = SelectedBuilding.Component;
        if (building != null)
        {
            building.TryRotate();
        }
    }

    /// <summary>
    /// On success the selection follows the spawned upgrade, which stays default when the upgrade
    /// replaced a tile group instead.
    /// </summary>
    public bool TryUpgradeSelectedBuilding()
    {
        if (TryUpgradeBuilding(SelectedBuilding, out var building))
        {
            SelectedBuilding = building;
            return true;
        }
        return false;
    }
    public bool TryUpgradeBuilding(UPRef<Building> buildingRef_Current, bool costCurrency = true, bool forceUpgrade = false)
    {
        return TryUpgradeBuilding(buildingRef_Current, out var _, costCurrency, forceUpgrade);
    }
    /// <summary>
    /// forceUpgrade checks only that an upgrade exists (HasUpgrade) rather than CanUpgrade.
    /// Currency is paid before the upgrade runs; with negative money allowed the cost is always
    /// subtracted, e.g. currency 10 and cost 15 gives -5, otherwise it returns false.
    /// </summary>
    public bool TryUpgradeBuilding(UPRef<Building> refBuilding_Current, out UPRef<Building> refBuilding_Upgrade, bool costCurrency = true, bool forceUpgrade = false)
    {
        refBuilding_Upgrade = default;

        var building = refBuilding_Current.Component;
        if (building == null)
        {
            return false;
        }
        if (forceUpgrade)
        {
            if (building.HasUpgrade is false)
            {
                return false;
            }
        }
        else
        {
            if (building.CanUpgrade is false)
            {
                return false;
            }
        }

        if (costCurrency)
        {
            //消耗货币
            //正数判断
            if (Game.Context.GetValue(F_Game.Game_AllowNegativeMoney, FieldComponents.Base).AsBool(false) is true
                || building.UpgradeCost <= Game.Data.Currency)
                Game.Data.Currency -= building.UpgradeCost;
            else
                return false;
        }

        // 检查 UpgradeTargetTileGroup
        if (building.UpgradeTargetIsTileGroup)
        {
            // The building's tile group is replaced by the upgrade tile group at the same
            // coordinate while the building itself stays. The new group is recorded as placed this
            // phase, so it is removable and opens fog at End.
            var tileGroupRef = building.TileGroupRef;
            if (tileGroupRef)
            {
                var tileGroup = tileGroupRef.Component;
                var prevCoord = tileGroup.Coord;
                var setting_tileGroup = building.UpgradeTargetTileGroup;
                var tileGroupRef_new = TerrainSystem.TileGroup.Spawn(setting_tileGroup);
                Game.Terrain.Data.RemoveTileGroup(tileGroupRef);
                Game.Terrain.Data.AddTileGroup(prevCoord, tileGroupRef_new);
                tileGroupRef.Despawn();

                Build_Record(tileGroupRef_new.Component);
                Main.GameLog.RecordUpgradeTileGroup(tileGroup.Setting, setting_tileGroup, building.UpgradeCost);
            }
        }
        else
        {
            // The effect plays on the old building before it is swapped; the met-building
            // statistic is set only when the spawned upgrade is valid, and equipment carries over.
            building.SpawnUpgrade_Effect();

            refBuilding_Upgrade = Building.Spawn(building.UpgradeTarget);
            if (refBuilding_Upgrade.IsValid)
            {
                StatisticsManager.Set_Building_hasMet(refBuilding_Upgrade.Component.Setting.SettingName, true);
            }

            ReplaceBuilding(refBuilding_Current, refBuilding_Upgrade, true);
            UpdateUI_CraftTable();

            Main.GameLog.RecordUpgradeTurret(building.Setting, refBuilding_Upgrade.Component.Setting, building.UpgradeCost);
        }
        return true;
    }


    /// <summary>
    /// Craft buffers filled by GetCraftComponents through CanCraftWithSelectedBuilding and read by
    /// ExecuteCraftWithSelectedBuilding, so a check must come right before execution.
    /// </summary>
    public readonly HashSet<Building> craftBuffer_OnTerrain = new();
    private readonly HashSet<BuildingSetting> craftBuffer_InInventory = new();
    private readonly HashSet<(Item, int)> craftBuffer_UniversalItem = new();
    /// <summary>
    /// Counts copies reserved per inventory setting, since the HashSet beside it can hold each
    /// setting only once.
    /// </summary>
    private readonly Dictionary<BuildingSetting, int> craftCount_InInventory = new();
    /// <summary>
    /// Matches each recipe component in order: the fixed component first, then one unclaimed
    /// terrain building with that setting, then one more inventory copy if the count covers it. For
    /// example, recipe A, A, B with 2 A in inventory and no B reserves A twice, leaves one short,
    /// and fills it with a universal item if any exist.
    /// </summary>
    public bool GetCraftComponents(BuildingCraftSetting craftSetting,
                                  HashSet<Building> buffer_OnTerrain,
                                  HashSet<BuildingSetting> buffer_InInventory,
                                  HashSet<(Item, int)> buffer_UniversalItem,
                                  Building fixedComponent = null)
    {
        buffer_OnTerrain.Clear();
        buffer_InInventory.Clear();
        buffer_UniversalItem.Clear();
        canUseUniversalItemToCraft = false;
        craftCount_InInventory.Clear();
        if (craftSetting == null)
        {
            return false;
        }
        // With no fixed component the fixed slot counts as already filled; otherwise it fills at
        // most one matching slot.
        var fixFilled = fixedComponent == null;

        //检查是否满足合成条件
        // 优先考虑场上建筑，其次库存
        // 然后考虑万能零件
        foreach (var component in craftSetting.Components)
        {
            if (!fixFilled && component.FixedIngredient == fixedComponent.Setting)//固定配方
            {
                fixFilled = true;
                buffer_OnTerrain.Add(fixedComponent);
            }
            else
            {
                bool alreadyHas = false;
                foreach (var building in Terrain.Data.BuildingRefs)
                {
                    if (building && !buffer_OnTerrain.Contains(building.Component))
                    {
                        if (building.Component.Setting == component.FixedIngredient)
                        {
                            buffer_OnTerrain.Add(building.Component);
                            alreadyHas = true;
                            break;
                        }
                    }
                }
                if (!alreadyHas)
                {
                    craftCount_InInventory.TryGetValue(component.FixedIngredient, out var reserved);
                    if (Inventory.GetItem(component.FixedIngredient) is Item item &&
                        item.Category == Item.Categorys.Building &&
                        item.Count >= reserved + 1)
                    {
                        buffer_InInventory.Add(component.FixedIngredient);
                        craftCount_InInventory[component.FixedIngredient] = reserved + 1;
                    }
                }
            }
        }
        // 处理万能零件
        using (var buffer = BufferSet<Item>.Spawn(Game.Inventory.UniversalItems))
        {
            // Shortfall is covered greedily by universal items in set order, with partial use
            // stored as (item, count). If they cannot cover it, the result is false and the
            // terrain and inventory buffers keep their partial matches.
            var result = buffer_OnTerrain.Count + craftCount_InInventory.Values.Sum();
            if (result >= craftSetting.Components.Count)
            {
                return true;
            }

            var totalCount = buffer.Sum(item => item.Count);
            var needCount = craftSetting.Components.Count - result;
            if (totalCount >= needCount)
            {
                foreach (var item in buffer)
                {
                    if (needCount > 0)
                    {
                        var comsumeCount = Mathf.Min(item.Count, needCount);
                        needCount -= comsumeCount;
                        buffer_UniversalItem.Add((item, comsumeCount));
                    }
                }
                canUseUniversalItemToCraft = true;
                // 需要使用的万能零件已添加到buffer
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Set by GetCraftComponents when universal items are needed, so TryCraftWithSelectedBuilding
    /// asks for confirmation first.
    /// </summary>
    bool canUseUniversalItemToCraft;
    /// <summary>
    /// Any pending placement preview is cancelled first. With universal items the craft runs only
    /// if the player confirms, yet true is returned at once, and the buffers are used as they stand
    /// at confirmation.
    /// </summary>
    public bool TryCraftWithSelectedBuilding(BuildingCraftSetting craftSetting)
    {
        if (CanCraftWithSelectedBuilding(craftSetting))
        {
            Main.Game.Construction.Build_End();

            if (canUseUniversalItemToCraft)
            {
                UIManager.Inst.ShowConfirmPopup2Option("是否使用万能零件合成", "是", "否",
                yesAction: () =>
                    ExecuteCraftWithSelectedBuilding(craftSetting), noAction: null);
            }
            else
            {
                ExecuteCraftWithSelectedBuilding(craftSetting);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys each claimed terrain building (effect, turret event, equipment stripped, removed,
    /// despawned). It then takes the reserved counts from inventory, consumes the universal items,
    /// and adds the product to inventory.
    /// </summary>
    private void ExecuteCraftWithSelectedBuilding(BuildingCraftSetting craftSetting)
    {
        foreach (var building in craftBuffer_OnTerrain)
        {
            building.SpawnCraft_Effect();
            if (building is Building_Turret turret)
                DataFieldContextEX_EventAction.InvokeEvent(turret.Context, Events_Turret.Turret_OnCraft);
            (building as Building_Turret)?.RemoveAllEquipments();
            Terrain.Data.RemoveBuilding(building.UPRef, true);
            building.UPRef.Despawn();

            UpdateUI_CraftTable();
        }
        foreach (var ingredient in craftBuffer_InInventory)
        {
            Inventory.Remove(ingredient, craftCount_InInventory[ingredient]);
        }
        foreach (var (item, num) in craftBuffer_UniversalItem)
        {
            Game.Inventory.Remove(item, num);
        }
        Inventory.Add(craftSetting.Product.FixedIngredient);

        UpdateUI_CraftTable();

        Main.GameLog.RecordCraftTurret(craftSetting);

        DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_OnTurretCraft);
    }

    /// <summary>
    /// The selected building is passed as the fixed component so it fills a matching recipe slot
    /// before any other building.
    /// </summary>
    public bool CanCraftWithSelectedBuilding(BuildingCraftSetting craftSetting) =>
        GetCraftComponents(craftSetting, craftBuffer_OnTerrain, craftBuffer_InInventory, craftBuffer_UniversalItem, SelectedBuilding.Component);

    /// <summary>
    /// Tries the building under the mouse first. Otherwise it removes the tile group only if it was
    /// placed this phase, together with any new buildings on it, refunding each when returnItem is
    /// set.
    /// </summary>
    public bool TryRemove(bool returnItem)
    {
        if (MouseCoord is not Vector2Int coord)
            return false;

        var terrain = Terrain.Data;

        //尝试去掉建筑
        if (TryRemoveBuilding(terrain.GetBuilding(coord), returnItem))
        {
            return true;
        }

        //尝试去掉地块组
        var ref_TileGroup = terrain.GetTileGroup(coord);
        var tg = ref_TileGroup.Component;

        if (tg)
        {
            //只能移除本次布线新添加的地块以及其上的建筑
            if (Build_IsNewAdded(tg))
            {
                // Iterates a pooled copy because removing buildings changes the tile group's own
                // list.
                using (var buffer = BufferList<UPRef<Building>>.Spawn(tg.Buildings))
                    foreach (var buildingRef in buffer)
                    {
                        var building = buildingRef.Component;
                        if (Build_IsNewAdded(building))
                        {
                            if (returnItem)
                            {
                                Inventory.Add(building.Setting);
                            }
                            (building as Building_Turret)?.RemoveAllEquipments();
                            terrain.RemoveBuilding(buildingRef, true);
                            buildingRef.Despawn();
                        }
                    }
                if (returnItem)
                {
                    Inventory.Add(tg.Setting);
                }

                terrain.RemoveTileGroup(ref_TileGroup);
                ref_TileGroup.Component?.SpawnVFXRemove();
                ref_TileGroup.Despawn();
                UpdateUI_CraftTable();

                UIManager.Inst.PlaySound_RemoveBuilding();
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// CanRemove removes at once with an optional refund. CanDelete instead shows a confirmation
    /// that removes without refund and sends Cancel, and returns false because removal is still
    /// pending.
    /// </summary>
    public bool TryRemoveBuilding(UPRef<Building> buildingRef, bool returnItem)
    {
        var building = buildingRef.Component;

        if (building)
        {
            //如果能去掉，就去掉
            if (building.CanRemove)
            {
                if (returnItem)
                {
                    Inventory.Add(building.Setting);
                }
                RemoveBuilding(buildingRef, building);
                return true;
            }
            else if (building.CanDelete)
            {
                UIManager.Inst.ShowConfirmPopup2Option(
                    "是否删除", "是", "否",
                    yesAction: () =>
                    {
                        RemoveBuilding(buildingRef, building);
                        Main.FSMAgent.SendSignal(State_Game_Construction.Signals.Cancel);
                    },
                    noAction: null);
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Turret equipment is stripped unless the turret shares equipment and another sharing turret
    /// remains; with two sharing turrets the count is 2 and equipment stays, while at 1 or fewer it
    /// is stripped.
    /// </summary>
    public void RemoveBuilding(UPRef<Building> buildingRef, Building building)
    {
        if (building is Building_Turret bt)
        {
            if (bt.ShareEquipment == false || Main.Game.Terrain.Data.BuildingRefs_Turret.Count(r => r.Component is Building_Turret turret && turret.ShareEquipment) <= 1)
                bt.RemoveAllEquipments();
        }
        Terrain.Data.RemoveBuilding(buildingRef, true);
        buildingRef.Component?.SpawnVFXRemove();
        buildingRef.Despawn();
        UpdateUI_CraftTable();
        UIManager.Inst.PlaySound_RemoveBuilding();
    }

    /// <summary>
    /// Opt-in serialization: only properties marked JsonProperty are saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SaveData
    {
        [JsonProperty]
        public bool CardDrew { get; set; }

        [JsonProperty]
        public List<BuildingSetting> SupplyList { get; } = new();
        [JsonProperty]
        public HashSet<int> SupplyFlipedIndices { get; } = new();

        [JsonProperty]
        public List<SystemPluginSystem.SystemPlugin> PluginRewardList { get; } = new();
    }

    /// <summary>
    /// Iterates a pooled copy so the loop does not depend on the spawner set while removals run;
    /// spawners that can only be deleted open a confirmation instead.
    /// </summary>
    public void RemoveAllSpawner()
    {
        using (var buffer = BufferSet<UPRef<Building>>.Spawn(Game.Battle.Buildings_Spawner))
            foreach (var spawner in buffer)
            {
                TryRemoveBuilding(spawner, true);
            }
    }

    //添加物体
    public void Build_Start(IBuildableSetting context)
    {
        if (context is TileGroupSetting)//添加地块组设定
        {
            OnBuildObject = TerrainSystem.TileGroup.Spawn(context as TileGroupSetting).Component;
        }
        else if (context is BuildingSetting)//添加建筑
        {
            OnBuildObject = Building.Spawn(context as BuildingSetting).Component;
        }
    }

    /// <summary>
    /// Despawns a preview that was never placed; placed objects are already detached by
    /// Build_TryPlace.
    /// </summary>
    public void Build_End()
    {
        if (OnBuildObject != null)
        {
            OnBuildObject.Despawn();
            OnBuildObject = null;
        }
    }

    /// <summary>
    /// Runs each frame while placing: the preview snaps to the mouse coordinate only where
    /// placement is allowed, else it gets null.
    /// </summary>
    public void Build_Update()
    {
        BuildCoord = OnBuildObject?.CanViewPlace(Terrain, MouseCoord) is true ? MouseCoord : null;
        OnBuildObject?.UpdatePosition(Terrain, BuildCoord);
    }

    public void Build_Rotate()
    {
        OnBuildObject?.Rotate();
    }

    /// <summary>
    /// On success the object is recorded as new and detached from OnBuildObject so Build_End will
    /// not despawn it. One of the item selected in the UI is taken from inventory. Ground and
    /// platform tile groups raise their own UI events.
    /// </summary>
    public bool Build_TryPlace()
    {
        if (OnBuildObject?.TryPlace(Terrain, BuildCoord) is true)
        {
            var placedObject = OnBuildObject;
            Build_Record(OnBuildObject);
            OnBuildObject = null;

            Game.Inventory.Remove(UIManager.Inst.UIView_Game_Construction.UIItems.SelectedItem, 1);
            UpdateUI_CraftTable();

            UIManager.Inst.PlaySound_PlaceBuilding();
            UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnPlaceObject);

            if (placedObject is TerrainSystem.TileGroup tileGroup)
            {
                switch (tileGroup.Setting.Category)
                {
                    case TileGroupSetting.Categorys.General:
                        break;
                    case TileGroupSetting.Categorys.Ground:
                    case TileGroupSetting.Categorys.Ground_1x1:
                        UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnPlaceGround);
                        break;
                    case TileGroupSetting.Categorys.Platform:
                        UIManager.Inst.InvokeInstantEvent(Events_UI.UI_OnPlacePlatform);
                        break;
                    default:
                        break;
                }
            }
            return true;
        }
        return false;
    }

    void Build_Record(IBuildable buildable)
    {
        Terrain.Data.NewAddedBuildable.Add(buildable);
    }
    bool Build_IsNewAdded(IBuildable buildable)
    {
        return Terrain.Data.NewAddedBuildable.Contains(buildable);
    }

    /// <summary>
    /// Battle needs a core on the terrain, no draw in progress, no ordinary (non-gold) spawner left
    /// in inventory, and every spawner connected.
    /// </summary>
    public bool CanStartBattle()
    {
        if (!Terrain.HasCore)
        {
            return false;
        }
        if (Supply_IsTaking)
        {
            return false;
        }
        var spawnerSetting = Game.GameSetting.BuildingSettings_ByType[BuildingSetting.BuildingTypes.Spawner].FirstOrDefault(s => s.IsGoldSpawner is false);
        if (Inventory.GetCount(spawnerSetting) > 0)
        {
            return false;
        }
        if (!Terrain.Data.AllSpawnerConnected())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Skipping the draw increments FastForwardCounter and adds it to LootLevel, so consecutive
    /// skips add 1, then 2, then 3, which is 6 in all. Supply_Take resets the counter.
    /// </summary>
    public bool TryStartGame()
    {
        if (CanStartBattle())
        {
            if (!Data.CardDrew)
            {
                Game.Data.FastForwardCounter++;
                Game.Data.LootLevel += Game.Data.FastForwardCounter;
            }

            Main.FSMAgent.SendSignal(FSM_Main.Signals.StartBattle);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing at max level; otherwise it pays the current level's upgrade cost (0 when free),
    /// or always pays when negative money is allowed, then raises the level.
    /// </summary>
    public bool Supply_TryUpgradeLevel(bool forFree = false)
    {
        if (Game.Data.IsAtMaxSupplyLevel) return false;
        if (Game.Context.GetValue(F_Game.Game_AllowNegativeMoney, FieldComponents.Base).AsBool(false) is true
            || (forFree ? 0 : Game.Data.SupplyLevelSetting.UpgradeCost) <= Game.Data.Currency)
        {
            Game.Data.Currency -= forFree ? 0 : Game.Data.SupplyLevelSetting.UpgradeCost;
            Game.Data.SupplyLevel++;
            Main.GameLog.RecordSupplyUpgrade(Game.Data.SupplyLevel, forFree ? 0 : Game.Data.SupplyLevelSetting.UpgradeCost);
        }
        else return false;
        return true;
    }

    /// <summary>
    /// Clears the card list selection to -1 so no card starts selected, then sends DrawCard.
    /// </summary>
    public bool Supply_TryDrawCard()
    {
        if (Game.CanDrawCard())
        {
            UIManager.Inst.UIView_Game_Construction.m_UIPanel_DrawCard.m_list.selectedIndex = -1;
            Main.FSMAgent.SendSignal(State_Game_Construction.Signals.DrawCard);
            return true;
        }
        return false;
    }

    public void UpdateUI_CraftTable()
    {
        UIManager.Inst.UIView_Game_Construction.UpdateUI_CraftTable();
    }
}
