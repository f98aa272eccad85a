/*
 * Unity helpers that set a layer on one object or its whole hierarchy, get or add a component, and
 * make small vector edits.
 */
using UnityEngine;

namespace Utility
{
   public static class GameObjectEX
   {
      public static void SetLayer(GameObject gameObject, int layer, bool includeChildren)
      {
         if (!includeChildren)
         {
            gameObject.layer = layer;
            return;
         }
         // Passing true also returns inactive descendants and the object's own Transform, so every
         // object in the hierarchy gets the layer.
         foreach (var t in gameObject.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
      }

      public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
      {
         var component = gameObject.GetComponent<T>();
         return component != null ? component : gameObject.AddComponent<T>();
      }
   }

   public static class VectorEX
   {
      public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);

      /// <summary>v less its component along normal.</summary>
      public static Vector3 ProjectOnPlane(this Vector3 v, Vector3 normal)
      {
         var n = normal.normalized;
         // Subtracts the dot product with the unit normal: (1,2,3) on normal (0,5,0) gives
         // (1,0,3).
         return v - (v.x * n.x + v.y * n.y + v.z * n.z) * n;
      }
   }
}
