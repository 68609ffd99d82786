/*
 * Places a body midway between its connection's two points, facing from a to b, using the world on
 * SystemHolder.instance, which must already be set; showEffect also starts its particle system.
 */
using System;
using UnityEngine;
using static World;

public class PipeBody : MonoBehaviour {
    [NonSerialized]
    public ConnectionPair connection;

    public unsafe void setup(ConnectionPair connection, bool showEffect) {
        this.connection = connection;
        var world = SystemHolder.instance.world;
        var a = world.get(connection.a)->getPosition(world);
        var b = world.get(connection.b)->getPosition(world);
        transform.position = (a + b) * 0.5f;
        transform.rotation = Quaternion.LookRotation(b - a, Vector3.up);
        if (showEffect) {
            GetComponent<ParticleSystem>().Play();
        }
    }
}
