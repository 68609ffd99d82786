// Stand-in for Unity's Splines package: the spline runs straight from knot to knot.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Mathematics { }

namespace UnityEngine.Splines {
    public record struct BezierKnot(Vector3 Position, Vector3 TangentIn = default, Vector3 TangentOut = default);

    public class NativeSpline : IDisposable {
        public IReadOnlyList<BezierKnot> knots;

        public NativeSpline(IReadOnlyList<BezierKnot> knots) {
            this.knots = knots;
        }

        public float segment(int i) => (knots[i].Position - knots[i - 1].Position).magnitude;

        public float GetLength() => Enumerable.Range(1, knots.Count - 1).Sum(segment);

        public void Dispose() { }
    }

    public static class SplineUtility {
        public static void Evaluate(NativeSpline spline, float t, out Vector3 position, out Vector3 tangent, out Vector3 up) {
            float d = t * spline.GetLength();
            int i = 1;
            while (i < spline.knots.Count - 1 && d > spline.segment(i)) {
                d -= spline.segment(i++);
            }
            var from = spline.knots[i - 1].Position;
            tangent = (spline.knots[i].Position - from).normalized;
            position = from + tangent * d;
            up = Vector3.up;
        }
    }

    public static class SplineMesh {
        /// <summary>
        /// Unity's Extrude builds a tube mesh of the given radius and sides; this stub ignores
        /// those arguments and only stores the knot positions as vertices.
        /// </summary>
        public static void Extrude(NativeSpline[] splines, Mesh mesh, float radius, int sides, int segmentsPerUnit, bool capped, Vector2 range) {
            mesh.vertices = splines.SelectMany(s => s.knots.Select(k => k.Position)).ToArray();
        }
    }
}
