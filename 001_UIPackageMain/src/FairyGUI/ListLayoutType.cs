namespace FairyGUI
{
	/// <summary>
	/// Each member has an explicit number; renumbering changes any value stored or cast as an
	/// integer.
	/// </summary>
	public enum ListLayoutType
	{
		/// <summary>
		/// Single column, vertical layout.
		/// </summary>
		SingleColumn = 0,

		/// <summary>
		/// Single row, horizontal layout.
		/// </summary>
		SingleRow = 1,

		/// <summary>
		/// Multilple column, with auto wrap, vertical layout.
		/// </summary>
		FlowHorizontal = 2,

		/// <summary>
		/// Multiple rows, with auto wrap, horizontal layout.
		/// </summary>
		FlowVertical = 3,

		/// <summary>
		/// Multiple rows, can scroll both vertiacally and horizontally.
		/// </summary>
		Pagination = 4
	}
}
