/*
 * Typed wrapper for a main-package component: after the base class builds it from XML, its first
 * controller and first transition are cached in public fields.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_A17_sphere : GComponent
	{
		public Controller m_c1;
		public Transition m_t1;
		public const string URL = "ui://oky0ubd1s73pe4";

		public static UI_A17_sphere CreateInstance()
		{
			return (UI_A17_sphere)UIPackage.CreateObject("UIPackage_Main", "A17_sphere");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_c1 = GetControllerAt(0);
			m_t1 = GetTransitionAt(0);
		}
	}
}
