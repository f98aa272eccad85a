/*
 * Shows the inventory's items as a card list that drives construction. Rows map one-to-one onto
 * Main.Game.Inventory.Items by index. Clicking the selected card clears the selection and sends
 * Cancel. Clicking another card selects it, sends Build with its buildable setting and raises a UI
 * event for its category. lastSelectedItem records the last clicked item, so CanContinueSelect can
 * tell whether that same item is still selected and in stock. OnUpdate polls a game field each
 * frame and re-renders when it changes.
 */
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using Utility;

namespace UIPackage_Main
{
    public class UI_UIPanel_HandfulItems : GComponent
    {
        public GList m_List;
        public const string URL = "ui://oky0ubd1lv1td";

        /// <summary>
        /// Set only in OnClicked_Item, and only after the CanPlace check passes.
        /// </summary>
        private Item lastSelectedItem;
        
        public static UI_UIPanel_HandfulItems CreateInstance()
        {
            return (UI_UIPanel_HandfulItems) UIPackage.CreateObject("UIPackage_Main", "UIPanel_HandfulItems");
        }

        public UI_UIPanel_HandfulItems()
        {
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_List = (GList)GetChildAt(1);
            OnCreate();
        }

        #region CreateFunctions

        private void OnCreate()
        {
            m_List.opaque = false;
            m_List.onClickItem.Add(OnClicked_Item);
            m_List.itemRenderer = RenderListItem;
        }

        #endregion

        #region DataReference

        private static Inventory Inventory => Main.Game.Inventory;

        #endregion

        #region PublicFunctions

        /// <summary>
        /// Maps the list's selected index onto the inventory, which relies on rows following Items
        /// order.
        /// </summary>
        public Item SelectedItem =>
            Inventory.Items.TryGet(m_List.selectedIndex);

        #endregion

        #region PrivateFunctions

        private void RenderListItem(int index, GObject obj)
        {
            if (obj is UI_Item_Handful handful)
            {
                handful.UpdateUI(Inventory.Items.TryGet(index));
            }
        }

        private void OnClicked_Item(EventContext context)
        {
            SingletonBehaviour<UISystem.UIManager>.Inst.PlaySound_ButtonDown(1f);
            var handful = (UI_Item_Handful)context.data;
            // Clicking a card that is already selected acts as a toggle: it clears the selection
            // and cancels construction.
            if (handful.selected)
            {
                m_List.ClearSelection();
                Main.FSMAgent.SendSignal(
                    FSM_Main.State_Game_Construction.Signals.Cancel);
            }
            else
            {
                // Clearing first leaves at most one card selected.
                m_List.ClearSelection();
                var index = m_List.GetChildIndex(handful);
                var item = Inventory.Items.TryGet(index);
                // A building that cannot be placed leaves the selection cleared, sends nothing and
                // keeps lastSelectedItem unchanged.
                if (item.BuildingSetting is { CanPlace: false })
                    return;
                lastSelectedItem = item;
                
                // Build is sent only when the item has a buildable setting, but the card is marked
                // selected either way.
                var buildableSetting = item.Obj;
                if (buildableSetting != null)
                    Main.FSMAgent.SendSignal(
                        FSM_Main.State_Game_Construction.Signals.Build,
                    buildableSetting);
                handful.selected = true;

                switch (item.Category)
                {
                    // Categories not listed below raise no UI event.
                    default: return;
                    case Item.Categorys.Platform:
                        SingletonBehaviour<UISystem.UIManager>.Inst.InvokeInstantEvent(
                            Fields.Events_UI.UI_OnClickPlatformCard);
                        break;
                    case Item.Categorys.Ground:
                        
                        //TowerCard
                        var clickUIEvent = 
                            item.TileGroupSetting.Category == 
                            TileGroupSetting.Categorys.Ground_1x1 
                                ? Fields.Events_UI.UI_OnClick1x1GroundCard
                                : Fields.Events_UI.UI_OnClick3x3GroundCard;
                            
                        SingletonBehaviour<UISystem.UIManager>.Inst.InvokeInstantEvent(
                            clickUIEvent);
                        break;
                    case Item.Categorys.Building:
                        // Core is checked before Spawner; other building types raise no event.
                        if (item.BuildingSetting is
                        {
                            BuildingType: BuildingSetting.BuildingTypes.Core
                        })
                        {
                            //CoreCard
                            SingletonBehaviour<UISystem.UIManager>.Inst.InvokeInstantEvent(
                                Fields.Events_UI.UI_OnClickCoreCard);
                            return;
                        }

                        if (item.BuildingSetting is
                        {
                            BuildingType: BuildingSetting.BuildingTypes.Spawner
                        })
                        {
                            //SpawnCard
                            SingletonBehaviour<UISystem.UIManager>.Inst.InvokeInstantEvent(
                                Fields.Events_UI.UI_OnClickSpawnerCard);
                            break;
                        }

                        break;
                }
            }
        }

        public void TrySelectItem(int index)
        {
            // Only indices 0 to numItems - 1 are accepted; for example, with 5 cards, 5 is
            // ignored.
            if (index >= 0 && index <= m_List.numItems - 1)
            {
                var button = m_List.GetChildAt(index).asButton;
                button.SimulateClick(true, true);
            }
        }

        public void Deselect()
        {
            m_List.ClearSelection();
        }

        public void UpdateUI()
        {
            // Resetting the count re-renders every row from the current inventory.
            m_List.numItems = Inventory.Items.Count;
        }

        /// <summary>
        /// Last seen value of the game's cannot-place field, so a re-render happens only when it
        /// flips.
        /// </summary>
        private bool cannotPlaceTileGroup = false;

        protected override void OnUpdate()
        {
            base.OnUpdate();
            var value = Fields.DataFieldContextEX_Field.GetValue(Main.Game.Context,
                Fields.F_Game.Game_CannotPlaceTileGroup,
                Utility.DataSystem.FieldComponents.UI).AsBool();
            if (cannotPlaceTileGroup != value)
            {
                cannotPlaceTileGroup = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// True only when the selection is the last clicked item, it exists, its count is above
        /// zero and it has a buildable setting. The out value is filled even when the result is
        /// false.
        /// </summary>
        public bool CanContinueSelect(out IBuildableSetting buildableSetting)
        {
            buildableSetting = SelectedItem?.Obj;
            return lastSelectedItem == SelectedItem && SelectedItem != null &&
                   SelectedItem.Count > 0 && SelectedItem.Obj != null;
        }

        #endregion
    }
}
