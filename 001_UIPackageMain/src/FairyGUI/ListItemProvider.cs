namespace FairyGUI
{
	/// <summary>
	/// A callback to provide the url of UI item.
	/// </summary>
	public delegate string ListItemProvider(int index);
}
