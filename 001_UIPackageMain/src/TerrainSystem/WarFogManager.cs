/*
 * Draws the war-fog overlay with instanced meshes. The static constructor turns each object in
 * WarFog_List into a set of drawers, one for each child that has both a mesh and a material, with
 * shadows and light probes turned off and the "WarFog" layer set. Draw splits the fogged cells
 * into four classes by (x+y) mod 4 and draws each class with the drawer set at that index. This
 * varies the fog pattern across neighbouring cells.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Utility;
using Utility.Graphic;
using Utility.Math;
using Utility.Random;

namespace TerrainSystem
{
    public static class WarFogManager
    {
        const float height = 0;
        const string layer = "WarFog";

        static List<HashSet<MashInstanceDrawer>> _drawerSet_List = new List<HashSet<MashInstanceDrawer>>();

        static Matrix4x4 m_inst;
        static MashInstanceDrawer drawer;
        static WarFogManager()
        {
            m_inst = InternalResources.WarFog.transform.localToWorldMatrix;

            foreach (var go in InternalResources.WarFog_List)
            {
                var drawerSet = new HashSet<MashInstanceDrawer>();
                foreach (var child in go.GetComponentsInChildren<Transform>())
                {
                    var meshFilter = child.GetComponent<MeshFilter>();
                    var mesh = meshFilter ? meshFilter.sharedMesh : null;
                    var meshRenderer = child.GetComponent<Renderer>();
                    var material = meshRenderer ? meshRenderer.sharedMaterial : null;

                    if (mesh && material)
                    {
                        var drawer = new MashInstanceDrawer
                        {
                            mesh = mesh,
                            material = material,
                            castShadows = ShadowCastingMode.Off,
                            recieveShadows = false,
                            lightProbeUsage = LightProbeUsage.Off,
                            layer = LayerMask.NameToLayer(layer),
                            originalMatrix4x4 = child.localToWorldMatrix,
                            fogGoIndex = SystemRandom.Inst.GetInt(0,InternalResources.WarFog_List.Count)
                        };
                        drawerSet.Add(drawer);
                    }
                }
                _drawerSet_List.Add(drawerSet);
            }
        }


        private static Vector3 CoordToPosition(Vector2Int coord, Vector3 center)
        {
            // Grid y maps to world z, and every cell sits at the constant height above center.
            return center + new Vector3(coord.x, height, coord.y);
        }
        public static void Draw(IEnumerable<Vector2Int> coords, Vector3 center)
        {
            // C# % keeps the sign, so a negative sum gives a negative key. For example, (2,3)
            // gives 1 and (-1,-2) gives -3; Mathf.Abs below maps -3 to set 3.
            var grouped = coords.GroupBy(n => (n.x+n.y)%4);
            foreach (var coord_perHeight in grouped)
            {
                // The null check skips a class for which the list holds no drawer set, so fewer
                // than four sets leaves some cells undrawn.
                var drawerSet = _drawerSet_List.TryGet(Mathf.Abs( coord_perHeight.Key),ListEX.ClampOption.None);
                if (drawerSet != null)
                {
                    foreach (var drawer in drawerSet)
                    {
                        // Each drawer in the set draws every cell of the class, using a pure
                        // translation to the cell's position.
                        drawer.Draw(coord_perHeight, coord => Matrix4x4.Translate(WarFogManager.CoordToPosition(coord, center)));
                    }
                }
            }
        }
    }
}
