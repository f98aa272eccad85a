/*
 * Decides whether a point in local coordinates hits a given content rectangle.
 */
using UnityEngine;

namespace FairyGUI
{
	public interface IHitTest
	{
		bool HitTest(Rect contentRect, Vector2 localPoint);
	}
}
