// Stand-in for the Unity engine's player loop: the frames, the life cycle (Awake, OnEnable, Start,
// Update, OnDestroy), coroutines, Invoke, Destroy at the end of the frame and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>The instance fields or methods that a type itself declares, public or not.</summary>
        internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public int frame;
            public float until;
            public bool stopped;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int frameCount;
        private static float nextFrame;

        internal static float time => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Runs one frame, then waits for the next one at Application.targetFrameRate.</summary>
        public static void Frame()
        {
            frameCount++;
            var behaviours = objects.Where(o => o.live).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.gameObject.live))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b.started && b.gameObject.live))
                Call(b, "Update");
            foreach (var r in routines.ToList())
            {
                if (!r.stopped && Ready(r))
                    Step(r);
            }
            routines.RemoveAll(r => r.stopped);
            foreach (var i in invokes.Where(i => i.at <= time).ToList())
            {
                invokes.Remove(i);
                if (!i.owner.Dead)
                    Call(i.owner, i.method);
            }
            // What an OnDestroy destroys goes at the end of the queue, and goes in the same frame.
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (!destroyQueue[i].destroyed)
                    Kill(destroyQueue[i]);
            }
            destroyQueue.Clear();

            float rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            nextFrame = Math.Max(nextFrame + 1 / rate, time);
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, nextFrame - time)));
        }

        /// <summary>Runs the frames for the given seconds of the real clock.</summary>
        public static void Run(float seconds)
        {
            float end = time + seconds;
            do
                Frame();
            while (time < end);
        }

        /// <summary>
        /// Every yielded value except WWW and WaitForSeconds, including a Coroutine or a custom
        /// yield instruction, resumes on the next frame here. Unity instead waits for such a
        /// coroutine to finish or for the instruction to stop waiting. WaitForSeconds counts real
        /// seconds here, where Unity counts scaled time.
        /// </summary>
        private static bool Ready(Routine r) => r.wait switch
        {
            WWW www => www.isDone,
            WaitForSeconds _ => time >= r.until,
            _ => frameCount > r.frame,
        };

        internal static void Step(Routine r)
        {
            while (true)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    r.stopped = true;
                    return;
                }
                if (r.stopped)
                    return;
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        r.stopped = true;
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.wait = top.Current;
                r.frame = frameCount;
                if (r.wait is WaitForSeconds w)
                    r.until = time + w.seconds;
                return;
            }
        }

        internal static void Stop(MonoBehaviour owner)
        {
            foreach (var r in routines.Where(r => r.owner == (object)owner))
                r.stopped = true;
        }

        /// <summary>Runs the hooks of the objects under go whose activity in the hierarchy changed.</summary>
        internal static void Refresh(GameObject go)
        {
            bool now = go.activeInHierarchy;
            if (now != go.live)
            {
                go.live = now;
                // No OnDisable runs in this stub, either on deactivation or on destroy in Kill;
                // Unity calls it in both cases for an enabled behaviour that was active.
                foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (now)
                        Wake(c);
                    else
                        Stop(c);
                }
            }
            foreach (Transform child in go.transform)
                Refresh(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c is not MonoBehaviour b)
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            Call(b, "OnEnable");
        }

        private static void Call(MonoBehaviour b, string method)
        {
            if (!methods.TryGetValue((b.GetType(), method), out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, Members, Type.EmptyTypes);
                methods[(b.GetType(), method)] = m;
            }
            try
            {
                m?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        private static void Report(Exception e) => Debug.Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        private static void Kill(Object o)
        {
            o.destroyed = true;
            if (o is not GameObject go)
                return;
            foreach (Transform child in go.transform)
                Kill(child.gameObject);
            go.live = false;
            go.transform.Attach(null);
            foreach (var c in go.components.OfType<MonoBehaviour>())
            {
                Stop(c);
                if (c.awoken)
                    Call(c, "OnDestroy");
            }
            objects.Remove(go);
        }

        /// <summary>Clones the hierarchy with its components' fields; references inside it point at the clones.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            // Every instance field is copied, private and non-serialized ones too. Reference
            // values other than Unity objects, UnityEvents, Object arrays and generic lists stay
            // shared with the original. Unity's Instantiate copies only serialized fields.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(Members))
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                }
                if (pair.Value is MonoBehaviour b)
                    b.awoken = b.started = false;
            }
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.active = original.activeSelf;
            map[original] = copy;
            var from = (RectTransform)original.transform;
            var to = (RectTransform)copy.transform;
            map[from] = to;
            to.sizeDelta = from.sizeDelta;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)c.Copy();
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform)
                CopyTree(child.gameObject, map).transform.Attach(to);
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object clone) ? clone : o;
                case UnityEvent e:
                    var events = (UnityEvent)Activator.CreateInstance(e.GetType());
                    foreach (UnityAction a in e.calls)
                        events.AddListener(a.Target is Object t && map.ContainsKey(t) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), map[t], a.Method) : a);
                    return events;
                case Array array when array.GetType().GetElementType().IsSubclassOf(typeof(Object)):
                    var items = (Array)array.Clone();
                    for (int i = 0; i < items.Length; i++)
                        items.SetValue(Remap(items.GetValue(i), map), i);
                    return items;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        copy.Add(Remap(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }
}
