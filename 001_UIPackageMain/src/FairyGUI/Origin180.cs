namespace FairyGUI
{
	/// <summary>
	/// The origin of a filled image.set more details visit http://www.fairygui.com/docs/editor/image#filled
	/// </summary>
	public enum Origin180 //Order: 0=top,1=bottom,2=left,3=right
	{
		/// <summary>
        /// Top
        /// </summary>
		Top = 0,

		/// <summary>
        /// Bottom
        /// </summary>
		Bottom = 1,

		/// <summary>
        /// Left
        /// </summary>
		Left = 2,

		/// <summary>
        /// Right
        /// </summary>
		Right = 3
	}
}
