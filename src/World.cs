using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe class World {
    public record struct ConnectionPair(int a, int b);

    public struct Data {
        public ulong currentTick;
    }

    public Data data;
    /// <summary>
    /// Pairs are directed: (a, b) and (b, a) are different entries, and a repeated pair is stored
    /// once.
    /// </summary>
    public HashSet<ConnectionPair> directedConnections = new();
    public HashSet<PipeLine> pipeLines = new();

    // each point in memory of its own, so a pointer to it stays valid
    List<nint> points = new();

    /// <summary>
    /// The point is copied into its own allocation. Ids are list indices, starting at 0 and never
    /// reused.
    /// </summary>
    public int add(ConnectionPoint point) {
        var p = (ConnectionPoint*)NativeMemory.Alloc((nuint)sizeof(ConnectionPoint));
        *p = point;
        points.Add((nint)p);
        return points.Count - 1;
    }

    public ConnectionPoint* get(int id) {
        // An unknown id throws ArgumentOutOfRangeException from the list indexer.
        return (ConnectionPoint*)points[id];
    }
}
