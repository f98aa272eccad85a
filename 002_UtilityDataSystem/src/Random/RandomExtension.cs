using UnityEngine;

namespace Utility.Random
{
   public static class RandomExtension
   {
      /// <summary>A uniform point in the box of size (x, y, z) centred on offset.</summary>
      public static Vector3 GetPosition_UniformCuboid(this IRandom rnd, float x, float y, float z, Vector3 offset)
      {
         return offset + new Vector3((rnd.GetFloat() - 0.5f) * x, (rnd.GetFloat() - 0.5f) * y, (rnd.GetFloat() - 0.5f) * z);
      }
   }
}
