/*
 * Owns the world and its pipe syncer, both made in Awake, and publishes itself as the static
 * instance. Each Update syncs first, passing true only on tick zero, then advances the tick.
 */
using System;
using UnityEngine;

public class SystemHolder : MonoBehaviour {
    public static SystemHolder instance;

    [NonSerialized]
    public World world;

    // set in the scene
    public GameObject playerObject;
    public GameObject liveListObject;

    PipeSyncer pipeSyncer;

    void Awake() {
        instance = this;
        world = new World();
        pipeSyncer = new PipeSyncer(world);
    }

    void Update() {
        pipeSyncer.sync(world.data.currentTick == 0);
        world.data.currentTick++;
    }
}
