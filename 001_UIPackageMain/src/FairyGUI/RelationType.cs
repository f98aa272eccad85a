/*
 * Relation kinds with explicit values 0 to 24, so reordering members leaves each number unchanged.
 */
namespace FairyGUI
{
	/// <summary>
	/// Types of relational positioning.
	/// </summary>
	public enum RelationType
	{
		Left_Left = 0,
		Left_Center = 1,
		Left_Right = 2,
		Center_Center = 3,
		Right_Left = 4,
		Right_Center = 5,
		Right_Right = 6,
		Top_Top = 7,
		Top_Middle = 8,
		Top_Bottom = 9,
		Middle_Middle = 10,
		Bottom_Top = 11,
		Bottom_Middle = 12,
		Bottom_Bottom = 13,
		Width = 14,
		Height = 15,
		LeftExt_Left = 16,
		LeftExt_Right = 17,
		RightExt_Left = 18,
		RightExt_Right = 19,
		TopExt_Top = 20,
		TopExt_Bottom = 21,
		BottomExt_Top = 22,
		BottomExt_Bottom = 23,
		/// <summary>
		/// Size holds the highest value, 24, so a new member needs 25 or above to stay distinct.
		/// </summary>
		Size = 24
	}
}
