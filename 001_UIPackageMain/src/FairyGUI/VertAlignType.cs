namespace FairyGUI
{
	/// <summary>
	/// A enumeration of vertical alignment modes.
	/// </summary>
	public enum VertAlignType
	{
		/// <summary>
		/// Vertical text alignment, top aligned.
		/// </summary>
		Top,

		/// <summary>
		/// Vertical text alignment, middle aligned.
		/// </summary>
		Middle,

		/// <summary>
		/// Vertical text alignment, bottom aligned.
		/// </summary>
		Bottom
	}
}
