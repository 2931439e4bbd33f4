// Stand-in for the Unity engine's host loop: the part of Unity that runs frames. Not part of Unity's API.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        // Libraries that advance with the frame (DOTween) add to this; it runs after coroutines and invokes.
        internal static event Action<float> TweenStep;
        // Libraries that keep static state clear it here.
        internal static event Action ResetHooks;

        internal static readonly List<GameObject> objects = new List<GameObject>();   // root objects, in order
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

        internal class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float at, repeat;
        }

        // Takes an object out of the scene as a prefab: no messages, not found, Instantiate makes live copies.
        public static GameObject MakePrefab(GameObject go)
        {
            go.inScene = false;
            return go;
        }

        /// <summary>
        /// The frame length is whatever the caller passes, 1/30 s by default, not measured wall
        /// time as in Unity.
        /// </summary>
        public static void Step(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);

            // Start, also for behaviours made by other Starts
            for (int pass = 0; pass < 10; pass++)
            {
                MonoBehaviour[] toStart = Behaviours().Where(b => b.onState && !b.started).ToArray();
                if (toStart.Length == 0) break;
                foreach (MonoBehaviour b in toStart)
                    if (b.onState && !b.started) { b.started = true; b.Message("Start", null); }
            }

            foreach (MonoBehaviour b in Behaviours().ToArray())
                if (b.onState && b.started) b.Message("Update", null);

            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(false)) c.Advance();

            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.at || !invokes.Contains(i)) continue;
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (!i.owner.Message(i.method, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }

            TweenStep?.Invoke(deltaTime);

            // Trigger checks run once per frame, after Update, invokes and tweens; in Unity the
            // physics step and its trigger messages run on the fixed timestep, before Update.
            Physics2D.StepTriggers();

            foreach (MonoBehaviour b in Behaviours().ToArray())
                if (b.onState && b.started) b.Message("LateUpdate", null);

            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(true)) c.Advance();

            foreach (var d in pendingDestroys.ToArray())
                if (d.Value <= Time.time) { pendingDestroys.Remove(d); DestroyNow(d.Key); }

            Application.StepLoad();
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) Forget(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            PlayerPrefs.DeleteAll();
            Input.Reset();
            Time.Reset();
            Resources.Reset();
            Application.Reset();
            Physics2D.Reset();
            // Every reset seeds Random with 0, so runs repeat exactly; in Unity the starting seed
            // varies from run to run.
            Random.InitState(0);
            ResetHooks?.Invoke();
        }

        // Marks a tree destroyed without sending messages.
        static void Forget(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform t in go.transform.children) Forget(t.gameObject);
        }

        // All live objects in the scene, parents before children.
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject root in objects.ToArray())
                if (root.inScene && !root.destroyed)
                    foreach (GameObject go in Tree(root)) yield return go;
        }
        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform t in go.transform.children.ToArray())
                foreach (GameObject g in Tree(t.gameObject)) yield return g;
        }
        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed);
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // Destroys an object now: OnDisable and OnDestroy for behaviours that were running, then detach.
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
                else objects.Remove(go);
                go.transform.destroyed = true;
                go.destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onState) { mb.onState = false; mb.Message("OnDisable", null); }
                    if (mb.awoken) mb.Message("OnDestroy", null);
                    mb.StopAllCoroutines();
                    mb.CancelInvoke();
                }
                c.destroyed = true;
                c.gameObject.RemoveComponent(c);
            }
            else obj.destroyed = true;
        }
    }
}
