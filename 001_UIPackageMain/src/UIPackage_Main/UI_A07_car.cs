/** This is an automatically generated class by FairyGUI. Please do not modify it. **/

using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_A07_car : GComponent
	{
		public Controller m_c1;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1ezfwef";

		public static UI_A07_car CreateInstance()
		{
			return (UI_A07_car)UIPackage.CreateObject("UIPackage_Main", "A07_car");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			// m_c1 and m_t0 take the first controller and transition, so the component must define
			// both at index 0.
			m_c1 = GetControllerAt(0);
			m_t0 = GetTransitionAt(0);
		}
	}
}
