using System.Threading;

namespace Garvavik.Threading
{
    /// <summary>
    /// Runs work on single background threads.
    /// </summary>
    public static class Loom
    {
        /// <summary>
        /// Makes a background thread at the given priority for the method, starts it when
        /// autoStartThread is true, and returns it.
        /// </summary>
        public static Thread StartSingleThread(ThreadDispatchDelegate targetMethod, ThreadPriority priority, bool autoStartThread)
        {
            Thread thread = new Thread(() => targetMethod());
            thread.IsBackground = true;
            thread.Priority = priority;
            if (autoStartThread)
            {
                thread.Start();
            }
            return thread;
        }

        /// <summary>
        /// Blocks the calling thread for that many seconds.
        /// </summary>
        public static void WaitForSeconds(float seconds)
        {
            Thread.Sleep((int)(seconds * 1000));
        }
    }
}
