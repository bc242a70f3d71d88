/*
 * Stand-in for the Unity engine, which can't run here: a plain object tree, scenes that the host
 * builds in code, and a frame loop that sends the scripts their messages and runs their coroutines.
 * Only the members that the scripts in src/ call are here. The host (stubs/Player) drives it
 * through Engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// The host's side: scene registration, loading, frames and key presses.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> toDestroy = new List<GameObject>();
        private static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        internal static int activeScene = -1;
        internal static int pendingScene = -1;
        internal static int frame;
        private static bool building;

        public static bool QuitRequested { get; internal set; }

        public static string ActiveSceneName => activeScene < 0 ? null : scenes[activeScene].Key;

        /// <summary>
        /// Clears every scene, object and frame count, for a new start.
        /// </summary>
        public static void Reset()
        {
            Unload();
            scenes.Clear();
            activeScene = pendingScene = -1;
            frame = 0;
            QuitRequested = false;
            Input.Release();
        }

        /// <summary>
        /// Adds a scene in build order; the builder makes its objects and assets.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0)
            {
                // Unity logs an error for a scene name that is not in the build and loads nothing.
                // This stub throws, from Load and from SceneManager.LoadScene alike.
                throw new ArgumentException("Scene '" + name + "' is not in the build");
            }
            return index;
        }

        /// <summary>
        /// Loads a scene at once, outside the frame loop.
        /// </summary>
        public static void Load(string name)
        {
            LoadNow(SceneIndex(name));
        }

        private static void Unload()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            EventSystem.current = null;
        }

        private static void LoadNow(int index)
        {
            Unload();
            activeScene = index;
            building = true;
            try
            {
                scenes[index].Value();
            }
            finally
            {
                building = false;
            }
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (b.gameObject.InScene)
                {
                    Send(b, "Awake");
                }
            }
        }

        /// <summary>
        /// Makes a root object that stays outside the scene, as a prefab asset does.
        /// </summary>
        public static GameObject Asset(string name)
        {
            GameObject go = new GameObject(name);
            go.asset = true;
            return go;
        }

        public static void PressKey(KeyCode key)
        {
            Input.pending.Add(key);
        }

        /// <summary>
        /// Runs frames until the given engine time has passed or the program quits.
        /// </summary>
        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / Time.deltaTime); n > 0 && !QuitRequested; n--)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            frame++;
            Input.Press();
            foreach (MonoBehaviour b in Live())
            {
                if (!b.started && b.enabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Live())
            {
                if (b.started && b.enabled)
                {
                    Send(b, "Update");
                }
            }
            // In Unity, FixedUpdate runs before Update and may run zero or several times a frame.
            // This stub sends it once per frame, after Update.
            foreach (MonoBehaviour b in Live())
            {
                if (b.started && b.enabled)
                {
                    Send(b, "FixedUpdate");
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && c.lastFrame < frame && c.Ready)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);

            foreach (GameObject go in toDestroy.ToList())
            {
                go.DestroyNow();
            }
            toDestroy.Clear();
            Input.Release();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadNow(index);
            }
        }

        private static List<MonoBehaviour> Live()
        {
            return behaviours.Where(b => b.gameObject.InScene).ToList();
        }

        /// <summary>
        /// Scene objects in hierarchy order: roots in creation order, each followed by its children
        /// depth-first.
        /// </summary>
        public static IEnumerable<GameObject> Hierarchy()
        {
            return objects.Where(o => o.parent == null && o.InScene).ToList().SelectMany(o => o.Tree());
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (!building && b.gameObject.InScene)
                {
                    Send(b, "Awake");
                }
            }
        }

        /// <summary>
        /// Calls a private or public message method by name, as Unity does; an exception is logged
        /// and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour b, string name)
        {
            string key = b.GetType().FullName + "." + name;
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = b.GetType(); t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // Unity runs an IEnumerator Start as a coroutine. Here the returned iterator is
                // dropped, so none of its body runs.
                method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    /// <summary>
    /// Unity overrides == so that a destroyed object equals null. This class keeps reference
    /// equality, so a destroyed object stays non-null here.
    /// </summary>
    public class Object
    {
        private string _name;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Deep-copies a GameObject, or a component's GameObject, into the scene as
        /// "&lt;name&gt;(Clone)". Fields and click targets that pointed inside the original point at
        /// the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unity places the copy at position and rotation. This stub ignores both.
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = source.Copy(map);
            copy.name = source.name + "(Clone)";
            foreach (object made in map.Values.ToList())
            {
                if (made is Component component)
                {
                    Repoint(component, map);
                }
            }
            foreach (object made in map.Values.ToList())
            {
                if (made is Component component)
                {
                    Engine.Added(component);
                }
            }
            return (T)map[original];
        }

        private static void Repoint(Component component, Dictionary<object, object> map)
        {
            for (Type t = component.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(component);
                    if (value is Events.UnityEvent e)
                    {
                        f.SetValue(component, e.CopyPersistent(map));
                    }
                    else if (value != null && f.Name != "go" && map.TryGetValue(value, out object mapped))
                    {
                        f.SetValue(component, mapped);
                    }
                }
            }
        }

        /// <summary>
        /// The object leaves the scene at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy also removes a single component. This stub destroys only GameObjects
            // and ignores anything else.
            if (obj is GameObject go && !Engine.toDestroy.Contains(go))
            {
                Engine.toDestroy.Add(go);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal bool asset;
        internal bool destroyed;

        public string tag { get; set; } = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Unity gives a plain GameObject a Transform. Here every object gets a RectTransform,
            // so a cast to RectTransform never fails.
            components.Add(new RectTransform { go = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        internal GameObject Root => parent == null ? this : parent.Root;

        internal bool InScene => !destroyed && !Root.asset;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { go = this };
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            return Tree().SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (GameObject child in children.ToList())
            {
                foreach (GameObject o in child.Tree())
                {
                    yield return o;
                }
            }
        }

        internal void SetParent(GameObject newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal GameObject Copy(Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(name) { tag = tag };
            copy.components.Clear();
            map[this] = copy;
            foreach (Component c in components)
            {
                Component made = c.Clone();
                made.go = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (GameObject child in children)
            {
                child.Copy(map).SetParent(copy);
            }
            return copy;
        }

        internal void DestroyNow()
        {
            SetParent(null);
            foreach (GameObject o in Tree().ToList())
            {
                o.destroyed = true;
                Engine.objects.Remove(o);
                Engine.behaviours.RemoveAll(b => b.go == o);
            }
        }

        /// <summary>
        /// The first active scene object with that name, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Unity's Find skips inactive objects and accepts a "parent/child" path. This stub
            // matches the bare name only.
            return Engine.objects.FirstOrDefault(o => o.InScene && o.name == name);
        }

        /// <summary>
        /// Active scene objects with the tag, in creation order, newest last.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // Unity throws for a tag that is not defined. This stub returns an empty array.
            return Engine.objects.Where(o => o.InScene && o.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>() where T : class => go.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class => go.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() where T : class => go.GetComponentsInChildren<T>();

        internal virtual Component Clone()
        {
            // Unity's Instantiate copies only serialized fields and gives a list its own copy.
            // MemberwiseClone copies every field shallowly, so the original and the copy share a
            // list.
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent => go.parent?.transform;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            // With worldPositionStays true, Unity recalculates the local position, rotation and
            // scale. This stub ignores the flag and leaves them as they were.
            go.SetParent(parent?.gameObject);
        }

        public void SetAsFirstSibling()
        {
            if (go.parent != null)
            {
                go.parent.children.Remove(go);
                go.parent.children.Insert(0, go);
            }
        }

        public void Rotate(float x, float y, float z)
        {
            eulerAngles = new Vector3(eulerAngles.x + x, eulerAngles.y + y, eulerAngles.z + z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// Unity derives rect from the anchors and sizeDelta, so the two agree only when the
        /// anchors meet. Here rect is always sizeDelta.
        /// </summary>
        public Rect rect => new Rect(sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs the routine up to its first yield at once, then once a frame as its yields allow.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal override Component Clone()
        {
            MonoBehaviour b = (MonoBehaviour)base.Clone();
            b.started = false;
            return b;
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object wait;
        internal int resumeFrame;
        internal int lastFrame;
        internal bool done;

        /// <summary>
        /// null or any object waits one frame, WaitForSeconds its engine time, a Coroutine its end.
        /// </summary>
        internal bool Ready
        {
            get
            {
                if (owner.go.destroyed)
                {
                    done = true;
                }
                return !done && (wait is Coroutine c ? c.done : Engine.frame >= resumeFrame);
            }
        }

        internal void Step()
        {
            lastFrame = Engine.frame;
            try
            {
                if (!routine.MoveNext())
                {
                    done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            wait = routine.Current;
            resumeFrame = Engine.frame + 1;
            if (wait is WaitForSeconds w)
            {
                resumeFrame = Engine.frame + Math.Max(1, (int)Math.Ceiling(w.seconds / Time.deltaTime - 0.001));
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Unity's deltaTime varies from frame to frame. Here it is fixed, so Time.time is the
        /// frame count × 0.02, for example 1.5 after 75 frames.
        /// </summary>
        public static float deltaTime => 0.02f;

        public static float time => Engine.frame * deltaTime;
    }

    public enum KeyCode
    {
        /// <summary>
        /// In Unity, Tab is 9 and Escape is 27. Here they are 1 and 2, so a cast from an integer
        /// gives other keys.
        /// </summary>
        None, Tab, Escape
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        internal static void Press()
        {
            down = pending;
            pending = new HashSet<KeyCode>();
        }

        internal static void Release()
        {
            down.Clear();
        }

        /// <summary>
        /// True during the frame after the host pressed the key.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }
    }

    public static class Application
    {
        public static string persistentDataPath = ".";

        public static int loadedLevel => Engine.activeScene;

        /// <summary>
        /// There is no browser here, so the address is printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            // Unity's Quit ends the player. This stub only sets the flag, and the host then stops
            // running frames and reading commands.
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Compiles only: there is no window to size.
    /// </summary>
    public static class Screen
    {
        public static Resolution currentResolution => new Resolution { width = 1280, height = 720 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
        }
    }

    public enum FontStyle
    {
        Normal, Bold, Italic, BoldAndItalic
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float width, height;

        public Rect(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color white => new Color(1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A load takes effect at the end of the frame: the old scene's objects go and the new one is
    /// built.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string name)
        {
            Engine.pendingScene = Engine.SceneIndex(name);
        }

        public static void LoadScene(int index)
        {
            // Unity logs an error for a build index that is out of range. Here a negative index is
            // ignored, and an index past the last scene makes the lookup throw at the end of the
            // frame.
            Engine.pendingScene = index;
        }
    }
}
