/*
 * Binds the acid variant of the attack-info row, a progress bar and four text fields, by child
 * index; this class has no refresh logic of its own.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_AttackInfo_Acid : GButton
	{
		public GProgressBar m_ProgressBar_AttackInfoAcid;
		public GTextField m_textField_Name;
		public GTextField m_textField_Damage;
		public GTextField m_textField_DPS;
		public GTextField m_textField_Attack;
		public const string URL = "ui://oky0ubd1snsl9k0";

		public static UI_AttackInfo_Acid CreateInstance()
		{
			return (UI_AttackInfo_Acid)UIPackage.CreateObject("UIPackage_Main", "AttackInfo_Acid");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// Child 0 is not bound, and these casts rely on the child order in the editor layout.
			m_ProgressBar_AttackInfoAcid = (GProgressBar)GetChildAt(1);
			m_textField_Name = (GTextField)GetChildAt(2);
			m_textField_Damage = (GTextField)GetChildAt(3);
			m_textField_DPS = (GTextField)GetChildAt(4);
			m_textField_Attack = (GTextField)GetChildAt(5);
		}
	}
}
