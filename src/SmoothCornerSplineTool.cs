using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

public static class SmoothCornerSplineTool {
    // each inner corner becomes two knots, cornerOffset before and after it, with tangents
    // along their sides reaching to cornerCpOffset from the corner
    public static List<BezierKnot> generate(List<Vector3> positions, float cornerOffset, float cornerCpOffset) {
        // The endpoints get no tangents. An empty list throws here, and one position gives two
        // knots at the same point.
        var knots = new List<BezierKnot> { new(positions[0]) };
        // The tangent length is what keeps the control points cornerCpOffset from the corner. With
        // 0.4 and 0.1, reach is 0.3, and a knot at 5.6 has its control point at 5.9, 0.1 short of
        // the corner at 6.
        float reach = cornerOffset - cornerCpOffset;
        for (int i = 1; i < positions.Count - 1; i++) {
            var corner = positions[i];
            var dirIn = (corner - positions[i - 1]).normalized;
            var dirOut = (positions[i + 1] - corner).normalized;
            knots.Add(new(corner - dirIn * cornerOffset, -dirIn * reach, dirIn * reach));
            knots.Add(new(corner + dirOut * cornerOffset, -dirOut * reach, dirOut * reach));
        }
        knots.Add(new(positions[^1]));
        return knots;
    }
}
