namespace FairyGUI
{
	/// <summary>
	/// The origin of a filled image. Set more details visit http://www.fairygui.com/docs/editor/image#filled
	/// </summary>
	public enum Origin90 //Order: 0=top-left,1=top-right,2=bottom-left,3=bottom-right
	{
		/// <summary>
        /// Top-Left
        /// </summary>
		TopLeft = 0,

		/// <summary>
        /// Top-Right
        /// </summary>
        TopRight = 1,

		/// <summary>
        /// Bottom-Left
        /// </summary>
		BottomLeft = 2,

		/// <summary>
        /// Bottom-Right
        /// </summary>	
		BottomRight = 3
	}
}
