/*
 * Holds one pipe connection point, which World keeps in native memory and hands out as a raw
 * pointer. A PipeLine lists its points in order as ConnectionPointPtr wrappers, and
 * intermediateGetOtherSide turns a point's otherSide id back into a pointer through World.get.
 */
using System.Collections.Generic;
using UnityEngine;

public enum ConnectionPointType { NodeConnection, IntermediateConnection }

public enum PipeType { Normal }

public unsafe struct ConnectionPoint {
    public Vector3 position;
    public ConnectionPointType connectionType;
    public PipeType pipeType;
    public ConnectionPoint* connectedTo;
    // for an intermediate connection, the id of the point on its other side
    public int otherSide;
    public bool consuming;
    public int distanceFromProducer;
    // index into FluidPrototypes
    public int currentItemType;

    public Vector3 getPosition(World world) {
        return position;
    }
}

/// <summary>
/// A pointer type cannot be a generic type argument, so this wrapper is what lets a List hold point
/// pointers.
/// </summary>
public unsafe struct ConnectionPointPtr {
    public ConnectionPoint* p;
}

public class PipeLine {
    public PipeType pipeType;
    public List<ConnectionPointPtr> points = new();
}

public static class NodeLogic {
    public static unsafe ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* p) {
        return world.get(p->otherSide);
    }
}
