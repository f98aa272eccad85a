/*
 * Two panels for the construction screen: a detail panel for the selected building and a preview
 * of the building it would become. The public SetBuilding stores the building reference, fills the
 * name and description, decides which action buttons are visible and rebuilds the function list
 * from them. Every frame, OnUpdate rereads turret stats and the slot count so values stay current
 * even without events. Button clicks go to Main.Game.Construction, and success usually ends in a
 * Cancel signal to the state machine. Hovering upgrade or switch fills the preview panel, which
 * spawns a temporary building to read its stats. TryGetCraftSetting fills one shared set of
 * eligible recipes, which the craft handlers and the eligible-recipe popup read.
 */
namespace UIPackage_Main
{
    using System.Collections.Generic;
    using System.Linq;
    using FairyGUI;
    using FairyGUI.Utils;
    using Fields;
    using UISystem;
    using Utility;
    using Utility.PoolSystem;

    /// <summary>
    /// Binds its children by index when built from the package layout, then keeps a reference to
    /// the building being shown in _buildingRef.
    /// </summary>
    public class UI_UIPanel_Building : GComponent
    {
        /// <summary>
        /// Page 0 is the turret layout and page 1 is used for all other buildings; SetBuilding
        /// picks the page.
        /// </summary>
        public Controller m_Controller_BuildingType;
        public GTextField m_Label_Desc;
        public GList m_List_EquipmentSlots;
        public GButton m_Button_Close;
        public GTextField m_Label_Name;
        public GTextField m_Label_Id;
        public GTextField m_Label_Attack;
        public GTextField m_Label_AttackInterval;
        public GTextField m_Label_CritChance;
        public GTextField m_Label_CritDamage;
        public GGroup m_Up;
        public GList m_GList_Functions;
        public GButton m_Btn_Craft;
        public GButton m_Btn_Upgrade;
        public GButton m_Btn_SwitchBuilding;
        public GButton m_Btn_Remove;
        public GGroup m_Down;
        /// <summary>
        /// Embedded preview panel; it is hidden by default here and shown only while the upgrade or
        /// switch button is hovered.
        /// </summary>
        public UI_UIPanel_Building_Upgrade m_UIPanel_Building_Upgrade;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1qjt9s";

        /// <summary>
        /// Builds the component by package and component name; the cast throws if the package
        /// creates a different type for that name.
        /// </summary>
        public static UI_UIPanel_Building CreateInstance()
        {
            return (UI_UIPanel_Building)UIPackage.CreateObject("UIPackage_Main", "UIPanel_Building");
        }

        public UI_UIPanel_Building()
        {
        }

        /// <summary>
        /// Child indices must match the order in the package layout; children 0, 1 and 11 to 14 are
        /// not bound to fields. OnCreate runs last so that handlers attach to children that are
        /// already resolved.
        /// </summary>
        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_BuildingType = GetControllerAt(0);
            m_Label_Desc = (GTextField)GetChildAt(2);
            m_List_EquipmentSlots = (GList)GetChildAt(3);
            m_Button_Close = (GButton)GetChildAt(4);
            m_Label_Name = (GTextField)GetChildAt(5);
            m_Label_Id = (GTextField)GetChildAt(6);
            m_Label_Attack = (GTextField)GetChildAt(7);
            m_Label_AttackInterval = (GTextField)GetChildAt(8);
            m_Label_CritChance = (GTextField)GetChildAt(9);
            m_Label_CritDamage = (GTextField)GetChildAt(10);
            m_Up = (GGroup)GetChildAt(15);
            m_GList_Functions = (GList)GetChildAt(16);
            m_Btn_Craft = (GButton)GetChildAt(17);
            m_Btn_Upgrade = (GButton)GetChildAt(18);
            m_Btn_SwitchBuilding = (GButton)GetChildAt(19);
            m_Btn_Remove = (GButton)GetChildAt(20);
            m_Down = (GGroup)GetChildAt(21);
            m_UIPanel_Building_Upgrade = (UI_UIPanel_Building_Upgrade)GetChildAt(22);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);

