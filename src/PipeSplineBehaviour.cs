/*
 * Builds and refreshes the visible mesh for one pipe line. setup takes the line's point positions,
 * rounds them into a spline with smoothed corners, extrudes a tube mesh from it and places ring
 * objects along it, then colours everything once. After that, Update recolours the pipe on one
 * tick in six, using the item type and flow direction read from the line's two end points. setup
 * must run before the first Update, because updateMaterial reads pipeLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

public class PipeSplineBehaviour : MonoBehaviour {
    [NonSerialized]
    public PipeLine pipeLine;

    Mesh mesh;

    MaterialPropertyBlock contentsBlock;

    public GameObject ringPrefab;
    public GameObject endRingPrefab;

    public float radius = 0.25f;
    public int sides = 8;
    public int segmentsPerMetre = 12;

    public float cornerOffset = 0.4f;
    public float cornerCpOffset = 0.1f;
    
    public float ringsPerMetre = 0.5f;

    /// <summary>
    /// The mesh is created once and reused, so each setup call overwrites its contents instead of
    /// allocating a new mesh. The property block is likewise shared by every renderer in
    /// updateMaterial.
    /// </summary>
    void Awake() {
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        contentsBlock = new MaterialPropertyBlock();
    }

    List<GameObject> rings = new();

    /// <summary>
    /// Can be called again on the same object, so rings from the earlier call are destroyed first
    /// and do not pile up.
    /// </summary>
    public unsafe void setup(PipeLine pipeLine) {
        this.pipeLine = pipeLine;

        foreach (var v in rings) {
            Destroy(v);
        }
        rings.Clear();

        var positions = pipeLine.points.Select(p => p.p->getPosition(SystemHolder.instance.world)).ToList();
        List<BezierKnot> generatedSpline = SmoothCornerSplineTool.generate(positions, cornerOffset, cornerCpOffset);

        // The native spline owns native memory, so it is freed in the finally block even if
        // extrusion or ring placement throws. addRing reads this spline, so it may only be called
        // inside the try.
        var spline = new NativeSpline(generatedSpline);
        try {
            SplineMesh.Extrude(new[] { spline }, mesh, radius, sides, segmentsPerMetre, true, new Vector2(0f, 1f));

            void addRing(float t, GameObject prefab) {
                var inst = Instantiate(prefab, transform);
                rings.Add(inst);
                SplineUtility.Evaluate(spline, t, out var pos, out var tang, out var up);
                inst.transform.position = pos;
                inst.transform.rotation = Quaternion.LookRotation(tang, up);
            }

            {
                // An end ring goes at t = 0 only when the first point is an intermediate
                // connection and either it or its other side has nothing connected.
                var p = pipeLine.points[0];
                if (p.p->connectionType == ConnectionPointType.IntermediateConnection) {
                    if (p.p->connectedTo == null || NodeLogic.intermediateGetOtherSide(SystemHolder.instance.world, p.p)->connectedTo == null) {
                        addRing(0, endRingPrefab);
                    }
                }
            }

            {
                var p = pipeLine.points.Last();
                if (p.p->connectionType == ConnectionPointType.IntermediateConnection) {
                    if (p.p->connectedTo == null || NodeLogic.intermediateGetOtherSide(SystemHolder.instance.world, p.p)->connectedTo == null) {
                        addRing(1, endRingPrefab);
                    }
                }
            }

            if (ringPrefab != null) {
                float length = spline.GetLength();
                float interval = 1 / ringsPerMetre;
                // The loop stops half an interval before the end so no ring sits right at the far
                // tip. Example: length 10 and 0.5 rings per metre give interval 2, so rings go at
                // d = 2, 4, 6 and 8 (t = 0.2 to 0.8).
                for (float d = interval; d < length - interval * 0.5f; d += interval) {
                    addRing(d / length, ringPrefab);
                }
            }

            updateMaterial();
        } finally {
            spline.Dispose();
        }
    }

    void Update() {
        var interval = 6ul; // only update materials 6th of the time
        // Spreads the work across frames by instance ID. Example: ID 14 gives 14 % 6 = 2, so this
        // pipe recolours on ticks 2, 8, 14 and so on.
        if ((ulong)gameObject.GetInstanceID() % interval != SystemHolder.instance.world.data.currentTick % interval) {
            return;
        }
        updateMaterial();
    }

    unsafe void updateMaterial() {
        var end1 = pipeLine.points[0].p;
        var end2 = pipeLine.points.Last().p;

        // Scroll direction is 0 when the first end is not consuming. Otherwise it is -1 when the
        // first end is closer to the producer and 1 when it is not. The next line halves it to
        // ±0.5.
        float dir = end1->consuming ? (end1->distanceFromProducer < end2->distanceFromProducer ? -1 : 1) : 0;
        dir *= 0.5f;

        var type = end1->currentItemType;
        // RGB is doubled to brighten the emission, and alpha is forced to 1.
        var color = (Vector4)FluidPrototypes.instance[type].color;
        color.x *= 2;
        color.y *= 2;
        color.z *= 2;
        color.w = 1;

        // content visualization piece
        {
            // GetComponentsInChildren also returns this object's own renderer, so the main pipe
            // gets the scroll and colour values as well. The block below must run afterwards to
            // set its _ForceGlass back to 0.
            var bodies = GetComponentsInChildren<MeshRenderer>();
            foreach (var mr in bodies) {
                mr.GetPropertyBlock(contentsBlock);
                contentsBlock.SetFloat("_ScrollSpeed", dir);
                contentsBlock.SetVector("_EmissionColor", color);
                contentsBlock.SetFloat("_ForceGlass", 1);
                mr.SetPropertyBlock(contentsBlock);
            }
        }

        // main pipe piece
        {
            var mr = GetComponent<MeshRenderer>();
            mr.GetPropertyBlock(contentsBlock);
            contentsBlock.SetFloat("_ForceGlass", 0);
            mr.SetPropertyBlock(contentsBlock);
        }
    }
}
