// Stand-in for the Unity engine: the members the game calls, with no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z) {
        public static Vector3 up => new(0, 1, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity's normalized returns a zero
        /// vector.
        /// </summary>
        public Vector3 normalized => this * (1 / magnitude);
        public static float SqrMagnitude(Vector3 v) => v.sqrMagnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public record struct Vector4(float x, float y, float z, float w) {
        public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0);
    }

    public record struct Quaternion(Vector3 forward, Vector3 up) {
        /// <summary>
        /// Only stores the two vectors; Unity computes an actual rotation.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up) => new(forward, up);
    }

    public class Object {
        static int lastId;
        int id = ++lastId;

        public int GetInstanceID() => id;

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object {
            // Unlike Unity, which clones the given object, this loads a fresh copy of the prefab
            // with the same name, so state set on the original is not carried over.
            var go = Resources.Load<GameObject>((original as GameObject ?? (original as Component).gameObject).name);
            go.transform.SetParent(parent);
            go.BroadcastMessage("Awake");
            return go as T ?? go.GetComponent<T>();
        }

        /// <summary>
        /// Only detaches the object from its parent; Unity destroys it.
        /// </summary>
        public static void Destroy(GameObject obj) => obj.transform.SetParent(null);
    }

    public class GameObject : Object {
        public string name;
        public Transform transform;
        public bool activeSelf = true;
        List<Component> components = new();

        public GameObject(string name = null) {
            this.name = name;
            transform = (Transform)add(typeof(Transform));
        }

        internal Component add(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component {
            var c = add(typeof(T));
            send(c, "Awake");
            return (T)c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => components.OfType<T>()
            .Concat(transform.children.Where(t => t.gameObject.activeSelf).SelectMany(t => t.gameObject.GetComponentsInChildren<T>()))
            .ToArray();

        public void BroadcastMessage(string method) {
            foreach (var b in GetComponentsInChildren<MonoBehaviour>()) {
                send(b, method);
            }
        }

        static void send(Component c, string method) {
            // A missing method is skipped silently here; Unity's BroadcastMessage by default
            // reports an error when no component receives it.
            c.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(c, null);
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component {
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;
        public List<Transform> children = new();

        public void SetParent(Transform p) {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class Mesh {
        public Vector3[] vertices;
    }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class MaterialPropertyBlock {
        public Dictionary<string, object> values = new();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
    }

    public class MeshRenderer : Component {
        Dictionary<string, object> values = new();
        public void GetPropertyBlock(MaterialPropertyBlock block) => block.values = new(values);
        public void SetPropertyBlock(MaterialPropertyBlock block) => values = new(block.values);
    }

    public class ParticleSystem : Component {
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public static class Resources {
        // A prefab is Resources/<path>.json: component type names to their field values.
        public static T Load<T>(string path) where T : Object {
            var go = new GameObject(path);
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json"));
            foreach (var c in JsonDocument.Parse(json).RootElement.EnumerateObject()) {
                var component = go.add(Type.GetType(c.Name) ?? Type.GetType("UnityEngine." + c.Name));
                foreach (var f in c.Value.EnumerateObject()) {
                    var field = component.GetType().GetField(f.Name);
                    field.SetValue(component, field.FieldType == typeof(GameObject) ? Load<GameObject>(f.Value.GetString()) : f.Value.Deserialize(field.FieldType));
                }
            }
            return go as T;
        }
    }
}
