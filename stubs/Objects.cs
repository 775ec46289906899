// Stand-in for Unity's objects (Object, Component, Behaviour, MonoBehaviour, GameObject, Transform), written for this game.
// As in Unity, an Object tests false, and equals null, once destroyed; the lifecycle methods are found by name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;
        internal virtual bool Alive => !destroyed;
        public static implicit operator bool(Object o) => o is not null && o.Alive;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
        public static void Destroy(Object o) => Engine.toDestroy.Add(o);
        public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).kept = true;
        public static T[] FindObjectsOfType<T>() => Engine.Active().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Component : Object {
        public GameObject gameObject;
        internal override bool Alive => !destroyed && gameObject.Alive;
        public Transform transform => gameObject.transform;
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component {
        /// <summary>
        /// A plain field: changing it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        static readonly Dictionary<(System.Type, string), MethodInfo> methods = new();
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.Wait(this, time, methodName, null);
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);

        internal void Send(string method, params object[] args) {
            if (!methods.TryGetValue((GetType(), method), out var m)) {
                methods[(GetType(), method)] = m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new();
        internal bool kept;
        bool active = true;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        internal override bool Alive => !destroyed && (transform.parent is null || transform.parent.gameObject.Alive);
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag, with no OnEnable or OnDisable as Unity sends; a first activation is
        /// woken by the next frame.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(g => g.tag == tag).ToArray();
    }

    public class Transform : Component {
        /// <summary>
        /// Setting parent keeps the local position, so the world position moves, where Unity's
        /// parent setter keeps the world position; parent scale never affects position here, as it
        /// does in Unity.
        /// </summary>
        public Transform parent;
        Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : parent.rotation.inverse * (value - parent.position);
        }
        public Quaternion rotation {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : parent.rotation.inverse * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => rotation.inverse * direction;
        public void LookAt(Vector3 target) {
            var d = (target - position).normalized;
            rotation = Quaternion.Euler(-System.MathF.Asin(d.y) / Mathf.Deg2Rad, System.MathF.Atan2(d.x, d.z) / Mathf.Deg2Rad, 0);
        }
    }
}
