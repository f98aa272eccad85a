namespace FairyGUI
{
	/// <summary>
	/// Structure representing margins around UI elements.
	/// </summary>
	public struct Margin
	{
		/// <summary>
		/// Left padding size.
		/// </summary>
		public int left;

		/// <summary>
		/// Right padding size.
		/// </summary>
		public int right;

		/// <summary>
		/// Top padding size.
		/// </summary>
		public int top;

		/// <summary>
		/// Bottom padding size.
		/// </summary>
		public int bottom;
	}
}
