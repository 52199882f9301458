// Stand-in for Unity's player loop: the frame driver that Unity's engine runs. The host and tests call
// PlayerLoop.Step/RunFor/RunUntil; each frame runs posted work, Start, Update, Invoke timers, coroutines,
// end-of-frame waits and pending Destroy calls. Also Coroutine and Unity's yield instructions.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Frames advance only when Step is called, and each frame sends Start and Update but no
    /// FixedUpdate, LateUpdate or OnGUI, unlike Unity, which sends all of these every frame.
    /// </summary>
    public static class PlayerLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> behaviourSet = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        static bool inStep;

        // Milliseconds slept between frames by RunFor/RunUntil.
        public static int FramePauseMilliseconds = 4;

        // Set once Application.Quit has run; the host ends its loop on it.
        public static bool QuitRequested { get; internal set; }

        internal static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; } }

        // Queues work for the next frame, on the thread that runs the loop. Safe from any thread.
        public static void Post(Action action)
        {
            if (action != null) posted.Enqueue(action);
        }

        // Runs one frame.
        public static void Step()
        {
            if (inStep) return;
            inStep = true;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                Time.BeginFrame();
                RunPosted();

                foreach (var mb in Snapshot())
                {
                    if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    MessageCache.Send(mb, "Start");
                }

                foreach (var mb in Snapshot())
                    if (mb.started && mb.isActiveAndEnabled && !mb.destroyed && MessageCache.Find(mb.GetType(), "Update") != null)
                        MessageCache.Send(mb, "Update");

                RunInvokes();

                foreach (var co in CoroutineSnapshot())
                    if (!co.done && !co.endOfFrame && co.Ready()) Advance(co);

                foreach (var co in CoroutineSnapshot())
                    if (!co.done && co.endOfFrame) { co.endOfFrame = false; Advance(co); }

                lock (coroutines) coroutines.RemoveAll(c => c.done);
                RunDestroys();
            }
            finally { inStep = false; }
        }

        // Runs frames for the given number of seconds of real time.
        public static void RunFor(float seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                Step();
                if (FramePauseMilliseconds > 0) Thread.Sleep(FramePauseMilliseconds);
            } while (DateTime.UtcNow < end);
        }

        // Runs frames until the condition holds (true) or the timeout passes (false).
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                if (condition()) return true;
                if (DateTime.UtcNow >= end) return false;
                Step();
                if (condition()) return true;
                if (FramePauseMilliseconds > 0) Thread.Sleep(FramePauseMilliseconds);
            }
        }

        // Sends OnApplicationPause(paused) to every live behaviour, as Unity does when the app goes to/from background.
        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in Snapshot())
            {
                if (!mb.awoken || mb.destroyed) continue;
                var m = MessageCache.Find(mb.GetType(), "OnApplicationPause", typeof(bool));
                if (m != null) MessageCache.Call(mb, m, new object[] { paused });
            }
        }

        // Sends OnApplicationQuit to every live behaviour and marks the loop as quitting.
        public static void SendApplicationQuit()
        {
            QuitRequested = true;
            foreach (var mb in Snapshot())
                if (mb.awoken && !mb.destroyed) MessageCache.Send(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // ---- internals ----

        static List<MonoBehaviour> Snapshot() { lock (behaviours) return behaviours.Where(b => !b.destroyed).ToList(); }
        static List<Coroutine> CoroutineSnapshot() { lock (coroutines) return coroutines.ToList(); }

        internal static void Register(MonoBehaviour mb)
        {
            lock (behaviours) if (behaviourSet.Add(mb)) behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            lock (behaviours) if (behaviourSet.Remove(mb)) behaviours.Remove(mb);
        }

        static void RunPosted()
        {
            int n = posted.Count;
            for (int i = 0; i < n && posted.TryDequeue(out var a); i++)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunInvokes()
        {
            foreach (var mb in Snapshot())
            {
                List<InvokeTimer> due;
                lock (mb.invokes)
                {
                    // as in Unity, pending Invokes still fire on a disabled behaviour or an inactive object
                    if (mb.invokes.Count == 0) continue;
                    due = mb.invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList();
                    foreach (var i in due) mb.invokes.Remove(i);
                }
                foreach (var i in due)
                {
                    if (mb.destroyed) break;
                    MessageCache.Call(mb, i.method, i.method.GetParameters().Length == 0 ? null : new object[] { null });
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (destroyQueue) destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void RunDestroys()
        {
            List<Object> now;
            lock (destroyQueue)
            {
                now = destroyQueue.Where(d => d.due <= Time.time).Select(d => d.obj).ToList();
                destroyQueue.RemoveAll(d => d.due <= Time.time);
            }
            foreach (var o in now) if (!o.destroyed) o.DestroyNow();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            lock (coroutines) coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { co.done = true; }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in CoroutineSnapshot()) if (co.owner == (object)owner && co.root == routine) co.done = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var co in CoroutineSnapshot()) if (co.owner == (object)owner && co.methodName == methodName) co.done = true;
        }

        internal static void StopCoroutinesOf(MonoBehaviour owner)
        {
            foreach (var co in CoroutineSnapshot()) if (co.owner == (object)owner) co.done = true;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                object y = top.Current;
                co.Wait(y);
                if (co.pushed) { co.pushed = false; continue; }
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        volatile bool finished;
        internal bool done { get { return finished; } set { finished = value; } }
        internal bool endOfFrame;
        internal bool pushed;
        int yieldFrame;
        float resumeAt;
        object waitingOn;

        internal Coroutine() { }

        internal void Wait(object y)
        {
            waitingOn = null;
            yieldFrame = Time.frameCount;
            switch (y)
            {
                case null:
                    break;
                case WaitForEndOfFrame _:
                    endOfFrame = true;
                    break;
                case WaitForSeconds ws:
                    resumeAt = Time.time + ws.seconds;
                    waitingOn = ws;
                    break;
                case AsyncOperation op:
                    waitingOn = op;
                    break;
                case Coroutine c:
                    waitingOn = c;
                    break;
                case IEnumerator e:
                    // nested routines (also CustomYieldInstruction and Addressables handles) run inside this one
                    stack.Push(e);
                    pushed = true;
                    break;
                // A yielded WaitForFixedUpdate ends up here with no wait target, so Ready resumes
                // it on the next frame, as it would for null; Unity instead resumes it after the
                // next physics step.
                default:
                    break;
            }
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return Time.frameCount > yieldFrame;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    // An operation that ends later (web requests, scene loads, asset unloads). Complete() may be called from any
    // thread; `completed` is raised on the loop thread.
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        float progressValue;

        public bool isDone { get { return done; } protected set { done = value; } }
        public float progress { get { return Volatile.Read(ref progressValue); } protected set { Volatile.Write(ref progressValue, value); } }
        /// <summary>
        /// Nothing in this stub reads this flag, and Complete always sets progress to 1 and isDone
        /// to true. In Unity, a scene load with this flag false stops at progress 0.9 and keeps
        /// isDone false until the flag is set to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// This value is only stored and changes nothing in this stub; in Unity it sets the order
        /// in which pending asynchronous loads run.
        /// </summary>
        public int priority { get; set; }

        Action<AsyncOperation> completedHandlers;
        public event Action<AsyncOperation> completed
        {
            add
            {
                bool raiseNow;
                lock (this) { completedHandlers += value; raiseNow = done; }
                // Unity calls a handler added after completion at once.
                if (raiseNow) value?.Invoke(this);
            }
            remove { lock (this) completedHandlers -= value; }
        }

        protected void Complete()
        {
            Action<AsyncOperation> handlers;
            lock (this)
            {
                if (done) return;
                progress = 1f;
                done = true;
                handlers = completedHandlers;
            }
            if (handlers == null) return;
            if (PlayerLoop.IsMainThread) handlers(this);
            else PlayerLoop.Post(() => handlers(this));
        }

        // An operation that is already finished (Resources.UnloadUnusedAssets).
        internal static AsyncOperation Finished()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
