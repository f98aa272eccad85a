namespace FairyGUI
{
	/// <summary>
	/// The origin of a filled image. Set more details visit http://www.fairygui.com/docs/editor/image#filled
	/// </summary>
	public enum OriginHorizontal //Order: 0=left,1=right
	{
		/// <summary>
        /// Left
        /// </summary>
		Left = 0,

		/// <summary>
        /// Right
        /// </summary>
		Right = 1
	}
}
