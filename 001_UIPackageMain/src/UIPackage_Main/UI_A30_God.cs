/*
 * Typed wrapper for a main-package component: after the base XML build, its first controller and
 * first transition are fetched by index and kept in fields.
 */
using FairyGUI;
using FairyGUI.Utils;

namespace UIPackage_Main
{
	public class UI_A30_god : GComponent
	{
		public Controller m_c1;
		public Transition m_t0;
		public const string URL = "ui://oky0ubd1gakqe5";

		public static UI_A30_god CreateInstance()
		{
			return (UI_A30_god)UIPackage.CreateObject("UIPackage_Main", "A30_god");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_c1 = GetControllerAt(0);
			m_t0 = GetTransitionAt(0);
		}
	}
}