            OnCreate();
        }
        
        void OnCreate()
        {
            // The switch button reuses the upgrade hover handlers below, so both buttons preview
            // the building's UpgradeTarget.
            m_Btn_Upgrade.onClick.Add(OnBtnClicked_Upgrade);
            m_Btn_SwitchBuilding.onClick.Add(OnBtnClicked_SwitchBuilding);
            m_Btn_Craft.onClick.Add(OnBtnClicked_Craft);
            m_Btn_Remove.onClick.Add(OnBtnClicked_Remove);
            // Closing does not hide the panel directly; it sends Cancel to the construction state
            // and leaves the rest to that state.
            m_Button_Close.onClick.Add(() => Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel));
            
            m_Btn_Upgrade.onRollOver.Add(OnRollOver_Btn_Upgrade);
            m_Btn_Upgrade.onRollOut.Add(Hide_UIPanel_Building_Upgrade);
            m_Btn_SwitchBuilding.onRollOver.Add(OnRollOver_Btn_Upgrade);
            m_Btn_SwitchBuilding.onRollOut.Add(Hide_UIPanel_Building_Upgrade);
            m_Btn_Craft.onRollOver.Add(OnRollOver_Btn_Craft);
            m_Btn_Craft.onRollOut.Add(OnRollOut_Btn_Craft);
            
            m_List_EquipmentSlots.onClickItem.Add(OnItemClicked_EquipmentSlots);
            m_List_EquipmentSlots.onRightClickItem.Add(OnItemRightClicked_EquipmentSlots);
            m_List_EquipmentSlots.itemRenderer = ItemRenderer_EquipmentSlots;
            // Dropping onto the slot list goes through the same handler as clicking, so a drop
            // equips the backpack's selected item.
            m_List_EquipmentSlots.onDrop.Add(OnItemClicked_EquipmentSlots);

            // With opaque off on the panel and the list, clicks on their empty areas reach the
            // objects underneath.
            opaque = false;
            m_List_EquipmentSlots.opaque = false; // Pass through mouse event
        }

        UI_UIPanel_Building_Upgrade UIPanel_Building_UpgradeTarget => m_UIPanel_Building_Upgrade;

        /// <summary>
        /// The preview's SetBuilding returns false for a null target, including when no building is
        /// bound, so the preview stays hidden then.
        /// </summary>
        void OnRollOver_Btn_Upgrade()
        {
            if (UIPanel_Building_UpgradeTarget.SetBuilding(_buildingRef.Component?.UpgradeTarget))
            {
                Show_UIPanel_Building_Upgrade();
            }
        }

        UI_UIPanel_EligibleCraftSettings Panel_EligibleCraftSettings => SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.Panel_EligibleCraftSettings;

        /// <summary>
        /// The list shown is whatever the last TryGetCraftSetting call left in
        /// EligibleCraftSettings; SetBuilding makes that call when it decides whether the craft
        /// button is visible.
        /// </summary>
        void OnRollOver_Btn_Craft()
        {
            GRoot.inst.ShowTooltipsWin(Panel_EligibleCraftSettings);
            Panel_EligibleCraftSettings.Show(EligibleCraftSettings, Panel_EligibleCraftSettings.Action_OnClickItem_PanelBuilding);
            
        }

        void OnRollOut_Btn_Craft()
        {
            GRoot.inst.HideTooltips();
        }

        /// <summary>
        /// On success the simulated close click sends Cancel and leaves the panel; on failure the
        /// panel stays open. In both cases the preview is hidden because the pointer is still over
        /// the button.
        /// </summary>
        void OnBtnClicked_Upgrade()
        {
            if (Main.Game.Construction.TryUpgradeSelectedBuilding())
                m_Button_Close.SimulateClick();
            
            Hide_UIPanel_Building_Upgrade();
        }

        /// <summary>
        /// Unlike the upgrade handler, this does not close the panel after the attempt; it only
        /// hides the preview.
        /// </summary>
        void OnBtnClicked_SwitchBuilding()
        {
            Main.Game.Construction.TryUpgradeSelectedBuilding();

            Hide_UIPanel_Building_Upgrade();
        }

        /// <summary>
        /// Recomputes the eligible recipes first. With exactly one recipe, unfixed ingredients open
        /// the ingredient chooser and fixed ones craft at once. With several, a chooser popup is
        /// anchored to the craft button. With none, nothing happens.
        /// </summary>
        void OnBtnClicked_Craft()
        {
            if(!Main.Game.Construction.SelectedBuilding.IsValid)
                return;

            // craftSetting is the last eligible recipe, which is the only one when the count is 1.
            if (TryGetCraftSetting(Main.Game.Construction.SelectedBuilding.Component.Setting, out var craftSetting))
            {
                if (EligibleCraftSettings.Count == 1)
                {
                    if (craftSetting.HasUnFixedIngredient())
                    {
                        var panel = SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.Panel_ChooseCraftIngredient;
                        var attach = SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_CraftTable;
                        // The point is in the craft table's local space with x = width and y =
                        // width / 2, so for a width of 200 it is (200, 100), then converted to
                        // root coordinates.
                        var pos = attach.LocalToRoot(
                            new UnityEngine.Vector2(attach.actualWidth, attach.actualWidth / 2),
                            GRoot.inst
                        );
                        // ShowPopup places the popup itself, so SetXY comes after it to override
                        // that placement before the chooser is filled.
                        GRoot.inst.ShowPopup(panel);
                        panel.SetXY(pos.x, pos.y);
                        panel.Show(craftSetting);
                    }
                    else
                    {
                        if (Main.Game.Construction.TryCraftWithSelectedBuilding(craftSetting))
                        {
                            // Closes through the construction view's building panel only if it is
                            // visible, using the same close button path as a manual click.
                            if (SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_Building.visible)
                            {
                                SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_Building.m_Button_Close.SimulateClick();
                            }
                        }
                    }
                }
                else
                {
                    GRoot.inst.ShowPopup(Panel_EligibleCraftSettings, m_Btn_Craft, true);
                    Panel_EligibleCraftSettings.Show(EligibleCraftSettings, Panel_EligibleCraftSettings.Action_OnClickItem_PanelBuilding);
                }
            }
        }

        void OnBtnClicked_Remove()
        {
            // Cancel is sent only when removal succeeds; on failure the panel stays open on the
            // same building.
            if (Main.Game.Construction.TryRemoveBuilding(_buildingRef, true))
                Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel);
        }

        /// <summary>
        /// Created on first use, cleared and refilled by every TryGetCraftSetting call, and passed
        /// to the eligible-recipe popup by the craft handlers.
        /// </summary>
        HashSet<DataSystem.BuildingCraftSetting> eligible_Set;
        HashSet<DataSystem.BuildingCraftSetting> EligibleCraftSettings => eligible_Set??=new HashSet<DataSystem.BuildingCraftSetting>();

        /// <summary>
        /// Clears the shared set before checking the setting, so a null setting also leaves it
        /// empty. For a recipe list [A, B, C] where A and C are eligible, the set becomes {A, C},
        /// craftSetting is C and the result is true. A setting with no list entry returns false.
        /// </summary>
        bool TryGetCraftSetting(DataSystem.BuildingSetting setting, out DataSystem.BuildingCraftSetting craftSetting)
        {
            craftSetting = null;
            bool result = false;

            EligibleCraftSettings.Clear();
            if(setting == null)
                return false;

            if (Main.Game.Data.BuildingSetting_BuildingCraftSettingList_Dict.TryGetValue(setting, out var settingList))
            {
                foreach (var setting1 in settingList)
                {
                    if (IsEligibleCraftSetting(setting1))
                    {
                        craftSetting = setting1;
                        EligibleCraftSettings.Add(setting1);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decides from counts only and consumes nothing.
        /// </summary>
        static bool IsEligibleCraftSetting(DataSystem.BuildingCraftSetting craftSetting)
        {
            // Only the total count of retrievable buildings plus universal items is checked first,
            // as a cheap early exit; if a recipe needs more components than that total, no
            // matching can succeed.
            var retrieveInfo = CMD_RetrieveBuilding.Execute(null, CMD_RetrieveBuilding.Predicate_AlwaysTrue);
            if (craftSetting.Components.Count
                > retrieveInfo.Sum(d => d.count) + Main.Game.Inventory.UniversalItems.Sum(item => item.Count))
                return false;

            // Both buffers are pooled and released by using at the end of the method. remainList
            // starts with the retrieved entries and shrinks as entries are matched.
            using var maySucceedList = BufferList<CMD_RetrieveBuilding.BuildingData>.Spawn();
            using var remainList = BufferList<CMD_RetrieveBuilding.BuildingData>.Spawn(retrieveInfo);
                
            // Greedy match: each component takes the first remaining entry whose setting name
            // matches it. The entry is then removed so no later component can reuse it. Entries
            // without a building setting are skipped.
            foreach (var setting in craftSetting.Components)
            {
                for (int i = 0; i < remainList.Count; i++)
                {
                    var entry = remainList[i];

                    if (entry.buildingSetting is { } config)
                    {
                        if (setting.IsMatch(config.SettingName))
                        {
                            remainList.Remove(entry);
                            maySucceedList.Add(entry);
                            break;
                        }
                    }
                }
            }

            // Each unmatched component can be covered by one universal item. With 4 components, 2
            // matched entries and 2 items, 2 + 2 >= 4 is true; with 1 item, 3 < 4 is false.
            int itemCount = Main.Game.Inventory.UniversalItems.Sum(item => item.Count);

            return (maySucceedList.Count + itemCount >= craftSetting.Components.Count);
        }

        /// <summary>
        /// Only turrets are refreshed each frame; spawners and cores have no per-frame UI, and
        /// nothing runs while no building is bound.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            var building = _buildingRef.Component;
            if (building != null)
            {
                switch (building.Setting.BuildingType)
                {
                    case DataSystem.BuildingSetting.BuildingTypes.Turret:
                    {
                        UpdateUI_Turret(building as BuildingSystem.Building_Turret);
                        break;
                    }
                    case DataSystem.BuildingSetting.BuildingTypes.Spawner:
                        break;
                    case DataSystem.BuildingSetting.BuildingTypes.Core:
                        break;
                }
            }
        }

        /// <summary>
        /// Setting numItems also reruns ItemRenderer_EquipmentSlots for every slot, which keeps
        /// slot icons and lifetimes current.
        /// </summary>
        void UpdateUI_Turret(BuildingSystem.Building_Turret turret)
        {
            var data = turret.Context;

            // 周期履行（避免某些事件未通知UI）
            m_List_EquipmentSlots.numItems = turret.EquipmentSlotCount;
            // "N0" rounds to a whole number with group separators, so 1234.6 shows as 1,235 in an
            // English culture.
            m_Label_Attack.SetVar("value", data.GetValue(Fields.F_Turret.AttackDamage).ToString("N0")).FlushVars();
            // "P0" multiplies by 100 with no decimals, so 0.25 shows as about 25%.
            m_Label_CritChance.SetVar("value", data.GetValue(Fields.F_Turret.CritChance).ToString("P0")).FlushVars();
            m_Label_CritDamage.SetVar("value", data.GetValue(Fields.F_Turret.CritDamageMulti).AsFloat(0f).ToString("P0")).FlushVars();
            // "0.##" keeps up to two decimals and drops trailing zeros: 1.5 shows as 1.5 and 2
            // shows as 2.
            m_Label_AttackInterval.SetVar("value", data.GetValue(Fields.F_Turret.AttackInterval_Final).ToString("0.##")).FlushVars();
        }

        /// <summary>
        /// The shown building, read by OnUpdate, the slot handlers and the hover handlers; it is
        /// only replaced by a valid reference.
        /// </summary>
        UPRef<BuildingSystem.Building> _buildingRef;
        public void SetBuilding(UPRef<BuildingSystem.Building> buildingRef)
        {
            // An invalid reference is ignored, and the previously shown building stays bound.
            if (buildingRef.IsValid)
            {
                _buildingRef = buildingRef;
                SetBuilding(buildingRef.Component);
            }
        }

        /// <summary>
        /// Missing language text falls back to the setting name. For example, "X" with no text
        /// entry gets the name "X" and the description "X_Description".
        /// </summary>
        void SetBuilding(BuildingSystem.Building building)
        {
            DataSystem.TextSetting textSetting = null;
            Main.Game.LanguageSetting?.Texts_Building.TryGetValue(building.Setting.SettingName, out textSetting);
            m_Label_Id.text = building.Setting.SettingName;
            m_Label_Name.text = textSetting?.ShowName ?? building.Setting.SettingName;
            m_Label_Desc.text = textSetting?.Description_Effect ?? building.Setting.SettingName + "_Description";
            
            // 操作按钮
            m_Btn_Upgrade.visible = m_Btn_SwitchBuilding.visible = false;
            // Only the Upgrade and Switch modes can reveal a button, and only when CanUpgrade is
            // true; any other mode leaves both hidden. The upgrade button's text gets the cost
            // through its "count" variable.
            switch (building.Setting.ReplaceMode)
            {
                case DataSystem.BuildingSetting.ReplaceModes.Upgrade:
                {
                    m_Btn_Upgrade.visible = building.CanUpgrade;
                    m_Btn_Upgrade.GetTextField().SetVar("count", building.UpgradeCost.ToString()).FlushVars();
                    break;
                }
                case DataSystem.BuildingSetting.ReplaceModes.Switch:
                {
                    m_Btn_SwitchBuilding.visible = building.CanUpgrade;
                    break;
                }
            }

            // Besides deciding visibility, TryGetCraftSetting refills EligibleCraftSettings, and
            // the craft hover popup relies on that.
            m_Btn_Craft.visible = building != null && (building.Setting?.IsBaseTurret ?? false) && building.HasCraftRecipe && TryGetCraftSetting(building.Setting, out _);
            
            // Either permission is enough to offer the remove button.
            m_Btn_Remove.visible = building.CanDelete || building.CanRemove;
            
            
            // 动态切换操作UI
            bool isTurret = (building is BuildingSystem.Building_Turret) && building.Setting.TurretSetting.IsTurret;
            m_Controller_BuildingType.selectedIndex = isTurret ? 0 : 1;
            
            // 动态切换功能按钮
            m_GList_Functions.RemoveChildren();

            // The list was emptied above, so only visible buttons are added back, always in the
            // order upgrade, switch, craft, remove.
            if (m_Btn_Upgrade.visible)
            {
                m_GList_Functions.AddChild(m_Btn_Upgrade);
            }
            
            if (m_Btn_SwitchBuilding.visible)
            {
                m_GList_Functions.AddChild(m_Btn_SwitchBuilding);
            }
            
            if (m_Btn_Craft.visible)
            {
                m_GList_Functions.AddChild(m_Btn_Craft);
            }
            
            if (m_Btn_Remove.visible)
            {
                m_GList_Functions.AddChild(m_Btn_Remove);
            }
        }

        // signal handle
        public void OnBuildingReplace(UPRef<BuildingSystem.Building> from, UPRef<BuildingSystem.Building> to)
        {
            // Rebinds only when the replaced building is the one on screen; the public SetBuilding
            // ignores an invalid replacement.
            if (from == _buildingRef)
            {
                SetBuilding(to);
            }
        }

        /// <summary>
        /// The backpack's selected item is removed from the inventory and then added to the turret,
        /// only if the turret accepts it. The backpack tooltip and selection are cleared in every
        /// case, even when nothing was equipped.
        /// </summary>
        public void OnItemClicked_EquipmentSlots(EventContext context)
        {
            if (_buildingRef.IsValid && _buildingRef.Component is BuildingSystem.Building_Turret turret && turret != null)
            {
                // 取选中的物品
                var selectedEquip = SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_Backpack.SelectedItem;
                if (selectedEquip != null)
                {
                    // 是否可以添加物品
                    if (turret.CanAddEquipment(selectedEquip))
                    {
                        // 消耗物品
                        Main.Game.Inventory.Remove(selectedEquip);
                        // 添加物品
                        turret.AddEquipment(selectedEquip);
                    }
                }
            }
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
        }

        void OnItemRightClicked_EquipmentSlots(EventContext context)
        {
            // The child index of the clicked slot is used as the equipment index on the turret.
            var obj = context.data as GObject;
            int itemIndex = m_List_EquipmentSlots.GetChildIndex(obj);
            if (_buildingRef.Component is BuildingSystem.Building_Turret turret)
            {
                var equipment = turret.GetEquipment(itemIndex);
                // Empty slots and equipment that cannot be unequipped only log a warning; the
                // selection is still cleared below.
                if (equipment != null && equipment.Setting.CanUnEquip)
                {
                    turret.RemoveEquipment(itemIndex);
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"can't get equipment or equipment can't unEquip， index:{itemIndex} ");
                }
            }
            SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
        }

        /// <summary>
        /// A slot with no equipment has its text and icon cleared and its lifetime hidden; when no
        /// turret is bound the slot is left untouched.
        /// </summary>
        void ItemRenderer_EquipmentSlots(int index, GObject obj)
        {
            if (!(_buildingRef.Component is BuildingSystem.Building_Turret turret))
                return;
            var equipment = turret.GetEquipment(index);
            if(!(obj is UI_EquipmentSlot slot))
                return;
            
            if (equipment == null)
            {
                slot.text = "";
                slot.icon = "";
                slot.m_label_lifetime.visible = false;
            }
            else
            {
                var context = equipment.Context;
                // The icon URL is built as prefix + package name + '/' + setting name; when the
                // package has no resource with that name, the fallback equipment icon is used.
                slot.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + '/' + equipment.Setting.SettingName;
                if (!FairyGUIExt.IsResourceExist(UIManager.PackageName_Main, equipment.Setting.SettingName))
                {
                    slot.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + '/' + UIManager.FallbackEquipmentIcon;
                }

                // Permanent equipment hides the lifetime label; other equipment shows its
                // remaining lifetime as a whole number.
                if (context.GetValue(Fields.F_Equipment.Equipment_IsPermanent).AsBool())
                {
                    slot.m_label_lifetime.visible = false;
                }
                else
                {
                    slot.m_label_lifetime.visible= true;
                    slot.m_label_lifetime.text = context.GetValue(Fields.F_Equipment.Equipment_LifeTime).ToString("N0");
                }

                // This renderer runs every frame through numItems, so the old handlers are cleared
                // first to keep them from piling up on the same slot.
                slot.onRollOver.Clear();
                slot.onRollOut.Clear();
                slot.onRollOver.Add(OnRollOver_EquipmentSlot);
                slot.onRollOut.Add(() =>
                {
                    GRoot.inst.HideTooltips();
                });
            }
        }

        /// <summary>
        /// A single popup component shared across the construction view serves as the equipment
        /// tooltip.
        /// </summary>
        UI_Item_Handful_Amplify ui_Item_Handful_Amplify => SingletonBehaviour<UIManager>.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify;
        void OnRollOver_EquipmentSlot(EventContext context)
        {
            // The rolled-over slot is the event sender, and its child index selects the equipment
            // on the turret; an empty slot shows no tooltip.
            var obj = context.sender as GObject;
            int itemIndex = m_List_EquipmentSlots.GetChildIndex(obj);
            if (_buildingRef.Component is BuildingSystem.Building_Turret turret)
            {
                var equipment = turret.GetEquipment(itemIndex);
                if(equipment == null)
                    return;

                DataSystem.TextSetting textSetting = null;
                Main.Game.LanguageSetting?.Texts_Equipment.TryGetValue(equipment.Setting.SettingName, out textSetting);
                // Uses the same text fallbacks as the building labels, and sets the tooltip's card
                // type controller to page 4 before showing it.
                ui_Item_Handful_Amplify.m_Label_Name.text = textSetting?.ShowName ?? equipment.Setting.SettingName;
                ui_Item_Handful_Amplify.m_Label_Desc.text = textSetting?.Description_Effect ?? equipment.Setting.SettingName + "_Description";
                ui_Item_Handful_Amplify.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + '/' + equipment.Setting.SettingName;
                ui_Item_Handful_Amplify.m_Controller_CardType.selectedIndex = 4;
                GRoot.inst.ShowTooltipsWin(ui_Item_Handful_Amplify);
            }
        }

        void Show_UIPanel_Building_Upgrade()
        {
            UIPanel_Building_UpgradeTarget.visible = true;
        }

        public void Hide_UIPanel_Building_Upgrade()
        {
            UIPanel_Building_UpgradeTarget.visible = false;
        }
    }
}

