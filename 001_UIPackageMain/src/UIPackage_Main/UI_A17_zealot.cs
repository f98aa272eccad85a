/*
 * Typed wrapper for a main-package component: once the base class builds it from XML, the
 * component's first controller and first transition are stored for direct access.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_A17_zealot : GComponent
	{
		public Controller m_c1;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1ezfwfd";

		public static UI_A17_zealot CreateInstance()
		{
			return (UI_A17_zealot)UIPackage.CreateObject("UIPackage_Main", "A17_zealot");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_c1 = GetControllerAt(0);
			m_t0 = GetTransitionAt(0);
		}
	}
}
