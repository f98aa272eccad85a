/*
 * Head bar that follows a building on screen and, for turrets, lists equipment slots that take
 * items from the backpack. OnCreate adds the bar to the root at the back of the draw order,
 * registers click, right-click, drop and hover handlers, and caches the main camera. Each visible
 * Update stores the building, sizes the slot list for a turret and moves the bar to the building's
 * screen position. Clicks and drops equip the selected backpack item, and right-clicks unequip;
 * all of these do nothing during battle.
 */
using BuildingSystem;
using EquipmentSystem;
using Fields;
using FairyGUI;
using FairyGUI.Utils;
using Utility;

namespace UIPackage_Main
{
    public partial class UI_Label_BuildingHeadBar : GLabel
    {
        public Controller m_Controller_BuildingType;
        public GList m_List_EquipmentSlots;
        public GList m_GList_CoreLife;
        public GImage m_Image_Shield;
        public const string URL = "ui://oky0ubd1965aau";

        public static UI_Label_BuildingHeadBar CreateInstance()
        {
            return (UI_Label_BuildingHeadBar)UIPackage.CreateObject("UIPackage_Main", "Label_BuildingHeadBar");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_BuildingType = GetControllerAt(0);
            m_List_EquipmentSlots = (GList)GetChildAt(4);
            m_GList_CoreLife = (GList)GetChildAt(6);
            m_Image_Shield = (GImage)GetChildAt(7);

            OnCreate();
        }

        private void OnCreate()
        {
            GRoot.inst.AddChild(this);
            // Index 0 puts the bar behind the root's other children; hovering brings it forward
            // for a while.
            GRoot.inst.SetChildIndex(this, 0);

            m_List_EquipmentSlots.onClickItem.Add(OnItemClicked_EquipmentSlots);
            m_List_EquipmentSlots.onRightClickItem.Add(OnItemRightClicked_EquipmentSlots);
            m_List_EquipmentSlots.itemRenderer = ItemRenderer_EquipmentSlots;
            // A drop on the list runs the same handler as a click, so it also equips the selected
            // backpack item.
            m_List_EquipmentSlots.onDrop.Add(OnItemClicked_EquipmentSlots);
            onRollOver.Add(OnRollOverHeadBar);
            onRollOut.Add(OnRollOutHeadBar);

            Start();

            opaque = false;
            m_List_EquipmentSlots.opaque = false;
        }

        private UnityEngine.Camera _camera;
        private bool _isCameraNotNull;

        private void Start()
        {
            // Camera.main is read once here. If there is no main camera at creation, Update never
            // repositions the bar.
            _camera = UnityEngine.Camera.main;
            _isCameraNotNull = _camera != null;
        }

        Building building;
        public void Update(Building buildingParam)
        {
            // A hidden bar ignores the call entirely, including the building passed in, so the
            // handlers keep using the last building seen while visible.
            if(visible == false)
            {
                return;
            }

            building = buildingParam;

            if(building is Building_Turret turret)
            {
                m_List_EquipmentSlots.numItems = turret.EquipmentSlotCount;
                m_List_EquipmentSlots.ResizeToFit(m_List_EquipmentSlots.numItems);
            }

            if (_isCameraNotNull)
            {
                var pos = (UnityEngine.Vector2)_camera.WorldToScreenPoint(buildingParam.transform.position);
                // Screen y from the camera counts up from the bottom and the UI's counts down from
                // the top, so y is flipped. On a 1080-pixel-high screen, 100 becomes 980.
                pos.y = UnityEngine.Screen.height - pos.y;
                position = GRoot.inst.GlobalToLocal(pos);
            }
        }

        private void OnItemClicked_EquipmentSlots(EventContext context)
        {
            if (Main.Game.Battle.InBattle)
            {
                return;
            }

            var turret = building as Building_Turret;
            if(turret != null)
            {
                Equipment item = UISystem.UIManager.Inst.UIView_Game_Construction.m_UIPanel_Backpack.SelectedItem;
                // Only a selected item the turret accepts is moved, and it leaves the inventory
                // before it joins the turret.
                if (item != null && turret.CanAddEquipment(item))
                {
                    Main.Game.Inventory.Remove(item);
                    turret.AddEquipment(item);
                }
            }

            // Outside battle, the backpack tooltip and selection are cleared even when nothing was
            // equipped.
            UISystem.UIManager.Inst.UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
        }

        private void OnItemRightClicked_EquipmentSlots(EventContext context)
        {
            if (Main.Game.Battle.InBattle)
            {
                return;
            }

            var gObject = context.data as GObject;
            // The clicked slot's child position is used as the equipment index.
            int index = m_List_EquipmentSlots.GetChildIndex(gObject);
            var turret = building as Building_Turret;
            // The Unity object test is false for a null reference as well as for a building that
            // is not a turret.
            if (turret)
            {
                var equipment = turret.GetEquipment(index);
                if (equipment != null && equipment.Setting.CanUnEquip)
                {
                    turret.RemoveEquipment(index);
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"can't get equipment or equipment can't unEquip， index:{index} ");
                }
            }

            UISystem.UIManager.Inst.UIView_Game_Construction.m_UIPanel_Backpack.HideTooltip_ClearSelection();
        }

        private int renderOrder;
        private void OnRollOverHeadBar(EventContext context)
        {
            // The current index is saved before AddChild moves the bar to the front; rollout puts
            // the bar back at that index.
            renderOrder = GRoot.inst.GetChildIndex(this);
            GRoot.inst.AddChild(this);
        }

        private void OnRollOutHeadBar(EventContext context)
        {
            GRoot.inst.SetChildIndex(this, renderOrder);
        }

        private void ItemRenderer_EquipmentSlots(int index, GObject obj)
        {
            if (!(building is Building_Turret turret))
            {
                return;
            }

            var equipment = turret.GetEquipment(index);

            UI_EquipmentSlot slot = obj as UI_EquipmentSlot;
            if(slot == null)
            {
                return;
            }

            // An empty slot clears its text and icon and hides the lifetime label.
            if(equipment == null)
            {
                slot.text = "";
                slot.icon = "";
                slot.m_label_lifetime.visible = false;
            }
            else
            {
                var context = equipment.Context;

                slot.icon = UISystem.UIManager.URL_Prefix + UISystem.UIManager.PackageName_Main + "/" + equipment.Setting.SettingName;
                // Permanent equipment hides the lifetime. Other equipment shows its lifetime in
                // the N0 format, which has no decimals.
                if (context.GetValue(Fields.F_Equipment.Equipment_IsPermanent, Utility.DataSystem.FieldComponents.Cache).AsBool())
                {
                    slot.m_label_lifetime.visible = false;
                }
                else
                {
                    slot.m_label_lifetime.visible = true;
                    slot.m_label_lifetime.text = context.GetValue(Fields.F_Equipment.Equipment_LifeTime, Utility.DataSystem.FieldComponents.Cache).ToString("N0");
                }
            }
        }

    }
}
