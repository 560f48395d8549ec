// Stand-in for the Unity engine API that the game scripts call (UnityEngine, UnityEngine.UI): no
// rendering, only objects, components, the MonoBehaviour messages, time, input and a minimal 2D
// physics. The host drives it with Engine.Run and reads what played from Engine.played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

    public class SerializeField : Attribute { }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum KeyCode { Space }
    public class WaitForEndOfFrame { }
    public class WaitForFixedUpdate { }
    public class AnimationClip : Object { }

    /// <summary>
    /// The host's side: the objects of the stage, the frame loop at a fixed step of 0.02 s, and what
    /// played (animations, sounds, particles, log lines) in the order it played.
    /// </summary>
    public static class Engine {
        public static List<string> played = new List<string>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static bool loading;
        static List<Invocation> invokes = new List<Invocation>();
        static List<Routine> routines = new List<Routine>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frame;

        class Invocation { public MonoBehaviour behaviour; public string method; public float at, repeat; }
        class Routine { public IEnumerator routine; public int frame; }

        /// <summary>Builds a stage as loading a scene does: Awake and OnEnable run once all is built.</summary>
        public static void Load(Action build) {
            int first = objects.Count;
            loading = true;
            try { build(); } finally { loading = false; }
            foreach (GameObject o in objects.Skip(first).Where(o => o.activeInHierarchy).ToList()) {
                o.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Enable(true));
            }
        }

        /// <summary>Holds the key (Space, Mouse0, Submit, Cancel) down for the next frame.</summary>
        public static void Press(string key) {
            Input.next.Add(key);
        }

        public static void Run(float seconds) {
            for (int n = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); n > 0; n--) Frame();
        }

        /// <summary>Drops the whole stage, its timers and prefs, and sets the time back to 0.</summary>
        public static void Reset() {
            foreach (GameObject o in objects) {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            invokes.Clear();
            routines.Clear();
            played.Clear();
            PlayerPrefs.ints.Clear();
            frame = 0;
            Time.time = 0;
        }

        static void Frame() {
            frame++;
            Time.time = frame * Time.fixedDeltaTime;
            Input.down = Input.next;
            Input.next = new HashSet<string>();
            Each("FixedUpdate");
            StartPending();
            Physics2D.Step();
            Resume(r => r.routine.Current is WaitForFixedUpdate);
            Each("Update");
            foreach (Invocation i in invokes.Where(i => i.at <= Time.time + 0.001f).OrderBy(i => i.at).ToList()) {
                if (!invokes.Contains(i)) continue;
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                Call(i.behaviour, i.method, null);
            }
            Resume(r => !(r.routine.Current is WaitForFixedUpdate || r.routine.Current is WaitForEndOfFrame) && r.frame < frame);
            Resume(r => r.routine.Current is WaitForEndOfFrame);
            Input.down.Clear();
        }

        /// <summary>The components of type T on active objects.</summary>
        internal static List<T> Active<T>() {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
        }

        static void StartPending() {
            foreach (MonoBehaviour b in Active<MonoBehaviour>().Where(b => !b.started)) {
                b.started = true;
                Call(b, "Start", null);
            }
        }

        /// <summary>Start for those not started yet, then the message, to active objects only.</summary>
        static void Each(string message) {
            StartPending();
            foreach (MonoBehaviour b in Active<MonoBehaviour>()) {
                if (b.gameObject.activeInHierarchy) Call(b, message, null);
            }
        }

        internal static bool Call(object target, string name, object arg) {
            if (!methods.TryGetValue((target.GetType(), name), out MethodInfo m)) {
                m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(target.GetType(), name)] = m;
            }
            m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
            return m != null;
        }

        internal static void Invoke(MonoBehaviour behaviour, string method, float time, float repeat) {
            invokes.Add(new Invocation { behaviour = behaviour, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour behaviour) {
            invokes.RemoveAll(i => i.behaviour == behaviour);
        }

        internal static void Step(IEnumerator routine) {
            routines.RemoveAll(r => r.routine == routine);
            if (routine.MoveNext()) routines.Add(new Routine { routine = routine, frame = frame });
        }

        static void Resume(Func<Routine, bool> due) {
            foreach (Routine r in routines.Where(due).ToList()) Step(r.routine);
        }
    }

    public class Object {
        internal bool destroyed;

        public static implicit operator bool(Object o) {
            // Only Engine.Reset sets destroyed here, as this stub has no Destroy. In Unity a
            // destroyed object also tests false.
            return o is not null && !o.destroyed;
        }

        /// <summary>Copies the object and its children; references into the original point at the copy.</summary>
        public static Object Instantiate(Object original) {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // The cast means only a GameObject can be copied here. Unity's Instantiate also takes
            // a component and copies its whole object.
            GameObject copy = Clone((GameObject)original, map);
            foreach (Component c in map.Values.OfType<Component>()) {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object n)) f.SetValue(c, n);
                    }
                }
            }
            if (copy.activeSelf) copy.Enable(true);
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            GameObject copy = (GameObject)Instantiate(original);
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return copy;
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> map) {
            // The copy keeps the name unchanged, while Unity adds a (Clone) suffix.
            // GameObject.Find by a template's name can therefore return a copy here.
            GameObject copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components) {
                Component k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                copy.components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in original.transform.children) {
                Transform k = Clone(child.gameObject, map).transform;
                k.parentTransform = copy.transform;
                copy.transform.children.Add(k);
            }
            return copy;
        }

        /// <summary>Active objects only, in an array of the asked type.</summary>
        public static Object[] FindObjectsOfType(Type type) {
            Object[] found = Engine.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.Prepend<Object>(o)).Where(type.IsInstanceOfType).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }

    public class GameObject : Object {
        public string name;
        public string tag = "Untagged";
        internal List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) {
            // Compares the whole name only. Unity's Find also takes a path with slashes through
            // the hierarchy.
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        internal IEnumerable<GameObject> Tree() {
            return transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
        }

        /// <summary>Awake (the first time) and OnEnable, or OnDisable, for the active part of the tree.</summary>
        internal void Enable(bool on) {
            foreach (GameObject o in Tree().Where(o => o.activeInHierarchy).ToList()) {
                o.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Enable(on));
            }
        }

        public void SetActive(bool value) {
            if (activeSelf == value) return;
            if (!value && !Engine.loading) Enable(false);
            activeSelf = value;
            if (value && !Engine.loading) Enable(true);
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new() {
            T c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy && !Engine.loading) b.Enable(true);
            return c;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) received |= Engine.Call(b, methodName, value);
            // A missing receiver becomes a Log line in Engine.played. Unity reports it as an
            // error.
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.Log("SendMessage " + methodName + " has no receiver");
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            foreach (GameObject o in Tree().Where(o => o.activeInHierarchy).ToList()) o.SendMessage(methodName, parameter, options);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return gameObject.Tree().SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>A position is the parent's position plus the local one; no rotation or scale applies.</summary>
    public class Transform : Component, IEnumerable {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>Keeps the world position.</summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
            }
        }

        public int childCount => children.Count;

        public IEnumerator GetEnumerator() {
            return children.GetEnumerator();
        }
    }

    public class MonoBehaviour : Component {
        internal bool awoken, started;

        internal void Enable(bool on) {
            if (on && !awoken) {
                awoken = true;
                Engine.Call(this, "Awake", null);
            }
            Engine.Call(this, on ? "OnEnable" : "OnDisable", null);
        }

        public void Invoke(string methodName, float time) {
            Engine.Invoke(this, methodName, time, 0);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) {
            Engine.Invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() {
            Engine.CancelInvoke(this);
        }

        /// <summary>Runs to the first yield now; WaitForFixedUpdate, WaitForEndOfFrame or the next frame resume it.</summary>
        public void StartCoroutine(IEnumerator routine) {
            // The routine belongs to no behaviour, and no Coroutine is returned. Deactivating the
            // object leaves it running, whereas Unity stops an object's coroutines when it is
            // deactivated.
            Engine.Step(routine);
        }
    }

    public static class Time {
        public static float time;
        /// <summary>
        /// deltaTime stays 0.02 s here. In Unity it is the measured length of each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Input {
        internal static HashSet<string> down = new HashSet<string>(), next = new HashSet<string>();

        public static bool GetKeyDown(KeyCode key) {
            return down.Contains(key.ToString());
        }

        public static bool GetMouseButtonDown(int button) {
            return down.Contains("Mouse" + button);
        }

        public static bool GetButtonDown(string buttonName) {
            return down.Contains(buttonName);
        }
    }

    public class Collider2D : Component {
        public bool enabled = true;
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
        internal Vector2 min => (Vector2)transform.position + offset - size * 0.5f;
        internal Vector2 max => (Vector2)transform.position + offset + size * 0.5f;
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity;
        internal Collider2D contact;
    }

    public class Collision2D {
        public GameObject gameObject;
    }

    /// <summary>
    /// Bodies fall under gravity and stop on top of the highest enabled collider under them, which
    /// gets OnCollisionEnter2D when that contact begins. Nothing pushes sideways.
    /// </summary>
    public static class Physics2D {
        const float gravity = -9.81f;

        static List<BoxCollider2D> Colliders() {
            return Engine.Active<BoxCollider2D>().Where(c => c.enabled).ToList();
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB) {
            Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            return Colliders().Where(c => c.min.x <= max.x && c.max.x >= min.x && c.min.y <= max.y && c.max.y >= min.y).ToArray();
        }

        internal static void Step() {
            List<BoxCollider2D> colliders = Colliders();
            foreach (Rigidbody2D body in Engine.Active<Rigidbody2D>()) {
                BoxCollider2D box = body.GetComponent<BoxCollider2D>();
                body.velocity.y += gravity * Time.fixedDeltaTime;
                float move = body.velocity.y * Time.fixedDeltaTime;
                BoxCollider2D ground = move > 0 ? null : colliders
                    .Where(c => c.gameObject != body.gameObject && !c.GetComponent<Rigidbody2D>())
                    .Where(c => c.min.x < box.max.x && c.max.x > box.min.x && c.max.y <= box.min.y + 0.001f && c.max.y >= box.min.y + move)
                    .OrderByDescending(c => c.max.y).FirstOrDefault();
                Vector3 p = body.transform.position;
                body.transform.position = new Vector3(p.x, ground ? ground.max.y - box.offset.y + box.size.y * 0.5f : p.y + move, p.z);
                if (ground) body.velocity.y = 0;
                Collider2D before = body.contact;
                body.contact = ground;
                if (ground && ground != before) {
                    // Only the body's object gets OnCollisionEnter2D. Unity also sends it to the
                    // object of the collider that was hit.
                    body.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = ground.gameObject }, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public class Animator : Component {
        /// <summary>
        /// Only records the call. No state changes and no clip plays, unlike Unity's Animator.
        /// </summary>
        public void Play(string stateName) {
            Engine.played.Add("Animator " + gameObject.name + " " + stateName);
        }
    }

    public class ParticleSystem : Component {
        /// <summary>
        /// Only records the call. No particles are emitted.
        /// </summary>
        public void Play() {
            Engine.played.Add("ParticleSystem " + gameObject.name);
        }
    }

    /// <summary>Every sound of this stand-in plays for half a second.</summary>
    public class AudioSource : Component {
        float playedAt = float.MinValue;
        public bool isPlaying => Time.time - playedAt < 0.5f;

        public void Play() {
            playedAt = Time.time;
            Engine.played.Add("AudioSource " + gameObject.name);
        }
    }

    public struct Keyframe {
        public float time, value;

        public Keyframe(float time, float value) {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Linear between keys and flat beyond them.</summary>
    public class AnimationCurve {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        public float Evaluate(float time) {
            int i = Array.FindIndex(keys, k => k.time >= time);
            if (i <= 0) return keys[i == 0 ? 0 : keys.Length - 1].value;
            Keyframe a = keys[i - 1], b = keys[i];
            // Unity's Keyframe(time, value) has flat tangents, so its curve eases between keys.
            // Here it is a straight line: 250 on Stage's curve gives 1.25.
            return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
        }
    }

    public class Camera : Component {
        public static Camera main => Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault();

        /// <summary>An orthographic view ten units high, centred on the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 d = position - transform.position;
            return new Vector3(Screen.width / 2f + d.x * Screen.height / 10f, Screen.height / 2f + d.y * Screen.height / 10f, d.z);
        }
    }

    /// <summary>
    /// A separate component here. In Unity a RectTransform takes the place of the object's
    /// Transform.
    /// </summary>
    public class RectTransform : Component {
        public Vector2 anchorMin, anchorMax;
        public Vector3 anchoredPosition3D;

        public Vector2 anchoredPosition {
            get { return anchoredPosition3D; }
            set { anchoredPosition3D = value; }
        }
    }

    public static class Screen {
        /// <summary>
        /// A fixed size. Unity reports the real screen or window.
        /// </summary>
        public static int width = 1024, height = 768;
    }

    public static class Application {
        /// <summary>
        /// Only records the URL. Nothing is opened.
        /// </summary>
        public static void OpenURL(string url) {
            Engine.played.Add("OpenURL " + url);
        }

        /// <summary>
        /// Only records the name. No scene is loaded and the stage stays as it is.
        /// </summary>
        public static void LoadLevel(string name) {
            Engine.played.Add("LoadLevel " + name);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            // Goes into Engine.played, so Program prints it with the command's block.
            Engine.played.Add("Log " + message);
        }
    }

    public static class PlayerPrefs {
        /// <summary>
        /// Kept in memory only, with int values only, and cleared by Engine.Reset. Unity saves
        /// PlayerPrefs on the device across runs.
        /// </summary>
        internal static Dictionary<string, int> ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value) {
            ints[key] = value;
        }

        public static int GetInt(string key, int defaultValue) {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }
    }

    public static class Mathf {
        public static int RoundToInt(float f) {
            return (int)Math.Round(f);
        }

        public static int Clamp(int value, int min, int max) {
            return Math.Clamp(value, min, max);
        }
    }

    public static class Random {
        static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        /// <summary>max is exclusive; a range with max at or below min gives min.</summary>
        public static int Range(int min, int max) {
            return random.Next(min, Math.Max(min, max));
        }
    }

    public struct Quaternion {
        public static Quaternion identity => new Quaternion();
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3();
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }
}

namespace UnityEngine.UI {

    public class Text : Component {
        public string text;
    }

    public class Image : Component {
        public float fillAmount;
    }
}
