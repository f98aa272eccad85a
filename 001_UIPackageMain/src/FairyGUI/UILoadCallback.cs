namespace FairyGUI
{
	/// <summary>
	/// A callback for load UI resources.
	/// </summary>
	public delegate void UILoadCallback();
}
