// Stand-in for the engine's player loop (Unity is not available here): lifetime callbacks,
// deferred Destroy, the frame with its fixed steps, and scene changes at the end of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        internal static bool inFixedUpdate;

        internal static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            Invokes.Clear();
        }

        // A new component wakes at once when its object is active.
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (c.gameObject.activeInHierarchy)
                    Wake(mb);
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                Messages.Call(mb, "OnEnable");
        }

        static IEnumerable<MonoBehaviour> BehavioursUnder(GameObject go)
        {
            return go.GetComponentsInChildren<MonoBehaviour>(true);
        }

        internal static void Activated(GameObject go)
        {
            foreach (var mb in BehavioursUnder(go))
                if (mb.gameObject.activeInHierarchy && !mb.destroyed)
                    Wake(mb);
        }

        internal static void Deactivating(GameObject go, bool wasActive)
        {
            if (!wasActive)
                return;
            foreach (var mb in BehavioursUnder(go))
            {
                if (!mb.gameObject.activeInHierarchy || mb.destroyed)
                    continue;
                Coroutines.StopAll(mb);
                if (mb.enabled && mb.awoken)
                    Messages.Call(mb, "OnDisable");
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (wasActive == nowActive)
                return;
            if (nowActive)
                Activated(go);
            else
                foreach (var mb in BehavioursUnder(go))
                    if (mb.enabled && mb.awoken && !mb.destroyed)
                        Messages.Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy)
                return;
            if (!mb.awoken)
                Wake(mb);
            else
                Messages.Call(mb, mb.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null))
                return;
            lock (pendingDestroy)
                pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    Deactivating(go, true);
                foreach (var child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken)
                        Messages.Call(mb, "OnDestroy");
                foreach (var c in go.components.ToArray())
                    Release(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                // Destroying a Transform destroys its whole GameObject in this stub. Unity refuses
                // to destroy a Transform: it logs an error and leaves the object as it is.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy)
                        Messages.Call(mb, "OnDisable");
                    Messages.Call(mb, "OnDestroy");
                }
                Release(c);
                c.gameObject?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Release(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        static void RunDestroys()
        {
            (Object, float)[] due;
            lock (pendingDestroy)
            {
                due = pendingDestroy.Where(p => p.time <= Time.time).ToArray();
                pendingDestroy.RemoveAll(p => p.time <= Time.time);
            }
            foreach (var p in due)
                DestroyNow(p.Item1);
        }

        static MonoBehaviour[] Live()
        {
            return behaviours.ToArray();
        }

        static void CallAll(MonoBehaviour[] list, string name)
        {
            foreach (var mb in list)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
                    Messages.Call(mb, name);
        }

        // Start for every enabled behaviour not yet started; the loop runs it before each of its
        // update passes, so an object made during one pass starts within the same frame.
        static void StartPending()
        {
            foreach (var mb in Live())
            {
                if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Messages.Call(mb, "Start");
                }
            }
        }

        // One frame of the player loop.
        internal static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            StartPending();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                StartPending();
                inFixedUpdate = true;
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll(Live(), "FixedUpdate");
                foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                    body.Step(Time.fixedDeltaTime);
                Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                inFixedUpdate = false;
            }
            StartPending();
            CallAll(Live(), "Update");
            Invokes.Run();
            Coroutines.Resume(Coroutines.Phase.Update);
            Tweens.Step();
            StartPending();
            CallAll(Live(), "LateUpdate");
            foreach (var cam in Object.FindObjectsOfType<Camera>())
            {
                if (!cam.isActiveAndEnabled)
                    continue;
                foreach (var mb in cam.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled)
                        Messages.Call(mb, "OnPreRender");
                foreach (var mb in cam.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled)
                        Messages.Call(mb, "OnPostRender");
            }
            CallAll(Live(), "OnGUI");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            // Deferred destroys run here, after LateUpdate, the camera render callbacks and OnGUI.
            // Unity finishes destruction after the current Update loop but always before
            // rendering, so a delayed Destroy here stays visible to OnPreRender, OnPostRender and
            // OnGUI one step longer than in the engine.
            RunDestroys();
            SceneManagement.SceneManager.RunPendingLoads();
            Time.EndFrame();
        }
    }
}
