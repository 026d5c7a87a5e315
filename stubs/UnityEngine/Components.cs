// Stand-in for Unity's built-in components (UnityEngine): 2D colliders and rigidbodies, the orthographic
// camera, RectTransformUtility, particle systems, sprites, lights, curves and gradients, and the
// immediate-mode GUI (buttons clicked by the host, labels kept for reading).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal virtual Vector2 HalfSize => Vector2.zero;

        /// <summary>
        /// Tests axis-aligned boxes only: a circle counts as its bounding square, and the body's
        /// rotation moves the centre but not the extents, unlike Unity's exact shape tests.
        /// </summary>
        internal bool Overlaps(Collider2D other)
        {
            Vector2 a = Center, b = other.Center, ha = HalfSize, hb = other.HalfSize;
            return Math.Abs(a.x - b.x) <= ha.x + hb.x && Math.Abs(a.y - b.y) <= ha.y + hb.y;
        }

        Vector2 Scale => new Vector2(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
        /// <summary>The offset turns with the body, so a blade set off its pivot sweeps around it.</summary>
        internal Vector2 Center
        {
            get
            {
                float angle = transform.eulerAngles.z * Mathf.PI / 180f, x = offset.x * Scale.x, y = offset.y * Scale.y;
                return (Vector2)transform.position + new Vector2(x * (float)Math.Cos(angle) - y * Mathf.Sin(angle), x * Mathf.Sin(angle) + y * (float)Math.Cos(angle));
            }
        }
        protected Vector2 Scaled(Vector2 v) => new Vector2(v.x * Scale.x, v.y * Scale.y);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        internal override Vector2 HalfSize => Scaled(size * 0.5f);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 HalfSize => Scaled(new Vector2(radius, radius));
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public Vector2 velocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, value);
        }
    }

    /// <summary>An orthographic camera; Camera.main is the first active one tagged MainCamera.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

        float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>
        /// Treats every camera as orthographic and ignores its rotation; Unity's conversions also
        /// handle perspective and rotated cameras.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p) => new Vector3(
            (p.x - transform.position.x) / (2f * HalfWidth) + 0.5f,
            (p.y - transform.position.y) / (2f * orthographicSize) + 0.5f,
            p.z - transform.position.z);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(
            (p.x / Screen.width - 0.5f) * 2f * HalfWidth + transform.position.x,
            (p.y / Screen.height - 0.5f) * 2f * orthographicSize + transform.position.y,
            p.z + transform.position.z);
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;

        /// <summary>
        /// Only subtracts the rect's world position and always returns true; Unity maps into the
        /// rect's rotated, scaled local space and returns false when the point's ray misses the
        /// rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            localPoint = world - rect.position;
            return true;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public void Play(bool withChildren = true)
        {
            foreach (var p in Family(withChildren)) p.isPlaying = true;
        }

        /// <summary>
        /// stopBehavior is ignored; in Unity, StopEmittingAndClear also removes the live particles,
        /// which this stub does not model.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Family(withChildren)) p.isPlaying = false;
        }

        IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public MainModule main => new MainModule(this);

        /// <summary>A view that writes through to its particle system, as Unity's modules do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    [Serializable]
    public class AnimationCurve { }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] keys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        /// <summary>Hands back a copy, as Unity does: edits take effect once assigned back.</summary>
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])keys.Clone(); set => keys = (GradientColorKey[])value.Clone(); }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    /// <summary>A button answers true in the frame after the host queued a click on its text; labels are kept.</summary>
    public static class GUI
    {
        static readonly HashSet<string> queued = new HashSet<string>(), clicked = new HashSet<string>();
        public static readonly List<string> Labels = new List<string>();

        public static void QueueClick(string text) => queued.Add(text);

        /// <summary>
        /// The rect is ignored, so every button with the clicked text answers true; Unity also
        /// checks that the pointer lies within the rect.
        /// </summary>
        public static bool Button(Rect position, string text) => clicked.Contains(text);
        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);

        internal static void BeginFrame()
        {
            Labels.Clear();
            clicked.Clear();
            clicked.UnionWith(queued);
            queued.Clear();
        }

        internal static void EndFrame() => clicked.Clear();
    }
}
