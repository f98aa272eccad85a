using UnityEngine;

/// <summary>
/// Transform helpers. In the global namespace, so files that import no Utility namespace reach
/// FindDeepChild too.
/// </summary>
public static class TransformEX
{
   /// <summary>The first descendant named name, depth first; null if there is none.</summary>
   public static Transform FindDeepChild(this Transform parent, string name)
   {
      foreach (var child in parent.GetComponentsInChildren<Transform>(true))
         if (child != parent && child.name == name) return child;
      return null;
   }

   /// <summary>The first T on a descendant (or parent itself) whose GameObject is named name.</summary>
   public static T FindChildWithTypeAndName<T>(this Transform parent, string name) where T : Component
   {
      foreach (var component in parent.GetComponentsInChildren<T>(true))
         if (component.name == name) return component;
      return null;
   }

   /// <summary>Identity local position, rotation and scale.</summary>
   public static void Reset(this Transform transform)
   {
      transform.localPosition = Vector3.zero;
      transform.localRotation = Quaternion.identity;
      transform.localScale = Vector3.one;
   }
}
