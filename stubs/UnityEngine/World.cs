// Stand-in for the engine's player loop and scene (host side): it keeps every live object, runs one
// frame at a time and carries out destroys. There is one world per process.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class World
    {
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<(Object Target, float At)> Doomed = new List<(Object, float)>();

        /// <summary>
        /// Runs one frame: the clock moves on, Update runs on every live, enabled behaviour, the
        /// agents move, LateUpdate and OnGUI run, the frame's key presses end and the destroys that
        /// are due are carried out.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            Send("Update");
            foreach (NavMeshAgent agent in Components<NavMeshAgent>())
            {
                agent.Move(seconds);
            }
            Send("LateUpdate");
            GUI.BeginPass();
            Send("OnGUI");
            Keyboard.current.EndFrame();

            var due = Doomed.Where(d => d.At <= Time.time).ToList();
            Doomed.RemoveAll(d => d.At <= Time.time);
            foreach (var d in due)
            {
                DestroyNow(d.Target);
            }
        }

        /// <summary>Destroys every object, kept on load or not, and sets the clock back.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToList())
            {
                DestroyNow(go);
            }
            Doomed.Clear();
            Time.Reset();
            NavMesh.ClearAreas();
            GUI.BeginPass();
            Keyboard.current.EndFrame();
            SceneManager.SetActive(string.Empty);
        }

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
        }

        internal static IEnumerable<T> Components<T>() where T : Object
        {
            // Taken whole before the caller walks it, so objects added or destroyed meanwhile do not
            // break the walk.
            return Objects.SelectMany(go => go.components).OfType<T>().Where(c => c != null).ToList();
        }

        internal static void ScheduleDestroy(Object target, float at)
        {
            Doomed.Add((target, at));
        }

        /// <summary>Destroys what the last scene had, except the roots kept on load.</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in Objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList())
            {
                DestroyNow(go);
            }
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
            {
                // One destroyed or disabled earlier in the same pass is skipped.
                if (behaviour != null && behaviour.enabled)
                {
                    behaviour.Call(message);
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }
            if (target is GameObject go)
            {
                // Children go first; each behaviour's OnDestroy runs while the object is whole.
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    behaviour.Call("OnDestroy");
                }
                foreach (Component component in go.components)
                {
                    component.destroyed = true;
                }
                go.transform.SetParent(null, false);
                Objects.Remove(go);
            }
            else if (target is Component component)
            {
                (component as MonoBehaviour)?.Call("OnDestroy");
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }
    }
}
