using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
    /// <summary>
    /// Key rebinding: one row per action. A clicked row waits for the next key (Escape gives up);
    /// edits stay in ShortcutManager's buffer until Apply, and Apply is refused while two actions
    /// share a key.
    /// </summary>
    public class UI_Panel_Shortcut : GComponent
    {
        public GList m_List;
        public GTextField m_TextField_Repeat;
        public GButton m_Button_Apply;
        public GButton m_Button_Reset;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1ucls07";

        private readonly List<string> _actions = new List<string>();
        /// <summary>
        /// The row waiting for its new key, or null.
        /// </summary>
        private UI_Item_Shortcut _waiting;

        private static ShortcutManager Shortcut => ShortcutManager.Inst;

        public static UI_Panel_Shortcut CreateInstance()
        {
            return (UI_Panel_Shortcut)UIPackage.CreateObject("UIPackage_Main", "Panel_Shortcut");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_List = (GList)GetChildAt(1);
            m_TextField_Repeat = (GTextField)GetChildAt(2);
            m_Button_Apply = (GButton)GetChildAt(3);
            m_Button_Reset = (GButton)GetChildAt(4);
            m_Button_Close = (GButton)GetChildAt(5);
            OnCreate();
        }

        private void OnCreate()
        {
            visible = false;
            m_List.itemRenderer = ItemRenderer;
            m_List.onClickItem.Add(OnClickItem);
            m_Button_Apply.onClick.Add(OnClick_Apply);
            m_Button_Reset.onClick.Add(OnClick_Reset);
            m_Button_Close.onClick.Add(Hide);
        }

        public void Show()
        {
            // A fresh copy of the live bindings; whatever was not applied last time is dropped.
            Shortcut.Init();
            Load();
            Stage.inst.onKeyDown.Add(OnKeyDown);
            visible = true;
        }

        public void Hide()
        {
            _waiting = null;
            Stage.inst.onKeyDown.Remove(OnKeyDown);
            visible = false;
        }

        /// <summary>
        /// The rows from the buffer, none waiting.
        /// </summary>
        private void Load()
        {
            _actions.Clear();
            _actions.AddRange(Shortcut.keyMapBuffer.Keys);
            _waiting = null;
            Refresh();
        }

        private void Refresh()
        {
            m_List.numItems = _actions.Count;
            bool repeated = Shortcut.RepeatabilityCheck();
            m_TextField_Repeat.visible = repeated;
            m_Button_Apply.enabled = !repeated;
        }

        private void ItemRenderer(int index, GObject obj)
        {
            var item = (UI_Item_Shortcut)obj;
            string action = _actions[index];
            item.data = action;
            item.m_TextField_Action.text = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI(action) ?? action;
            item.m_TextField_KeyConfig.text = item == _waiting ? "..." : Shortcut.GetKeyConfig(action).ToString();
            item.selected = item == _waiting;
        }

        private void OnClickItem(EventContext context)
        {
            _waiting = context.data as UI_Item_Shortcut;
            Refresh();
        }

        /// <summary>
        /// A modifier pressed alone binds that modifier with no main key (as the default Ctrl
        /// binding is); any other key is bound with the modifiers held with it.
        /// </summary>
        private void OnKeyDown(EventContext context)
        {
            if (_waiting == null)
                return;
            string action = (string)_waiting.data;
            _waiting = null;
            KeyCode key = context.inputEvent.keyCode;
            if (key != KeyCode.Escape)
            {
                bool ctrl = key == KeyCode.LeftControl || key == KeyCode.RightControl;
                bool shift = key == KeyCode.LeftShift || key == KeyCode.RightShift;
                bool alt = key == KeyCode.LeftAlt || key == KeyCode.RightAlt;
                Shortcut.SetKeyConfig(action, new KeyConfig
                {
                    _KeyCode = ctrl || shift || alt ? KeyCode.None : key,
                    _Ctrl = ctrl || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl),
                    _Shift = shift || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift),
                    _Alt = alt || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt),
                });
            }
            Refresh();
        }

        private void OnClick_Apply()
        {
            Shortcut.Apply();
            Hide();
        }

        private void OnClick_Reset()
        {
            // Back to the default bindings, live at once; the buffer is made again from them.
            Shortcut.Reset();
            Load();
        }
    }
}
