/*
 * Six XML tag kinds, start, end, void, CDATA, comment and instruction, numbered 0 to 5.
 */
namespace FairyGUI.Utils
{
	public enum XMLTagType
	{
		Start,

		End,

		Void,

		CDATA,

		Comment,

		Instruction
	}
}
