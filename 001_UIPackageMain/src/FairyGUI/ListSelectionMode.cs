namespace FairyGUI
{
	/// <summary>
	/// None is 3, not 0, so default(ListSelectionMode) is Single, not None.
	/// </summary>
	public enum ListSelectionMode
	{
		/// <summary>
		/// Only one item can be selected.
		/// </summary>
		Single = 0,

		/// <summary>
		/// Multiple items selection, click to select, ctrl key to multiple select, shift key for range select, ctrl+A for selecting all.
		/// </summary>
		Multiple = 1,

		/// <summary>
		/// Multiple items selection, click to multiple select.
		/// </summary>
		Multiple_SingleClick = 2,

		/// <summary>
		/// List cannot be selected.
		/// </summary>
		None = 3
	}
}
