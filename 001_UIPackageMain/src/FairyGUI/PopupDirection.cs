/*
 * Three popup direction choices, automatic, up or down, with implicit values 0 to 2.
 */
namespace FairyGUI
{
	public enum PopupDirection
	{
		Auto,

		Up,

		Down
	}
}
