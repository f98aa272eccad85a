/*
 * Supply card button that shows an item's icon and raw setting name and keeps the item's building
 * setting for callers. FrontSide maps to the side controller: page 0 is the front and page 1 the
 * back. Both transitions fire hooks that switch touch on and off, so the card takes no input
 * between those hook points.
 */
using BuildingSystem;
using DataSystem;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;

namespace UIPackage_Main
{
    public partial class UI_Item_Supply : GButton
    {
        public Controller m_c_side;
        public Controller m_Controller_CardType;
        public GTextField m_Label_Name;
        public Transition m_t1;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1xc8q6h";

        public static UI_Item_Supply CreateInstance()
        {
            return (UI_Item_Supply)UIPackage.CreateObject("UIPackage_Main", "Item_Supply");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_side = GetControllerAt(0);
            m_Controller_CardType = GetControllerAt(2);
            m_Label_Name = (GTextField)GetChildAt(3);
            // Transition 0 is stored as m_t1 and transition 1 as m_t0.
            m_t1 = GetTransitionAt(0);
            m_t0 = GetTransitionAt(1);

            OnCreate();
        }

        private void OnCreate()
        {
            m_t0.SetHook("TouchEnable", () => touchable = true);
            m_t0.SetHook("TouchDisable", () => touchable = false);
            m_t1.SetHook("TouchEnable", () => touchable = true);
            m_t1.SetHook("TouchDisable", () => touchable = false);
        }

        public bool FrontSide
        {
            get => m_c_side.selectedIndex == 0;
            set => m_c_side.selectedIndex = value ? 0 : 1;
        }

        public BuildingSetting BuildingSetting { get; private set; }

        public void UpdateUI(Item item)
        {
            // A null item leaves the icon, name and BuildingSetting unchanged.
            if (item == null)
            {
                return;
            }

            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + item.SettingName;

            m_Label_Name.text = item.SettingName;
            BuildingSetting = item.BuildingSetting;
        }
    }
}
