// Stand-in for Unity's sound, animation, rendering and UI-canvas components, written for this game.
// Nothing is played or drawn: each object only keeps the state that the scripts set (an AudioSource knows volume, pitch, playing or paused).
using System.Linq;

namespace UnityEngine {
    public class AudioSource : Behaviour {
        public float volume = 1, pitch = 1;
        public bool isPlaying { get; private set; }
        bool paused;

        public void Play() { isPlaying = true; paused = false; }
        public void Stop() { isPlaying = paused = false; }
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= paused; paused = false; }
    }

    public static class AudioListener {
        public static float volume = 1;
    }

    public class Animator : Behaviour {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where SetTrigger sets the named trigger
        /// parameter on the animator.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public class Material : Object {
        public Color color;
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
    }

    public class MeshRenderer : Behaviour { }

    public class TrailRenderer : Behaviour {
        public bool emitting;
    }

    public class WindZone : Component {
        public float windMain;
    }

    public class ParticleSystem : Component {
        public float playbackSpeed = 1;
        public bool isEmitting;
        public ShapeModule shape;
        public void Play() => isEmitting = true;
        public void Stop() => isEmitting = false;
        public struct ShapeModule {
            public Vector3 scale;
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// Any first camera counts here, unlike Unity, whose Camera.main is the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        // A 60 degree perspective camera on a 1920 x 1080 screen.
        public Vector3 ScreenToWorldPoint(Vector3 p) {
            float h = p.z * System.MathF.Tan(30 * Mathf.Deg2Rad), w = h * 1920 / 1080;
            return transform.position + transform.rotation * new Vector3((p.x / 1920 * 2 - 1) * w, (p.y / 1080 * 2 - 1) * h, p.z);
        }
    }

    public class CanvasGroup : Component {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public static class Gizmos {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
