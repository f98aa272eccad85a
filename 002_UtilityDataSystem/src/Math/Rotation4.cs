using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Utility.Math
{
   /// <summary>
   /// A quarter-turn orientation on the tile grid, whose (x, y) is the world's (x, z). DirIndex
   /// counts quarter turns counter-clockwise seen from above, in the "n w s e" order of
   /// TilePassability's bits: 0 Forward (+y), 1 left (-x), 2 Backward (-y), 3 Right (+x). default
   /// is Forward, the identity.
   /// </summary>
   [Serializable, JsonObject(MemberSerialization.OptIn)]
   public struct Rotation4 : IEquatable<Rotation4>
   {
      [SerializeField, JsonProperty] private int dirIndex;

      private Rotation4(int dirIndex)
      {
         this.dirIndex = ((dirIndex % 4) + 4) % 4;
      }

      /// <summary>The direction nearest to dir; the y axis wins a tie, and zero gives Forward.</summary>
      public Rotation4(Vector2 dir)
      {
         if (System.Math.Abs(dir.x) > System.Math.Abs(dir.y)) dirIndex = dir.x > 0 ? 3 : 1;
         else dirIndex = dir.y < 0 ? 2 : 0;
      }

      public static Rotation4 Identity => default;
      public static Rotation4 Forward => default;
      public static Rotation4 Backward => new Rotation4(2);
      public static Rotation4 Right => new Rotation4(3);

      /// <summary>The direction of the step from one coordinate to the next.</summary>
      public static Rotation4 FromTo_Pos(Vector2Int from, Vector2Int to)
      {
         Vector2 delta = to - from;
         return new Rotation4(delta);
      }

      public int DirIndex => dirIndex;

      /// <summary>Yaw in degrees around the world's up axis (clockwise seen from above): Right is 90.</summary>
      public float Angle => (4 - dirIndex) % 4 * 90f;

      public static explicit operator Rotation4(int dirIndex) => new Rotation4(dirIndex);
      public static Rotation4 operator +(Rotation4 a, Rotation4 b) => new Rotation4(a.dirIndex + b.dirIndex);
      public static Rotation4 operator -(Rotation4 a, Rotation4 b) => new Rotation4(a.dirIndex - b.dirIndex);
      public static Rotation4 operator -(Rotation4 a) => new Rotation4(-a.dirIndex);
      /// <summary>count quarter turns of a; a negative count turns the other way.</summary>
      public static Rotation4 operator *(Rotation4 a, int count) => new Rotation4(a.dirIndex * count);

      public static Vector2Int operator *(Rotation4 rotation, Vector2Int v)
      {
         switch (rotation.dirIndex)
         {
            case 1: return new Vector2Int(-v.y, v.x);
            case 2: return new Vector2Int(-v.x, -v.y);
            case 3: return new Vector2Int(v.y, -v.x);
            default: return v;
         }
      }

      public static bool operator ==(Rotation4 a, Rotation4 b) => a.dirIndex == b.dirIndex;
      public static bool operator !=(Rotation4 a, Rotation4 b) => a.dirIndex != b.dirIndex;
      public bool Equals(Rotation4 other) => dirIndex == other.dirIndex;
      public override bool Equals(object obj) => obj is Rotation4 other && Equals(other);
      public override int GetHashCode() => dirIndex;
      public override string ToString() => $"Rotation4({dirIndex})";
   }
}
