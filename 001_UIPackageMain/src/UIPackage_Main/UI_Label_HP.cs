using FairyGUI;
using FairyGUI.Utils;
using MonsterSystem;
using UISystem;
using UnityEngine;

namespace UIPackage_Main
{
    /// <summary>
    /// HP label over a monster's head; each monster creates its own and updates it every logic
    /// frame.
    /// </summary>
    public class UI_Label_HP : GLabel
    {
        public GProgressBar m_ProgressBar_HP;
        public const string URL = "ui://oky0ubd1ucls11";

        public static UI_Label_HP CreateInstance()
        {
            return (UI_Label_HP)UIPackage.CreateObject("UIPackage_Main", "Label_HP");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_ProgressBar_HP = (GProgressBar)GetChildAt(1);
            OnCreate();
        }

        private void OnCreate()
        {
            // Under the other UI, and it never takes the mouse from the scene.
            GRoot.inst.AddChildAt(this, 0);
            touchable = false;
            visible = false;
        }

        /// <summary>
        /// Hidden labels are left alone. The label sits at the monster's head, Height above its
        /// position.
        /// </summary>
        public void Update(Monster monster)
        {
            if (!visible)
                return;
            m_ProgressBar_HP.max = (double)monster.HP_Max;
            m_ProgressBar_HP.value = (double)monster.HP;
            title = $"{monster.HP:f0}/{monster.HP_Max:f0}";
            position = (monster.transform.position + Vector3.up * monster.Setting.Height).WorldToUILocalPos();
        }
    }
}
