namespace FairyGUI
{
	/// <summary>
	/// The origin of a filled image. Set more details visit http://www.fairygui.com/docs/editor/image#filled
	/// </summary>
	public enum OriginVertical //Order: 0=top,1=bottom
	{
		/// <summary>
        /// Top
        /// </summary>
		Top = 0,

		/// <summary>
        /// Bottom
        /// </summary>
		Bottom = 1
	}
}