namespace UIPackage_Main
{
    using FairyGUI;
    using FairyGUI.Utils;
    using Fields;

    /// <summary>
    /// A preview panel laid out like the building panel, with attack range and max target labels
    /// added; its action buttons and slot list are always hidden.
    /// </summary>
    public class UI_UIPanel_Building_Upgrade : GComponent
    {
        public Controller m_Controller_BuildingType;
        public GTextField m_Label_Desc;
        public GList m_List_EquipmentSlots;
        public GTextField m_Label_AttackRange;
        public GTextField m_Label_MaxTargets;
        public GButton m_Button_Close;
        public GTextField m_Label_Name;
        public GTextField m_Label_Id;
        public GTextField m_Label_Attack;
        public GTextField m_Label_AttackInterval;
        public GTextField m_Label_CritChance;
        public GTextField m_Label_CritDamage;
        public GGroup m_Up;
        public GButton m_Btn_Craft;
        public GButton m_Btn_Upgrade;
        public GButton m_Btn_Remove;
        public GList m_GList_Functions;
        public GGroup m_Down;
        public Transition m_t0;
        public Transition m_t1;
        public const string URL = "ui://oky0ubd1ok329o5";

        public static UI_UIPanel_Building_Upgrade CreateInstance()
        {
            return (UI_UIPanel_Building_Upgrade)UIPackage.CreateObject("UIPackage_Main", "UIPanel_Building_Upgrade");
        }

