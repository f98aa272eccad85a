using UnityEngine;

/// <summary>
/// Base of components that exist once in the scene. Inst is found on first use, so no Awake is
/// involved: the scene's instance, or else a new GameObject carrying one.
/// </summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
   private static T _inst;

   public static T Inst
   {
      get
      {
         if (_inst == null) _inst = FindObjectOfType<T>();
         if (_inst == null) _inst = new GameObject(typeof(T).Name).AddComponent<T>();
         return _inst;
      }
   }
}
