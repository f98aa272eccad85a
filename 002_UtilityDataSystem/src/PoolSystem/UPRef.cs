using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Utility.PoolSystem
{
   /// <summary>
   /// Stands for "no valid reference" in comparisons: r == (Null)null, r == null, return null.
   /// </summary>
   public sealed class Null
   {
      private Null() { }
   }

   /// <summary>
   /// A reference to one spawn of a pooled object. It is valid until that spawn is despawned; a
   /// later spawn of the same object is another reference. Equal refs share object and spawn.
   /// </summary>
   public readonly struct UPRef : IEquatable<UPRef>
   {
      internal readonly UnityPoolItem item;
      internal readonly int generation;

      internal UPRef(UnityPoolItem item, int generation)
      {
         this.item = item;
         this.generation = generation;
      }

      public bool IsValid => item != null && item.IsSpawned && item.Generation == generation;
      public GameObject GameObject => IsValid ? item.gameObject : null;

      public UPRef<T> GetComponent<T>() where T : Component => new UPRef<T>(this);

      /// <summary>Returns the object to its pool; nothing if the ref is no longer valid.</summary>
      public void Despawn()
      {
         if (IsValid) PoolManager.Despawn(item);
      }

      public bool Equals(UPRef other) => ReferenceEquals(item, other.item) && generation == other.generation;
      public override bool Equals(object obj) => obj is UPRef other && Equals(other);
      public override int GetHashCode() => (item is null ? 0 : RuntimeHelpers.GetHashCode(item)) * 31 + generation;

      public static bool operator ==(UPRef a, Null b) => !a.IsValid;
      public static bool operator !=(UPRef a, Null b) => a.IsValid;
   }

   /// <summary>A UPRef with the component T of its object.</summary>
   public readonly struct UPRef<T> : IEquatable<UPRef<T>> where T : Component
   {
      private readonly UPRef _ref;
      private readonly T _component;

      internal UPRef(UPRef r)
      {
         _ref = r;
         _component = r.IsValid ? r.item.GetComponent<T>() : null;
      }

      public bool IsValid => _ref.IsValid;
      /// <summary>Null once the ref is no longer valid.</summary>
      public T Component => _ref.IsValid ? _component : null;
      public GameObject GameObject => _ref.GameObject;

      public void Despawn() => _ref.Despawn();

      public bool Equals(UPRef<T> other) => _ref.Equals(other._ref);
      public override bool Equals(object obj) => obj is UPRef<T> other && Equals(other);
      public override int GetHashCode() => _ref.GetHashCode();

      public static bool operator ==(UPRef<T> a, UPRef<T> b) => a.Equals(b);
      public static bool operator !=(UPRef<T> a, UPRef<T> b) => !a.Equals(b);
      public static bool operator ==(UPRef<T> a, Null b) => !a.IsValid;
      public static bool operator !=(UPRef<T> a, Null b) => a.IsValid;
      public static implicit operator bool(UPRef<T> r) => r.IsValid;
      public static explicit operator T(UPRef<T> r) => r.Component;
      public static implicit operator UPRef<T>(Null n) => default;
      public static implicit operator UPRef<T>(UPRef r) => new UPRef<T>(r);
   }
}
