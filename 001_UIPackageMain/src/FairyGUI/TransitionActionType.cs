namespace FairyGUI
{
	/// <summary>
	/// Values are implicit from zero in declaration order, so the number of each member, Unknown
	/// included, depends on every member above it.
	/// </summary>
	public enum TransitionActionType
	{
		/// <summary>
		/// Changing XY.
		/// </summary>
		XY,

		/// <summary>
		/// For Size.
		/// </summary>
		Size,

		/// <summary>
		/// For Scale.
		/// </summary>
		Scale,

		/// <summary>
		/// For Pivoting.
		/// </summary>
		Pivot,

		/// <summary>
		/// For Alpha.
		/// </summary>
		Alpha,

		/// <summary>
		/// For Rotation.
		/// </summary>
		Rotation,

		/// <summary>
		/// For Text Color.
		/// </summary>
		Color,

		/// <summary>
		/// For Animation playing.
		/// </summary>
		Animation,

		/// <summary>
		/// For visibility.
		/// </summary>
		Visible,

		/// <summary>
		/// For Playing Sound.
		/// </summary>
		Sound,

		/// <summary>
		/// For Other Transition Playing.
		/// </summary>
		Transition,

		/// <summary>
		/// Shakes the target.
		/// </summary>
		Shake,

		/// <summary>
		/// For Filter Color.
		/// </summary>
		ColorFilter,

		/// <summary>
		/// Skew sits between ColorFilter and Text; moving it would shift Text, Icon and Unknown.
		/// </summary>
		Skew,

		/// <summary>
		/// For Text Content.
		/// </summary>
		Text,

		/// <summary>
		/// For Icon Content.
		/// </summary>
		Icon,

		/// <summary>
		/// Unkown
		/// </summary>
		Unknown
	}
}
