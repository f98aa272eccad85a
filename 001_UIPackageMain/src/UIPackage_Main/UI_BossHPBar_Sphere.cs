/*
 * Creates the sphere boss's HP bar. On each update, after the base update, it reads the value of
 * the sphere status, writes it into the count text and sets the sphere group's visibility from it.
 */
using FairyGUI;
using FairyGUI.Utils;
using Fields;

namespace UIPackage_Main
{
    /// <summary>
    /// HP bar of the sphere boss, with the value of its sphere status, shown while above zero.
    /// </summary>
    public class UI_BossHPBar_Sphere : BossHPBarPanel
    {
        public GGroup m_Group_Sphere;
        public GTextField m_TextField_SphereCount;
        public const string URL = "ui://oky0ubd1ucls23";

        public static UI_BossHPBar_Sphere CreateInstance()
        {
            return (UI_BossHPBar_Sphere)UIPackage.CreateObject("UIPackage_Main", "BossHPBar_Sphere");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_BossHPBar = (UI_BossHPBar)GetChildAt(0);
            m_Group_Sphere = (GGroup)GetChildAt(1);
            m_TextField_SphereCount = (GTextField)GetChildAt(2);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            var status = GetBossStatus(UIManager.status_B_sphere);
            // A missing status counts as 0, so the group is hidden instead of reading from a null
            // status.
            var value = status == null
                ? 0
                : status.Context.GetValue(F_Status.Status_Value, Utility.DataSystem.FieldComponents.Base).AsInt();
            // The count is set and flushed on every update, even while the group is hidden, so the
            // text is already current when it shows again; for example, a value of 3 shows "3"
            // with the group, and a value of 0 hides it.
            m_TextField_SphereCount.SetVar("count", value.ToString()).FlushVars();
            m_Group_Sphere.visible = value > 0;
        }
    }
}
