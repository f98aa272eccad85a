using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using UISystem;
using UnityEngine;

namespace UIPackage_Main
{
    /// <summary>
    /// Dialog that offers items to pick between a minimum and a maximum number. Button 1 hands the
    /// picks to action1; button 2 and close hand it an invalid result.
    /// </summary>
    public class UI_Panel_ChooseTurret : GLabel
    {
        /// <summary>
        /// One offered item; data is what the caller gets back.
        /// </summary>
        public struct ItemData
        {
            public string title;
            public string icon;
            public string desc;
            public bool titleVisible;
            public bool iconVisible;
            public bool hasTooltip;
            public object data;
        }

        public struct ChooseItemParam
        {
            public IEnumerable<ItemData> itemDataCollection;
            public string panelTitleKey;
            public string btnTitleKey1;
            public string btnTitleKey2;
            public Action<ChooseItemResult> action1;
            public bool closeBtnVisible;
            public bool button2Visible;
            public int minSelectCount;
            public int maxSelectCount;
        }

        public struct ChooseItemResult
        {
            /// <summary>
            /// False when the dialog was left by button 2 or close.
            /// </summary>
            public bool IsValid;
            public IEnumerable<ItemData> itemDataCollection;
            public IEnumerable<int> itemIndexes;
        }

        public GList m_List;
        public GButton m_Button_1;
        public GButton m_Button_2;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1ucls08";

        private ChooseItemParam _param;
        private readonly List<ItemData> _items = new List<ItemData>();
        /// <summary>
        /// Indexes of the picked items, oldest pick first.
        /// </summary>
        private readonly List<int> _picked = new List<int>();

        public static UI_Panel_ChooseTurret CreateInstance()
        {
            return (UI_Panel_ChooseTurret)UIPackage.CreateObject("UIPackage_Main", "Panel_ChooseTurret");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_List = (GList)GetChildAt(2);
            m_Button_1 = (GButton)GetChildAt(3);
            m_Button_2 = (GButton)GetChildAt(4);
            m_Button_Close = (GButton)GetChildAt(5);
            OnCreate();
        }

        private void OnCreate()
        {
            m_List.itemRenderer = ItemRenderer;
            m_List.onClickItem.Add(OnClickItem);
            m_Button_1.onClick.Add(OnClick_Button1);
            m_Button_2.onClick.Add(Cancel);
            m_Button_Close.onClick.Add(Cancel);
        }

        private static string Text(string key) => Main.Game.LanguageSetting?.GetShowNameFromTexts_UI(key) ?? key;

        public void Show(ChooseItemParam param)
        {
            _param = param;
            // Copied at once: callers pass lazy queries over pooled sets that they release when
            // Show returns.
            _items.Clear();
            _items.AddRange(param.itemDataCollection ?? Enumerable.Empty<ItemData>());
            _picked.Clear();

            title = Text(param.panelTitleKey);
            m_Button_1.title = Text(param.btnTitleKey1);
            m_Button_2.title = Text(param.btnTitleKey2);
            m_Button_2.visible = param.button2Visible;
            m_Button_Close.visible = param.closeBtnVisible;
            m_List.numItems = _items.Count;
            m_List.ClearSelection();
            UpdateButton1();
            GRoot.inst.AddChild(this);
        }

        private void ItemRenderer(int index, GObject obj)
        {
            ItemData item = _items[index];
            obj.text = item.titleVisible ? item.title : "";
            obj.icon = item.iconVisible ? UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + item.icon : "";
            obj.tooltips = item.hasTooltip ? item.desc : null;
        }

        private void OnClickItem(EventContext context)
        {
            var button = (GButton)context.data;
            int index = m_List.GetChildIndex(button);
            _picked.Remove(index);
            if (button.selected)
                _picked.Add(index);
            // Past the maximum the oldest pick is dropped, so with a maximum of 1 a click moves
            // the pick.
            if (_picked.Count > Mathf.Max(_param.maxSelectCount, 0))
            {
                m_List.GetChildAt(_picked[0]).asButton.selected = false;
                _picked.RemoveAt(0);
            }
            UpdateButton1();
        }

        /// <summary>
        /// The limits are capped by the number of items, so a short offer can still be confirmed.
        /// </summary>
        private void UpdateButton1()
        {
            m_Button_1.enabled = _picked.Count >= Mathf.Min(_items.Count, _param.minSelectCount)
                              && _picked.Count <= Mathf.Min(_items.Count, _param.maxSelectCount);
        }

        private void OnClick_Button1()
        {
            var indexes = _picked.OrderBy(i => i).ToList();
            Close(new ChooseItemResult
            {
                IsValid = true,
                itemDataCollection = indexes.Select(i => _items[i]).ToList(),
                itemIndexes = indexes
            });
        }

        private void Cancel()
        {
            Close(new ChooseItemResult
            {
                IsValid = false,
                itemDataCollection = Enumerable.Empty<ItemData>(),
                itemIndexes = Enumerable.Empty<int>()
            });
        }

        private void Close(ChooseItemResult result)
        {
            GRoot.inst.RemoveChild(this);
            _param.action1?.Invoke(result);
        }
    }
}
