// A stand-in for the Unity player's loop: what the player does for a real player (build the scenes,
// run frames, read keys, quit) is driven from here by the host program. Not Unity's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// What each scene holds, registered by the host program under the scene's name.
        /// </summary>
        public static readonly Dictionary<string, Action> Scenes = new();

        /// <summary>
        /// Keys held down; Press adds a key for the next frame only.
        /// </summary>
        public static readonly HashSet<KeyCode> Held = new();

        internal static readonly HashSet<KeyCode> Pressed = new();
        internal static readonly List<GameObject> Live = new();
        internal static readonly List<GameObject> Doomed = new();
        internal static string NextScene;
        private static readonly MainLoop Loop = new();

        public static IReadOnlyList<GameObject> Objects => Live;

        /// <summary>
        /// Starts the application afresh at the named scene. The thread that runs the frames is the
        /// main loop, where awaited code resumes.
        /// </summary>
        public static void Start(string scene)
        {
            SynchronizationContext.SetSynchronizationContext(Loop);
            Live.ForEach(o => o.Kept = false);
            SceneManager.LoadScene(scene);
            EndFrame();
        }

        public static void Press(KeyCode key) => Pressed.Add(key);

        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(Loop);
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.Started && !b.gameObject.Doomed))
            {
                behaviour.Started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.Started && !b.gameObject.Doomed))
            {
                behaviour.Call("Update");
            }
            Loop.Run();
            EndFrame();
            Pressed.Clear();
        }

        /// <summary>
        /// Runs OnApplicationQuit and lets what it awaits finish, for a few seconds at most.
        /// </summary>
        public static void Quit()
        {
            SynchronizationContext.SetSynchronizationContext(Loop);
            Behaviours().ForEach(b => b.Call("OnApplicationQuit"));
            DateTime until = DateTime.UtcNow.AddSeconds(5);
            while (Loop.Pending > 0 && DateTime.UtcNow < until)
            {
                Thread.Sleep(5);
                Loop.Run();
            }
        }

        private static List<MonoBehaviour> Behaviours() => Live.SelectMany(o => o.Components).OfType<MonoBehaviour>().ToList();

        private static void EndFrame()
        {
            Doomed.ForEach(Remove);
            Doomed.Clear();
            if (NextScene == null)
            {
                return;
            }
            string scene = NextScene;
            NextScene = null;
            Live.Where(o => !o.Kept).ToList().ForEach(Remove);
            Scenes[scene]();
        }

        private static void Remove(GameObject gameObject)
        {
            gameObject.Destroyed = true;
            gameObject.Components.ForEach(c => c.Destroyed = true);
            Live.Remove(gameObject);
        }

        /// <summary>
        /// Unity's synchronization context: awaited code resumes on the main loop between frames.
        /// </summary>
        private class MainLoop : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();
            private int _operations;

            public int Pending => _operations + _queue.Count;

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref _operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

            public void Run()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var work); n--)
                {
                    try
                    {
                        work.Item1(work.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
                }
            }
        }
    }
}
