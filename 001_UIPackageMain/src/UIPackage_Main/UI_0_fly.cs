/** This is an automatically generated class by FairyGUI. Please do not modify it. **/

using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_0_fly : GComponent
	{
		public Controller m_c1;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1l6ht9r6";

		public static UI_0_fly CreateInstance()
		{
			return (UI_0_fly)UIPackage.CreateObject("UIPackage_Main", "0_fly");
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
