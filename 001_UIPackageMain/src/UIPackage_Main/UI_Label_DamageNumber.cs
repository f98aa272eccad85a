/*
 * Floating damage numbers over monsters, taken from a shared object pool. Show takes a label from
 * the pool, fills its text, type page, scale and an offset read once from the monster, adds it to
 * the root and plays its transition. When the transition ends, the label goes back to the pool and
 * leaves the live list. The static Update moves every live label to follow its monster.
 */
using CombatSystem;
using FairyGUI;
using FairyGUI.Utils;
using MonsterSystem;
using System.Collections.Generic;
using System.Globalization;
using UISystem;
using UnityEngine;
using Utility;
using Utility.PoolSystem;

namespace UIPackage_Main
{
    public partial class UI_Label_DamageNumber : GLabel
    {
        public Controller m_c_type;
        public Transition m_t0;
        public const string URL = "ui://oky0ubd1il8f19";

        public static UI_Label_DamageNumber CreateInstance()
        {
            return (UI_Label_DamageNumber)UIPackage.CreateObject("UIPackage_Main", "Label_DamageNumber");
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_type = GetControllerAt(0);
            m_t0 = GetTransitionAt(0);
        }

        private static GObjectPool _pool;

        private static GObjectPool Pool
        {
            // The pool is created on first use, parented under the main object's transform.
            get { return _pool ?? (_pool = new GObjectPool(Main.Inst.transform)); }
        }

        private Monster monster;
        private DamageNumberType numberType;
        private Vector3 damageNumberPosOffset;

        /// <summary>
        /// Holds every label from Show until its animation ends; Update walks this list.
        /// </summary>
        private static readonly List<UI_Label_DamageNumber> labelDamageNumberList = new List<UI_Label_DamageNumber>();
        public static void Show(Monster monster, decimal number, DamageNumberType numberType)
        {
            // 获取一个空白ui_dn,并初始化
            var ui_dn = Pool.GetObject(URL) as UI_Label_DamageNumber;
            // A pooled object that is not a damage-number label is dropped and nothing is shown.
            if (ui_dn == null)
            {
                return;
            }
            labelDamageNumberList.Add(ui_dn);
            ui_dn.monster = monster;
            ui_dn.numberType = numberType;
            // Invariant culture keeps the decimal point the same on every locale; for example,
            // 1234.5 prints as "1234.5".
            ui_dn.text = number.ToString(CultureInfo.InvariantCulture);
            ui_dn.m_c_type.selectedIndex = (int)numberType;
            ui_dn.damageNumberPosOffset = monster.Refresh_DamageNumberPosOffset();
            GRoot.inst.AddChild(ui_dn);

            ui_dn.position = FairyGUIExt.WorldToUILocalPos(monster.transform.position + ui_dn.damageNumberPosOffset);
            ui_dn.visible = true;
            ui_dn.scale = Vector2.one * CalScaleByDamage(number);
            ui_dn.m_t0.Play(ui_dn.OnAnimDone);
        }

        private static float miniScale = 0.2f;
        private static float maxScale = 4f;
        private void OnAnimDone()
        {
            Pool.ReturnObject(this);
            GRoot.inst.RemoveChild(this);

            labelDamageNumberList.Remove(this);
        }

        /// <summary>
        /// 根据伤害数值决定放缩比
        /// </summary>
        private static float CalScaleByDamage(decimal damage)
        {
            // Zero or negative damage keeps the normal scale of 1.
            if (damage <= 0)
            {
                return 1;
            }
            // The scale is the base-20 log of the damage times 5 divided by the camera height,
            // unless that height is within 0.1 of zero, when the factor is 1. Damage 400 at height
            // 10 gives 2 × 0.5 = 1, and damage 1 gives 0, which is clamped up to 0.2.
            double num = System.Math.Log((double)damage, 20);
            float log_bias = System.Math.Abs(Main.GameCamera.height) <= 0.1f ? 1 : 5f / Main.GameCamera.height;
            num *= log_bias;

            if (double.IsNaN(num))
            {
                num = 1d;
            }

            return Mathf.Clamp((float)num, miniScale, maxScale);
        }

        public static void Update()
        {
            foreach (var ui_dn in labelDamageNumberList)
            {
                // Labels whose monster is null, or whose UPRef is missing or invalid, stay where
                // they were last placed.
                if (ui_dn.monster != null)
                {
                    if (ui_dn.monster.UPRef == null)
                    {
                        continue;
                    }


                    if (ui_dn.monster.UPRef.IsValid)
                    {
                        switch (ui_dn.numberType)
                        {
                            // Acid numbers follow the monster's acid position; other types use the
                            // offset fixed in Show.
                            case DamageNumberType.Acid:
                                {
                                    ui_dn.position = FairyGUIExt.WorldToUILocalPos(ui_dn.monster.AcidNumberPos);
                                    break;
                                }
                            default:
                                {
                                    ui_dn.position = FairyGUIExt.WorldToUILocalPos(ui_dn.monster.transform.position + ui_dn.damageNumberPosOffset);
                                    break;
                                }
                        }
                    }
                }
            }
        }
    }
}
