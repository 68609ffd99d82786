/*
 * Gives a fluid's colour by item type through one shared instance; an index outside the array
 * throws IndexOutOfRangeException.
 */
using UnityEngine;

public record FluidPrototype(Vector3 color);

public class FluidPrototypes {
    public static FluidPrototypes instance = new();

    // water, oil
    FluidPrototype[] fluids = { new(new(0.1f, 0.3f, 0.8f)), new(new(0.1f, 0.08f, 0.05f)) };

    public FluidPrototype this[int itemType] => fluids[itemType];
}
