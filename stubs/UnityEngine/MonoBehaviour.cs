// Stand-in for UnityEngine.MonoBehaviour: Unity messages by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onState, started;

        // Awake / OnEnable / OnDisable as the object's active state and `enabled` change.
        internal void Refresh()
        {
            if (destroyed || gameObject == null) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Message("Awake", null);
                if (destroyed) return;
            }
            bool on = awoken && enabledFlag && gameObject.activeInHierarchy;
            if (on && !onState) { onState = true; Message("OnEnable", null); }
            else if (!on && onState)
            {
                onState = false;
                if (!gameObject.activeInHierarchy) StopAllCoroutines();
                Message("OnDisable", null);
            }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        // The most-derived declarations of a method name (one per parameter count).
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !list.Any(x => x.GetParameters().Length == m.GetParameters().Length)) list.Add(m);
                methods[(type, name)] = found = list.ToArray();
            }
            return found.FirstOrDefault(m => m.GetParameters().Length == argCount);
        }

        // Calls a message if this behaviour has it (with the value, or without arguments). Exceptions are logged, as Unity does.
        internal bool Message(string name, object value)
        {
            MethodInfo m = value != null ? FindMethod(GetType(), name, 1) : null;
            object[] args = new[] { value };
            if (m == null || !m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) { m = FindMethod(GetType(), name, 0); args = null; }
            if (m == null) return false;
            object result = Call(this, m, args);
            if (result is IEnumerator e && !destroyed && gameObject.activeInHierarchy) StartCoroutine(e, name);
            return true;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutine(Call(this, m, args) as IEnumerator, methodName);
        }
        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(string methodName) { Stop(c => c.methodName == methodName); }
        public void StopCoroutine(Coroutine routine) { Stop(c => c == routine); }
        public void StopAllCoroutines() { Stop(c => true); }
        void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
                if (c.owner == (object)this && which(c)) c.Finish();
        }

        // ---- invoke ----
        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.PendingInvoke { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }
        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == (object)this); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal void Finish() { done = true; Engine.coroutines.Remove(this); }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || frame == Time.frameCount) return false;
            switch (waitFor)
            {
                case WaitForSeconds w: return Time.time >= resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return true;
            }
        }

        // Runs the body up to its next yield.
        internal void Advance()
        {
            frame = Time.frameCount;
            while (!done)
            {
                if (owner.destroyed || !owner.gameObject.activeInHierarchy) { Finish(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    Finish();
                    // a coroutine waiting on this one resumes at once
                    foreach (Coroutine c in Engine.coroutines.ToArray())
                        if (c.waitFor == this && !c.done) c.Advance();
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        /// <summary>
        /// No constructor takes the predicate in this stub, unlike Unity's
        /// WaitUntil(Func&lt;bool&gt;), so predicate stays unset and a WaitUntil cannot be created
        /// with a condition.
        /// </summary>
        readonly Func<bool> predicate;
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        /// <summary>
        /// As with WaitUntil, this stub has no WaitWhile(Func&lt;bool&gt;) constructor, which Unity
        /// has, so predicate is never assigned.
        /// </summary>
        readonly Func<bool> predicate;
        public override bool keepWaiting { get { return predicate(); } }
    }
}
