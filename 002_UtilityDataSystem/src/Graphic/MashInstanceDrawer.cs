using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Utility.Graphic
{
   /// <summary>
   /// Draws one mesh at many matrices (instanced). This build renders nothing: Draw keeps the
   /// matrices of its last call in Instances.
   /// </summary>
   public class MashInstanceDrawer
   {
      public Mesh mesh;
      public Material material;
      public ShadowCastingMode castShadows;
      public bool recieveShadows;
      public LightProbeUsage lightProbeUsage;
      public int layer;
      /// <summary>Applied after each item's matrix.</summary>
      public Matrix4x4 originalMatrix4x4 = Matrix4x4.identity;
      public int fogGoIndex;

      public List<Matrix4x4> Instances { get; } = new List<Matrix4x4>();

      /// <summary>One instance per item; an item whose matrix is null is skipped.</summary>
      public void Draw<T>(IEnumerable<T> items, Func<T, Matrix4x4?> toMatrix)
      {
         Instances.Clear();
         foreach (var item in items)
         {
            var matrix = toMatrix(item);
            if (matrix.HasValue) Instances.Add(matrix.Value * originalMatrix4x4);
         }
      }
   }
}
