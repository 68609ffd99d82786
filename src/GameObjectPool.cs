/*
 * Reuses components: destroy deactivates an object and stacks it, and instantiate reactivates the
 * last one stacked, cloning the prefab only when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : Component {
    Stack<T> pooled = new();

    public T instantiate(T prefab) {
        if (pooled.TryPop(out var obj)) {
            obj.gameObject.SetActive(true);
            return obj;
        }
        return Object.Instantiate(prefab);
    }

    public void destroy(T obj) {
        obj.gameObject.SetActive(false);
        pooled.Push(obj);
    }
}
