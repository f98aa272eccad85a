/*
 * Tweenable property kinds with implicit values, from None at 0 to Progress at 16.
 */
namespace FairyGUI
{
	public enum TweenPropType
	{
		None,

		X,

		Y,

		Z,

		XY,

		Position,

        Width,

		Height,

		Size,

		ScaleX,

		ScaleY,

		Scale,

		Rotation,

		RotationX,

		RotationY,

		Alpha,

		Progress
	}
}