        public UI_UIPanel_Building_Upgrade()
        {
        }

        /// <summary>
        /// Indices differ from the building panel's layout: children 0, 1 and 13 to 16 are not
        /// bound.
        /// </summary>
        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_BuildingType = GetControllerAt(0);
            m_Label_Desc = (GTextField)GetChildAt(2);
            m_List_EquipmentSlots = (GList)GetChildAt(3);
            m_Label_AttackRange = (GTextField)GetChildAt(4);
            m_Label_MaxTargets = (GTextField)GetChildAt(5);
            m_Button_Close = (GButton)GetChildAt(6);
            m_Label_Name = (GTextField)GetChildAt(7);
            m_Label_Id = (GTextField)GetChildAt(8);
            m_Label_Attack = (GTextField)GetChildAt(9);
            m_Label_AttackInterval = (GTextField)GetChildAt(10);
            m_Label_CritChance = (GTextField)GetChildAt(11);
            m_Label_CritDamage = (GTextField)GetChildAt(12);
            m_Up = (GGroup)GetChildAt(17);
            m_Btn_Craft = (GButton)GetChildAt(18);
            m_Btn_Upgrade = (GButton)GetChildAt(19);
            m_Btn_Remove = (GButton)GetChildAt(20);
            m_GList_Functions = (GList)GetChildAt(21);
            m_Down = (GGroup)GetChildAt(22);
            m_t0 = GetTransitionAt(0);
            m_t1 = GetTransitionAt(1);

