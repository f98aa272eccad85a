namespace FairyGUI
{
	/// <summary>
	/// All types of the item in package.
	/// </summary>
	public enum PackageItemType
	{
		/// <summary>
		/// image
		/// </summary>
		Image,

		/// <summary>
		/// movieclip
		/// </summary>
		MovieClip,

		/// <summary>
		/// sound
		/// </summary>
		Sound,

		/// <summary>
		/// component
		/// </summary>
		Component,

		/// <summary>
		/// atlas
		/// </summary>
		Atlas,

		/// <summary>
		/// font
		/// </summary>
		Font,

		/// <summary>
		/// swf
		/// </summary>
		Swf,

		/// <summary>
		/// By declaration order Misc is 7 and Unknown is 8; inserting earlier members shifts both.
		/// </summary>
		Misc,

		/// <summary>
		/// Unknown
		/// </summary>
		Unknown
	}
}
