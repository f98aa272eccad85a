/** This is an automatically generated class by FairyGUI. Please do not modify it. **/

using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_0_eatmonster : GComponent
	{
		public Controller m_c1;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1l6ht9r8";

		public static UI_0_eatmonster CreateInstance()
		{
			return (UI_0_eatmonster)UIPackage.CreateObject("UIPackage_Main", "0_eatmonster");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// m_c1 and m_t0 bind the first controller and first transition, so the component needs
			// both at index 0.
			m_c1 = GetControllerAt(0);
			m_t0 = GetTransitionAt(0);
		}
	}
}
