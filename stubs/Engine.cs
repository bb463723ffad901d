// Stand-in for the Unity engine's host loop: not Unity, only a plain replacement that plays a
// session and its frames so the library's code runs outside the editor and player.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Plays the host's part: Play starts a session on the calling thread, Frame runs one frame.
    /// </summary>
    public static class Engine
    {
        internal static float Time;
        internal static int FrameCount;
        static FrameContext _context;
        static Thread _mainThread;

        public static void Play()
        {
            _mainThread = Thread.CurrentThread;
            Application.Quit();
            Application.Start();
            SceneManager.Start();
            Time = 0;
            FrameCount = 0;
            Coroutines.Running.Clear();
            _context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(_context);
            // Every static method marked with the attribute is called once here, whatever load
            // type it names, since the attribute drops its argument; Unity calls each at the load
            // stage its type names.
            var initializers = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            foreach (var method in initializers)
            {
                method.Invoke(null, null);
            }
        }

        public static void Frame(float seconds)
        {
            Time += seconds;
            FrameCount++;
            _context.Run();
            // No Start or FixedUpdate message is sent in this stub; Unity calls Start before a
            // behaviour's first Update and FixedUpdate on each physics step.
            SendToAll("Update");
            Coroutines.Resume(false);
            SendToAll("LateUpdate");
            CullingGroup.RunAll();
            Coroutines.Resume(true);
        }

        /// <summary>
        /// Engine calls that only the main thread may make throw, as in the engine, on any other.
        /// </summary>
        internal static void CheckMainThread(string member)
        {
            if (Thread.CurrentThread != _mainThread)
            {
                throw new UnityException(member + " can only be called from the main thread.");
            }
        }

        /// <summary>
        /// Sends a message to the enabled behaviours of active objects, or to every behaviour.
        /// </summary>
        internal static void SendToAll(string message, bool activeOnly = true)
        {
            foreach (var behaviour in Object.FindAll<MonoBehaviour>())
            {
                // Only the object's own active flag is checked, so a child of an inactive parent
                // still gets messages here; Unity goes by activeInHierarchy.
                if (behaviour && (!activeOnly || behaviour.enabled && behaviour.gameObject.activeSelf))
                {
                    Send(behaviour, message);
                }
            }
        }

        static readonly ConcurrentDictionary<(Type, string), MethodInfo> Messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Calls the message method of the most derived class that declares one, at any access level.
        /// </summary>
        internal static void Send(Behaviour target, string message)
        {
            var method = Messages.GetOrAdd((target.GetType(), message), key =>
            {
                for (var type = key.Item1; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var found = type.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            });
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>
        /// Runs posted callbacks on the session's thread during frames.
        /// </summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _posted.Enqueue((d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            internal void Run()
            {
                for (var count = _posted.Count; count > 0 && _posted.TryDequeue(out var posted); count--)
                {
                    try
                    {
                        posted.Item1(posted.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal int Frame;
        internal float Since;
    }

    static class Coroutines
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.Routine.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            coroutine.Frame = Engine.FrameCount;
            coroutine.Since = Engine.Time;
            Running.Add(coroutine);
        }

        /// <summary>
        /// Resumes the coroutines that are due: the end-of-frame ones at the frame's end, the others
        /// after Update, each no sooner than the frame after its yield.
        /// </summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (var coroutine in Running.ToArray())
            {
                var wait = coroutine.Routine.Current;
                // A yielded Coroutine, or any value other than the two waits, counts as a
                // one-frame wait here, while Unity waits for a yielded coroutine to finish.
                var due = wait is WaitForEndOfFrame
                    ? endOfFrame
                    : !endOfFrame && coroutine.Frame < Engine.FrameCount
                        && (!(wait is WaitForSeconds seconds) || Engine.Time - coroutine.Since >= seconds.Seconds);
                // Only a destroyed owner stops a coroutine here; in Unity, deactivating the
                // owner's game object stops it too.
                if (!coroutine.Owner)
                {
                    Running.Remove(coroutine);
                }
                else if (due)
                {
                    Running.Remove(coroutine);
                    Step(coroutine);
                }
            }
        }
    }

    public enum RuntimeInitializeLoadType
    {
        SubsystemRegistration
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}
