/*
 * Lists three overflow modes, with implicit values 0 to 2 in declaration order.
 */
namespace FairyGUI
{
	public enum OverflowType
	{
		Visible,

		Hidden,

		Scroll
	}
}
