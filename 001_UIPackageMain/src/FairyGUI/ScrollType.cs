/*
 * Three scroll axis choices, horizontal, vertical or both, with implicit values 0 to 2.
 */
namespace FairyGUI
{
	public enum ScrollType
	{
		Horizontal,

		Vertical,

		Both
	}
}
