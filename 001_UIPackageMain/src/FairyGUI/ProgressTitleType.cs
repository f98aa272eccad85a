namespace FairyGUI
{
	/// <summary>
	/// Percent is first and therefore zero, so it is the default value.
	/// </summary>
	public enum ProgressTitleType
	{
		/// <summary>
		/// The title displays the percent.
		/// </summary>
		Percent,

		/// <summary>
		/// The title displays the current value and max value.
		/// </summary>
		ValueAndMax,

		Value,

		Max
	}
}
