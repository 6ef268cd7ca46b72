// Stands in for the Unity engine, which does not run here: a plain stand-in, not a rebuilt
// engine, holding only the members the library calls. In a Unity project Unity supplies these.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Writes log lines to the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    /// <summary>
    /// Platforms the library tells apart.
    /// </summary>
    public enum RuntimePlatform
    {
        LinuxPlayer,
        IPhonePlayer
    }

    /// <summary>
    /// Always reports a desktop platform, so iOS-only native calls are skipped.
    /// </summary>
    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }
    }

    /// <summary>
    /// Base of engine objects.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// There is no scene here, so nothing is left to destroy.
        /// </summary>
        public static void DestroyObject(Object obj, float t)
        {
        }
    }

    /// <summary>
    /// Holds the components added to it.
    /// </summary>
    public class GameObject : Object
    {
        public string name;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            return component;
        }
    }

    /// <summary>
    /// Handle of a started coroutine.
    /// </summary>
    public class Coroutine
    {
    }

    /// <summary>
    /// Runs each coroutine to its end at once, on the calling thread.
    /// </summary>
    public class MonoBehaviour : Object
    {
        public GameObject gameObject;

        /// <summary>
        /// A yielded IEnumerator runs to its end before the caller goes on; a yielded Coroutine has
        /// already ended.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                IEnumerator nested = routine.Current as IEnumerator;
                if (nested != null)
                {
                    StartCoroutine(nested);
                }
            }
            return new Coroutine();
        }
    }
}
