using System.Linq;
using UnityEngine;
using UnityEngine.Splines;
using Xunit;

public unsafe class PipeTests {
    const ConnectionPointType intermediate = ConnectionPointType.IntermediateConnection;
    GameObject player = new(), liveList = new();
    SystemHolder holder = new GameObject().AddComponent<SystemHolder>();
    World world => holder.world;

    public PipeTests() {
        holder.playerObject = player;
        holder.liveListObject = liveList;
    }

    T[] frame<T>() {
        holder.gameObject.BroadcastMessage("Update");
        liveList.BroadcastMessage("Update");
        // The stub skips inactive children, so objects switched off with SetActive(false) are not
        // returned.
        return liveList.GetComponentsInChildren<T>();
    }

    int point(float x, float z, ConnectionPointType type = 0) {
        return world.add(new ConnectionPoint { position = new(x, 0, z), connectionType = type });
    }

    World.ConnectionPair connect(float x) {
        // The two points lie 4 apart along x at z = 0; connect(40) joins (40, 0, 0) to (44, 0, 0).
        var pair = new World.ConnectionPair(point(x, 0), point(x + 4, 0));
        world.directedConnections.Add(pair);
        return pair;
    }

    void line(params int[] ids) {
        world.pipeLines.Add(new PipeLine { points = ids.Select(id => new ConnectionPointPtr { p = world.get(id) }).ToList() });
    }

    [Fact]
    public void bodiesFollowTheConnectionsNearThePlayer() {
        var first = connect(0);
        connect(200);
        var body = Assert.Single(frame<PipeBody>());
        Assert.False(body.GetComponent<ParticleSystem>().isPlaying);

        var near = connect(40);
        connect(80);
        var effects = frame<ParticleSystem>();
        // Three bodies exist now, and only the one for the pair at x = 40 is playing its effect.
        Assert.Equal(3, effects.Length);
        Assert.Equal(near, Assert.Single(effects, e => e.isPlaying).GetComponent<PipeBody>().connection);

        world.directedConnections.Remove(first);
        Assert.DoesNotContain(body, frame<PipeBody>());
        player.transform.position = new(0, 0, 150);
        // At z = 150 the player is over 155 units from every remaining point, the nearest being
        // (40, 0, 0), and no body is left.
        Assert.Empty(frame<PipeBody>());
    }

    [Fact]
    public void linesGetRingsEveryTwoAndCapsOnOpenEnds() {
        var end = point(6, 6, intermediate);
        world.get(end)->connectedTo = world.get(point(6, 7));
        // The end point links onward to (6, 7) and has (6, 5) as its other side, while the line's
        // first point has neither.
        world.get(end)->otherSide = point(6, 5, intermediate);
        line(point(0, 0, intermediate), point(6, 0), end);
        line(point(0, 20), point(4, 20));
        var pipes = frame<PipeSplineBehaviour>();
        // E: PipeEndRing, R: PipeRing
        Assert.Equal(new[] { "EERRRRR", "R" }, pipes.Select(p => string.Concat(p.transform.children.Select(r => r.gameObject.name[4]))));

        player.transform.position = new(0, 0, 110);
        // At z = 110 the first line is at least 104 away while the second, at z = 20, is 90 away;
        // the second keeps its same object.
        Assert.Equal(pipes[1], Assert.Single(frame<PipeSplineBehaviour>()));
    }

    [Fact]
    public void contentsScrollAwayFromTheProducerInTheFluidsColour() {
        int a = point(0, 0), b = point(4, 0);
        world.get(a)->consuming = true;
        world.get(b)->distanceFromProducer = 1;
        line(a, b);
        var ring = frame<MeshRenderer>()[1];
        var block = new MaterialPropertyBlock();
        ring.GetPropertyBlock(block);
        // Item type 0 is the first fluid, (0.1, 0.3, 0.8); doubled, with alpha 1, that gives (0.2,
        // 0.6, 1.6, 1).
        Assert.Equal(new Vector4(0.2f, 0.6f, 1.6f, 1), block.values["_EmissionColor"]);
        Assert.Equal(-0.5f, block.values["_ScrollSpeed"]);

        world.get(a)->distanceFromProducer = 2;
        world.get(a)->currentItemType = 1;
        bool due = false;
        for (int i = 0; i < 6; i++) {
            frame<MeshRenderer>();
            // Six ticks in a row hit each remainder mod 6 once, so the parent's id matches in
            // exactly one of these frames, and 0.5 is expected from that frame on.
            due |= (ulong)ring.transform.parent.gameObject.GetInstanceID() % 6 == world.data.currentTick % 6;
            ring.GetPropertyBlock(block);
            Assert.Equal(due ? 0.5f : -0.5f, block.values["_ScrollSpeed"]);
        }
        // Item type 1, (0.1, 0.08, 0.05), doubled gives (0.2, 0.16, 0.1).
        Assert.Equal(new Vector4(0.2f, 0.16f, 0.1f, 1), block.values["_EmissionColor"]);
    }

    [Fact]
    public void cornersBecomeTwoKnots() {
        // Reach is 0.4 - 0.1 = 0.3, so the corner at (6, 0, 0) becomes knots 0.4 before it along x
        // and 0.4 after it along z, each with tangents of length 0.3.
        var knots = SmoothCornerSplineTool.generate(new() { new(0, 0, 0), new(6, 0, 0), new(6, 0, 6) }, 0.4f, 0.1f);
        Assert.Equal(new BezierKnot[] {
            new(new(0, 0, 0)),
            new(new(5.6f, 0, 0), new(-0.3f, 0, 0), new(0.3f, 0, 0)),
            new(new(6, 0, 0.4f), new(0, 0, -0.3f), new(0, 0, 0.3f)),
            new(new(6, 0, 6)),
        }, knots);
    }
}
