/*
 * Keeps pooled pipe visuals in step with the world around the player. sync first handles one
 * PipeBody per directed connection, then one PipeSplineBehaviour per pipe line. Each pass returns
 * live objects that are gone from the world or beyond 100 m to their per-type pools. It then
 * spawns objects for anything within 90 m that lacks one. The 10 m gap stops objects near the edge
 * from spawning and despawning every sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static World;

public class PipeSyncer {
    World world;

    Dictionary<PipeType, PipeBody> pipeBodyPrefabs = new();
    Dictionary<PipeType, GameObjectPool<PipeBody>> pipeBodyObjectPools = new();

    // connection plus pipe type
    struct PipeKey : IEquatable<PipeKey> {
        public ConnectionPair connection;
        public PipeType pipeType;

        public bool Equals(PipeKey other) {
            return connection.Equals(other.connection) && pipeType == other.pipeType;
        }

        public override int GetHashCode() {
            return HashCode.Combine(connection, (int)pipeType);
        }
    }
    Dictionary<PipeKey, PipeBody> livePipeBodies = new();

    // spline behaviours
    Dictionary<PipeType, PipeSplineBehaviour> pipeSplinePrefabs = new();
    Dictionary<PipeType, GameObjectPool<PipeSplineBehaviour>> pipeSplineObjectPools = new();
    Dictionary<PipeLine, PipeSplineBehaviour> livePipeSplines = new();

    /// <summary>
    /// Loads one body prefab and one spline prefab for every PipeType value. It creates an empty
    /// pool for each, and asserts that every resource was found with the right component.
    /// </summary>
    public PipeSyncer(World world) {
        this.world = world;
        foreach (PipeType type in Enum.GetValues(typeof(PipeType))) {
            pipeBodyPrefabs[type] = Resources.Load<GameObject>("PipePrefabReal" + type.ToString()).GetComponent<PipeBody>();
            SUtil.ReleaseAssert(pipeBodyPrefabs[type] != null, "");
            pipeBodyObjectPools[type] = new();

            pipeSplinePrefabs[type] = Resources.Load<GameObject>("PipeSplinePrefab" + type.ToString()).GetComponent<PipeSplineBehaviour>();
            SUtil.ReleaseAssert(pipeSplinePrefabs[type] != null, "");
            pipeSplineObjectPools[type] = new();
        }
    }

    /// <summary>
    /// Kept only while the connection still exists and its nearer end is within 100 m (compared
    /// squared, as 10000).
    /// </summary>
    unsafe bool isStillAlive(PipeBody liveObject) {
        if (!world.directedConnections.Contains(liveObject.connection)) return false;
        var p = world.get(liveObject.connection.a);
        var p2 = world.get(liveObject.connection.b);
        float dist = (p->getPosition(world) - SystemHolder.instance.playerObject.transform.position).sqrMagnitude;
        float dist2 = (p2->getPosition(world) - SystemHolder.instance.playerObject.transform.position).sqrMagnitude;
        if (Math.Min(dist, dist2) > 100 * 100) return false;
        return true;
    }

    /// <summary>
    /// True if any single point of the line is within the distance; a line with no points is never
    /// within it.
    /// </summary>
    unsafe bool isWithinDistanceLimit(PipeLine line, float distance) {
        var wp = SystemHolder.instance.playerObject.transform.position;
        float distSq = distance * distance;
        for (int i = 0; i < line.points.Count; i++) {
            if (Vector3.SqrMagnitude(wp - line.points[i].p->getPosition(world)) < distSq) {
                return true;
            }
        }
        return false;
    }

    bool isStillAlive(PipeSplineBehaviour liveObject) {
        if (!world.pipeLines.Contains(liveObject.pipeLine)) return false;
        if (!isWithinDistanceLimit(liveObject.pipeLine, 100)) return false;
        return true;
    }

    public void sync(bool isInitialSync) {
        syncPipeBodies(isInitialSync);
        syncPipelineSplineMeshes();
    }

    unsafe void syncPipeBodies(bool isInitialSync) {
        // kill the dead
        List<PipeKey> toDelete = null;
        // Dead keys are collected and removed after the loop, because a dictionary cannot be
        // changed while it is being enumerated.
        foreach (var (analog, liveObject) in livePipeBodies) {
            if (!isStillAlive(liveObject)) {
                pipeBodyObjectPools[analog.pipeType].destroy(liveObject);
                (toDelete ??= new()).Add(analog);
            }
        }
        if (toDelete != null) {
            foreach (var analog in toDelete) {
                livePipeBodies.Remove(analog);
            }
        }

        // spawn missing
        foreach (var conn in world.directedConnections) {
            {
                var p = world.get(conn.a);
                var p2 = world.get(conn.b);
                float dist = (p->getPosition(world) - SystemHolder.instance.playerObject.transform.position).sqrMagnitude;
                float dist2 = (p2->getPosition(world) - SystemHolder.instance.playerObject.transform.position).sqrMagnitude;

                float closerDistance = Math.Min(dist, dist2);

                // The spawn radius of 90 m is smaller than the 100 m kill radius used in
                // isStillAlive.
                if (closerDistance > 90 * 90) continue;

                var analog = new PipeKey() { connection = conn, pipeType = p->pipeType };
                if (!livePipeBodies.TryGetValue(analog, out var liveObject)) {
                    liveObject = pipeBodyObjectPools[analog.pipeType].instantiate(pipeBodyPrefabs[analog.pipeType]);
                    livePipeBodies[analog] = liveObject;
                    liveObject.transform.SetParent(SystemHolder.instance.liveListObject.transform);

                    // The spawn effect is skipped on the initial sync and for connections whose
                    // nearer end is 50 m or more away.
                    bool shouldShowEffect = (!isInitialSync) && closerDistance < 50 * 50;
                    liveObject.setup(conn, shouldShowEffect);
                }
            }
        }
    }


    public void syncPipelineSplineMeshes() {
        List<PipeLine> toDelete = null;
        foreach (var (analog, liveObject) in livePipeSplines) {
            if (!isStillAlive(liveObject)) {
                // The pool is chosen by the line's own pipe type, which is also the pool its
                // object was drawn from at spawn.
                pipeSplineObjectPools[analog.pipeType].destroy(liveObject);
                (toDelete ??= new()).Add(analog);
            }
        }
        if (toDelete != null) {
            foreach (var analog in toDelete) {
                livePipeSplines.Remove(analog);
            }
        }

        // spawn missing
        foreach (var v in world.pipeLines) {
            // Uses the same 90 m spawn and 100 m kill gap as the pipe bodies, but measured to any
            // point of the line, not just its ends.
            if (!isWithinDistanceLimit(v, 90)) continue;

            if (!livePipeSplines.TryGetValue(v, out var liveObject)) {
                liveObject = pipeSplineObjectPools[v.pipeType].instantiate(pipeSplinePrefabs[v.pipeType]);
                livePipeSplines[v] = liveObject;
                liveObject.transform.SetParent(SystemHolder.instance.liveListObject.transform);

                // A pooled object may have been used for another line before, which is why setup
                // clears its old rings.
                liveObject.setup(v);
            }
        }
    }
}
