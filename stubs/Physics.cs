// Stand-in for Unity's physics (Rigidbody, colliders, Physics.Raycast, LayerMask), written for this game.
// A step moves each Rigidbody by its velocity after its forces and drag, with no gravity (the scripts make their own);
// raycasts hit axis-aligned BoxColliders; a SphereCollider that starts to overlap a trigger sphere sends OnTriggerEnter to both objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Rigidbody : Component {
        public Vector3 velocity;
        public float drag;
        Vector3 force;

        public void AddForce(Vector3 f) => force += f;
        public void MovePosition(Vector3 position) => transform.position = position;

        internal void Step(float dt) {
            velocity = (velocity + force * dt) * Mathf.Max(0, 1 - drag * dt);
            force = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public class Collider : Behaviour {
        public bool isTrigger;
    }

    public class BoxCollider : Collider {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class SphereCollider : Collider {
        public float radius = 0.5f;
    }

    public struct RaycastHit {
        public float distance;
    }

    public struct LayerMask {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics {
        static HashSet<(SphereCollider, SphereCollider)> touching = new();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = new RaycastHit { distance = maxDistance };
            bool hit = false;
            var d = direction.normalized;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled && (layerMask & 1 << b.gameObject.layer) != 0)) {
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++) {
                    // Extents ignore the transform's scale, which Unity applies to a box
                    // collider's size.
                    float low = box.transform.position[i] - box.size[i] / 2, high = low + box.size[i];
                    if (d[i] == 0) {
                        if (origin[i] < low || origin[i] > high) { far = -1; }
                        continue;
                    }
                    float t1 = (low - origin[i]) / d[i], t2 = (high - origin[i]) / d[i];
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near >= 0 && near <= far && near <= hitInfo.distance) {
                    hitInfo.distance = near;
                    hit = true;
                }
            }
            return hit;
        }

        internal static void Step() {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) {
                rb.Step(Time.fixedDeltaTime);
            }
            var spheres = Object.FindObjectsOfType<SphereCollider>().Where(s => s.enabled).ToList();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < spheres.Count; i++) {
                for (int j = i + 1; j < spheres.Count; j++) {
                    var (a, b) = (spheres[i], spheres[j]);
                    // Only sphere pairs are tested, with no Rigidbody needed and no OnTriggerStay
                    // or OnTriggerExit; Unity sends trigger messages only when one of the two has
                    // a Rigidbody.
                    if ((a.isTrigger || b.isTrigger) && Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius && now.Add((a, b)) && !touching.Contains((a, b))) {
                        Enter(a, b);
                        Enter(b, a);
                    }
                }
            }
            touching = now;
        }

        static void Enter(Collider self, Collider other) {
            foreach (var b in self.gameObject.components.OfType<MonoBehaviour>().ToList().Where(Engine.Runs)) {
                b.Send("OnTriggerEnter", other);
            }
        }
    }
}
