/*
 * Draws a boss health bar split into stacked segments, coloured from a five-colour cycle. Init
 * divides maximum HP into equal segments. SetValue finds the segment that holds the new HP, sets
 * the top bar at once, then tweens from the old value over half a second. During the tween it
 * refills the bottom and light images and switches colours and the remaining-count label at
 * segment boundaries.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace UIPackage_Main
{
	/// <summary>
	/// boss血条
	/// </summary>
	public class UI_BossHPBar : GProgressBar
	{
        /// <summary>
        /// The top colour cycles by segment index, and the bottom colour is the same colour
        /// darkened by _colorOffset.
        /// </summary>
        private readonly Color32[] _topColors = new Color32[]
        {
			new Color32(166, 38, 31, 255),	
			new Color32(133, 39, 113, 255),
			new Color32(25, 115, 135, 255),
			new Color32(197, 118, 0, 255),
			new Color32(94, 156, 20, 255)
		};
        
		public Controller m_Controller_TopColor;
		public Controller m_Controller_Type;
		public GImage m_ImageNext;
		public GImage m_ImageBottom;
		public GImage m_ImageLight;
		public GImage m_ImageTop;
		public GTextField m_TextField_Count;
		public GTextField m_TextField_Name;
		public const string URL = "ui://oky0ubd1lv1t7";

		public static UI_BossHPBar CreateInstance()
		{
			return (UI_BossHPBar)UIPackage.CreateObject("UIPackage_Main", "BossHPBar");
		}

		public override void ConstructFromXML(XML xml)
		{
			base.ConstructFromXML(xml);

			m_Controller_TopColor = GetControllerAt(0);
			m_Controller_Type = GetControllerAt(1);
			m_ImageNext = (GImage)GetChildAt(1);
			m_ImageBottom = (GImage)GetChildAt(2);
			m_ImageLight = (GImage)GetChildAt(3);
			m_ImageTop = (GImage)GetChildAt(4);
			m_TextField_Count = (GTextField)GetChildAt(5);
			m_TextField_Name = (GTextField)GetChildAt(6);
			OnCreate();
		}

		private enum Type
        {
			Top = 0,
			Bottom = 1,
		}

		private GImage imageTop, imageLight, imageBottom, imageNext;
		private GTextField textCount;
		private readonly List<decimal> _maxHpList = new();
		private decimal _nowValue;
		/// <summary>
		/// This is the segment whose colours are currently shown; UpdateHpBar calls SetIndex only
		/// when the tweened segment differs from it.
		/// </summary>
		private int _index = int.MaxValue;
		/// <summary>
		/// These hold the target segment and the HP within it from the latest SetValue, and the top
		/// bar is drawn from them.
		/// </summary>
		private int _currentIndex;
		private decimal _currentValue;
		private int _colorOffset = 40;

		private void OnCreate()
		{
			imageTop = m_ImageTop;
			imageLight = m_ImageLight;
			imageBottom = m_ImageBottom;
			imageNext = m_ImageNext;
			textCount = m_TextField_Count;

			imageLight.alpha = 0;
		}

		public void Init(decimal maxValue, int count)
		{
			_nowValue = maxValue;
			_maxHpList.Clear();
			// The segment size is rounded up, so the last segment takes the remainder: 1,000 HP
			// over 3 segments gives 334, 334 and 332.
			var step = decimal.Ceiling(maxValue / count);
			var num = maxValue;
			for (var i = 0; i < count; i++)
			{
				_maxHpList.Add(num > step ? step : num);
				num -= step;
			}

			// Segment 0 holds the lowest HP, so a full bar starts at the last index.
			_currentIndex = count - 1;
			_currentValue = _maxHpList[_currentIndex];
			SetIndex(count - 1);
		}

		public void SetValue(decimal nowValue)
		{
			var old = _nowValue;
			var nValue = nowValue;
			// Walks segments from the bottom, subtracting each full one until the remaining HP
			// fits; for example, 700 on the 334/334/332 split lands in segment 2 with 32.
			for (var i = 0; i < _maxHpList.Count; i++)
			{
				if (nValue > _maxHpList[i])
				{
					nValue -= _maxHpList[i];
				}
				else
				{
					_currentIndex = i;
					_currentValue = nValue;
					break;
				}
			}
			UpdateTopHpBar();
			GTween.To((float) old, (float) nowValue, 0.5f)
				.OnUpdate(tweener =>
				{
					_nowValue = (decimal)tweener.value.x;
					var num = (decimal)tweener.value.x;
					for (var i = 0; i < _maxHpList.Count; i++)
					{
						if (num > _maxHpList[i])
							num -= _maxHpList[i];
						else
						{
							UpdateHpBar(i, (float)num);
							return;
						}
					}
				});
		}

		private void UpdateHpBar(int index, float nValue)
		{
			// Fill is HP within the segment divided by the segment size; 32 out of 332 gives about
			// 0.096.
			var fillAmount = nValue / (float) _maxHpList[index];
			imageBottom.fillAmount = fillAmount;
			imageLight.fillAmount = fillAmount;
			if (_index != index) SetIndex(index);
		}

        /// <summary>
        /// 设置当前血牌的index
        /// </summary>
		private void SetIndex(int index)
        {
	        _index = index;
            UpdateTopHpBar();
			imageBottom.color = GetColorByIndex(_index, Type.Bottom);
			// The image beneath shows the next lower segment's colour at full fill, and is emptied
			// when the last segment is showing.
			if (_index > 0)
			{
				imageNext.color = GetColorByIndex(_index - 1, Type.Top);
				imageNext.fillAmount = 1;
			}
			else
			{
				imageNext.fillAmount = 0;
			}
			textCount.text = $"×{_index + 1}";
		}

        /// <summary>
        /// 更新顶部血条
        /// </summary>
		private void UpdateTopHpBar()
		{
			// The top bar shows the target only when the displayed segment matches it, so during a
			// tween across segments it stays empty until the display catches up.
			if (_index == _currentIndex)
			{
				imageTop.fillAmount = _maxHpList[_currentIndex] == 0 ? 0 : (float) (_currentValue / _maxHpList[_currentIndex]);
				imageTop.color = GetColorByIndex(_index, Type.Top);
			}
			else
            {
				imageTop.fillAmount = 0;
			}
			imageBottom.color = GetColorByIndex(_index, Type.Bottom);
        }

        /// <summary>
        /// 更具索引用颜色
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="type">类型（顶部血条，底部血条）</param>
        private Color GetColorByIndex(int index, Type type)
        {
			var i = index % _topColors.Length;
			switch (type)
            {
				case Type.Top:
					return _topColors[i];
				case Type.Bottom:
					var color = _topColors[i];
					// The bottom colour subtracts _colorOffset from each top channel before
					// scaling to the 0–1 range.
					return new Color((color.r - _colorOffset) / 255f, (color.g - _colorOffset) / 255f, (color.b - _colorOffset) / 255f, 1);
			}
			return Color.white;
		}
	}
}
