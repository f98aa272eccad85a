// Stand-in for FairyGUI's GList (items from the defaultItem through the URL→class extension, a pool,
// the item renderer, selection, item click events) and ScrollPane (paging position only).
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    public class GList : GComponent
    {
        public string defaultItem;
        public ListItemRenderer itemRenderer;
        public ListSelectionMode selectionMode;
        private readonly Stack<GObject> _pool = new Stack<GObject>();

        public GList()
        {
            scrollPane = new ScrollPane(this);
            _clickItem = context => ClickItem(context, "onClickItem");
            _rightClickItem = context => ClickItem(context, "onRightClickItem");
        }

        // An item's click, by a press or a call of its onClick (a simulated click), is the list's item click.
        private readonly EventCallback1 _clickItem, _rightClickItem;

        public override GObject AddChildAt(GObject child, int index)
        {
            child.onClick.Add(_clickItem);
            child.onRightClick.Add(_rightClickItem);
            return base.AddChildAt(child, index);
        }

        private void ClickItem(EventContext context, string type)
        {
            var item = (GObject)context.sender;
            if (item.parent == this)
                DispatchEvent(type, item, context.initiator, context.inputEvent);
        }

        public EventListener onClickItem => GetListener("onClickItem");
        public EventListener onRightClickItem => GetListener("onRightClickItem");

        /// <summary>
        /// Setting it adds items (from the pool or the defaultItem) or returns the last ones to the
        /// pool, then runs itemRenderer for every item.
        /// </summary>
        public int numItems
        {
            get => numChildren;
            set
            {
                while (numChildren < value)
                    AddChild(_pool.Count > 0 ? _pool.Pop() : CreateItem());
                while (numChildren > value)
                {
                    GObject item = RemoveChildAt(numChildren - 1);
                    if (item is GButton button)
                        button.selected = false;
                    _pool.Push(item);
                }
                for (int i = 0; i < value && itemRenderer != null; i++)
                    itemRenderer(i, GetChildAt(i));
            }
        }

        private GObject CreateItem()
        {
            if (defaultItem == null)
                return PackageDescription.CreateBuiltIn("Button");
            return UIPackage.CreateObjectFromURL(defaultItem)
                ?? throw new InvalidOperationException("List " + name + ": no item " + defaultItem);
        }

        /// <summary>Index of the first selected item, -1 when none.</summary>
        public int selectedIndex
        {
            get => _children.FindIndex(c => c is GButton button && button.selected);
            set
            {
                ClearSelection();
                if (value >= 0 && value < numChildren)
                    AddSelection(value, false);
            }
        }

        public void AddSelection(int index, bool scrollItToView)
        {
            if (selectionMode == ListSelectionMode.None)
                return;
            if (selectionMode == ListSelectionMode.Single)
                ClearSelection();
            if (GetChildAt(index) is GButton button)
                button.selected = true;
        }

        public void ClearSelection()
        {
            foreach (GObject child in _children)
            {
                if (child is GButton button)
                    button.selected = false;
            }
        }

        /// <summary>Height of the first itemCount items stacked in one column.</summary>
        public void ResizeToFit(int itemCount)
        {
            float h = 0;
            for (int i = 0; i < Math.Min(itemCount, numChildren); i++)
                h += _children[i].height;
            height = h;
        }

        /// <summary>A click on an item: Single (and Multiple without modifier keys) selects it, Multiple_SingleClick toggles it.</summary>
        internal void SelectByClick(GObject item, bool rightPress)
        {
            if (!(item is GButton button) || selectionMode == ListSelectionMode.None)
                return;
            if (selectionMode == ListSelectionMode.Multiple_SingleClick && !rightPress)
            {
                button.selected = !button.selected;
            }
            else if (!button.selected)
            {
                ClearSelection();
                button.selected = true;
            }
        }
    }

    /// <summary>Keeps the page position of its owner; there is no viewport to move.</summary>
    public class ScrollPane
    {
        private readonly GComponent _owner;

        public bool pageMode;

        public ScrollPane(GComponent owner)
        {
            _owner = owner;
        }

        public int currentPageX { get; set; }
        public int currentPageY { get; set; }

        public void ScrollLeft() => currentPageX = Step(currentPageX, -1);
        public void ScrollRight() => currentPageX = Step(currentPageX, 1);
        public void ScrollUp() => currentPageY = Step(currentPageY, -1);
        public void ScrollDown() => currentPageY = Step(currentPageY, 1);

        private int Step(int page, int delta) => Math.Max(0, Math.Min(page + delta, _owner.numChildren - 1));
    }
}
