// Plays the engine's part: the scene, then a few frames over one pipe line through the x,z points given.
using System;
using System.Linq;
using UnityEngine;

var player = new GameObject("Player");
var liveList = new GameObject("LiveList");
var holder = new GameObject("SystemHolder").AddComponent<SystemHolder>();
holder.playerObject = player;
holder.liveListObject = liveList;

// AddComponent has already run Awake, so the world and SystemHolder.instance exist here.
var world = holder.world;
var line = new PipeLine();
for (int i = 0; i < args.Length; i++) {
    // Each argument is "x,z"; for example "3,4" becomes the point (3, 0, 4).
    var xz = args[i].Split(',').Select(float.Parse).ToArray();
    var point = new ConnectionPoint { position = new(xz[0], 0, xz[1]) };
    // Only the line's two ends are intermediate connections; inner points keep the default
    // NodeConnection.
    if (i == 0 || i == args.Length - 1) point.connectionType = ConnectionPointType.IntermediateConnection;
    int id = world.add(point);
    unsafe {
        line.points.Add(new ConnectionPointPtr { p = world.get(id) });
    }
    // World ids count up from zero in the order points are added, so id - 1 is the previous
    // argument's point.
    if (i > 0) world.directedConnections.Add(new(id - 1, id));
}
world.pipeLines.Add(line);

for (int frame = 0; frame < 3; frame++) {
    holder.gameObject.BroadcastMessage("Update");
    liveList.BroadcastMessage("Update");
}
foreach (var obj in liveList.transform.children) {
    Console.WriteLine($"{obj.gameObject.name} {obj.position}");
    // Each live object's own children are printed indented below it.
    foreach (var ring in obj.children) {
        Console.WriteLine($"  {ring.gameObject.name} {ring.position}");
    }
}