            OnCreate();
        }

        /// <summary>
        /// No events are wired here, since SetBuilding hides every button and the slot list on this
        /// panel.
        /// </summary>
        void OnCreate()
        {
            
        }

        /// <summary>
        /// Returns false only for a null setting. Otherwise it fills the texts with the same
        /// fallbacks as the building panel and reads stats from a temporary instance.
        /// </summary>
        public bool SetBuilding(DataSystem.BuildingSetting buildingSetting)
        {
            if (buildingSetting == null)
                return false;
            
            DataSystem.TextSetting textSetting = null;
            Main.Game.LanguageSetting?.Texts_Building.TryGetValue(buildingSetting.SettingName, out textSetting);
            m_Label_Id.text = buildingSetting.SettingName;
            m_Label_Name.text = textSetting?.ShowName ?? buildingSetting.SettingName;
            m_Label_Desc.text = textSetting?.Description_Effect ?? buildingSetting.SettingName + "_Description";

            m_Btn_Craft.visible = false;
            m_Btn_Upgrade.visible = false;
            m_Btn_Remove.visible = false;
            m_List_EquipmentSlots.visible = false;

            // A temporary instance is spawned so that stats come from its computed context rather
            // than raw setting data; it lives only until Despawn at the end of this method.
            var instRef = BuildingSystem.Building.Spawn(buildingSetting);
            var building = instRef.Component;
            var turret = instRef.Component as BuildingSystem.Building_Turret;

            bool isTurret = (building is BuildingSystem.Building_Turret) && building.Setting.TurretSetting.IsTurret;
            m_Controller_BuildingType.selectedIndex = isTurret ? 0 : 1;
            // The stat labels are written only for a turret instance; for other buildings the
            // controller switches to page 1 and the labels are not updated.
            if (turret != null)
            {
                m_Label_Attack.SetVar("value", turret.Context.GetValue(Fields.F_Turret.AttackDamage).ToString("N0")).FlushVars();
                m_Label_CritChance.SetVar("value", turret.Context.GetValue(Fields.F_Turret.CritChance).ToString("P0")).FlushVars();
                m_Label_CritDamage.SetVar("value", turret.Context.GetValue(Fields.F_Turret.CritDamageMulti).AsFloat(0f).ToString("P0")).FlushVars();
                // Range and max targets are whole numbers with "N0"; the interval keeps up to two
                // decimals.
                m_Label_AttackRange.SetVar("value", turret.Context.GetValue(Fields.F_Turret.AttackRange_Final).ToString("N0")).FlushVars();
                m_Label_MaxTargets.SetVar("value", turret.Context.GetValue(Fields.F_Turret.AttackMaxTargets).ToString("N0")).FlushVars();
                m_Label_AttackInterval.SetVar("value", turret.Context.GetValue(Fields.F_Turret.AttackInterval_Final).ToString("0.##")).FlushVars();
            }
            instRef.Despawn();
            
            return true;
        }

        public void Show(DataSystem.BuildingSetting buildingSetting)
        {
            // Visibility changes only when the setting was filled in; a null setting leaves the
            // panel as it was.
            if (SetBuilding(buildingSetting))
            {
                visible = true;
            }
        }

        public void Hide()
        {
            visible = false;
        }
    }
}
