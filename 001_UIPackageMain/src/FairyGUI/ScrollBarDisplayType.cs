namespace FairyGUI
{
	/// <summary>
	/// Determines whether the scrollbar is displayed or not.
	/// </summary>
	public enum ScrollBarDisplayType
	{
		/// <summary>
		/// Default. Display scrollbar according to the settings in package.
		/// </summary>
		Default = 0,

		/// <summary>
		/// The scrollbar is always displayed.
		/// </summary>
		Visible = 1,

		/// <summary>
		/// The scrollbar is displayed when content is content larger than display area.
		/// </summary>
		Auto = 2,

		/// <summary>
		/// The scrollbar is no displayed.
		/// </summary>
		Hidden = 3
	}
}
