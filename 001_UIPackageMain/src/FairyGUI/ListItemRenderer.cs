namespace FairyGUI
{
	/// <summary>
	/// A callback to optimize display for list items.
	/// </summary>
	public delegate void ListItemRenderer(int index, GObject item);
}
