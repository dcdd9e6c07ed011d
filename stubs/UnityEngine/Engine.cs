// Stand-in for the game engine (UnityEngine): scene objects, behaviours and their lifecycle, coroutines,
// the frame loop that a host runs, and a renderer that prints each change a player would see or hear.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies a GameObject with its components and children; references inside the copy point
        /// into the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(parent, copies);
            copy.name = original.name + "(Clone)";
            // Awake runs on every copied behaviour, even under an inactive object, and OnEnable
            // never runs; Unity calls Awake only on copies that are active in the hierarchy.
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    // Only fields that hold an engine object directly are pointed into the copy;
                    // references inside arrays or lists still point at the original, where Unity
                    // would remap them too.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object inCopy))
                        {
                            field.SetValue(component, inCopy);
                        }
                    }
                }
                (component as MonoBehaviour)?.Call("Awake");
            }
            return copy;
        }

        /// <summary>
        /// The object leaves the scene at once, and a component argument throws
        /// InvalidCastException; Unity destroys components as well, and only after the current
        /// frame's updates.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).Remove();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        /// <summary>
        /// OnEnable and OnDisable are never called here, and the object's coroutines go on; Unity
        /// calls them and stops an object's coroutines when it is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                RenderLog.Show(transform, value ? "shown" : "hidden");
            }
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal string Path => transform.parent == null ? name : transform.parent.gameObject.Path + "/" + name;

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.parent = parent;
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Skip(1))
            {
                // MemberwiseClone copies every field, private and non-serialized ones too, and the
                // copy shares lists and arrays with the original; Unity copies only serialized
                // fields and gives the clone its own collections.
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Copy(copy.transform, copies);
            }
            return copy;
        }

        internal void Remove()
        {
            scene.Remove(this);
            transform.parent = null;
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Remove();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        private List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine up to its first yield now; the frame loop goes on with it after Update.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step())
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            coroutines.Clear();
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal override Component Clone()
        {
            var clone = (MonoBehaviour)base.Clone();
            clone.started = false;
            clone.coroutines = new List<Coroutine>();
            return clone;
        }

        internal void Resume()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.frame == Application.frameCount || !coroutines.Contains(coroutine))
                {
                    continue;
                }
                coroutine.wait -= Time.deltaTime;
                if (coroutine.wait > 0)
                {
                    continue;
                }
                try
                {
                    if (!coroutine.Step())
                    {
                        coroutines.Remove(coroutine);
                    }
                }
                catch (Exception e)
                {
                    coroutines.Remove(coroutine);
                    Debug.LogException(e);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        internal readonly int frame = Application.frameCount;
        internal float wait;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal bool Step()
        {
            if (!routine.MoveNext())
            {
                return false;
            }
            // Anything other than WaitForSeconds, a nested IEnumerator or Coroutine included,
            // waits exactly one frame; Unity waits for a yielded coroutine to finish.
            wait = routine.Current is WaitForSeconds delay ? delay.seconds : 0;
            return true;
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

    public static class Application
    {
        public static bool runInBackground;
        internal static int frameCount;
        private static readonly FrameContext context = new FrameContext();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        /// <summary>
        /// For the host: one frame. Callbacks from other threads, a pending scene load, Start of new
        /// behaviours, Update of all, then their coroutines.
        /// </summary>
        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            frameCount++;
            context.Drain();
            SceneManagement.SceneManager.LoadPending();
            // Behaviours of inactive objects are started, updated and resumed too; Unity skips
            // inactive objects and disabled behaviours.
            List<MonoBehaviour> behaviours = GameObject.scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Guard(() => behaviour.Call("Start"));
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Guard(() => behaviour.Call("Update"));
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.Resume();
            }
            Input.keysDown.Clear();
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Holds what other threads post, such as HTTP replies and socket events, until the next frame.
        /// </summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
            }

            internal void Drain()
            {
                while (queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
                {
                    Guard(() => item.callback(item.state));
                }
            }
        }
    }

    /// <summary>
    /// The renderer stand-in: each change that a player would see or hear, as one line.
    /// </summary>
    public static class RenderLog
    {
        public static Action<string> Print = Console.WriteLine;

        internal static void Show(Component what, string change)
        {
            Print(what.gameObject.Path + " " + change);
        }

        internal static void Text(Component what, ref string shown, string value)
        {
            if (shown != value)
            {
                Show(what, "= \"" + value + "\"");
            }
            shown = value;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        private static int? pending;

        /// <summary>
        /// For the host: what builds the scene with that build index.
        /// </summary>
        public static void RegisterScene(int sceneBuildIndex, Action builder)
        {
            builders[sceneBuildIndex] = builder;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            pending = sceneBuildIndex;
        }

        internal static void LoadPending()
        {
            if (pending is int index)
            {
                pending = null;
                GameObject.scene.Clear();
                builders[index]();
            }
        }
    }
}
