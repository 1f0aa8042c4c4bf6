// Stand-in for the Unity engine (assembly UnityEngine), which no registry serves: only the members that the
// scripts call, and the engine's frame loop for them (Awake, Start, Update, coroutines, SendMessage, OnDestroy).
// Nothing is drawn. Engine.Run is not Unity's: it is how the example does the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.sAll)
            {
                if (go.activeSelf)
                {
                    foreach (Component c in go.mComponents)
                    {
                        if (c is T)
                        {
                            found.Add(c as T);
                        }
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> sAll = new List<GameObject>();

        internal List<Component> mComponents = new List<Component>();

        public string name;

        public bool activeSelf = true;

        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            sAll.Add(this);
        }

        public void SetActive(bool value)
        {
            // Only sets the flag here, while Unity also calls OnEnable or OnDisable on the
            // components.
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in mComponents)
            {
                if (c is T)
                {
                    return c as T;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type type)
        {
            // Awake waits for the next frame here, while Unity calls it inside AddComponent.
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            mComponents.Add(c);
            Engine.sNew.Add(c);
            return c;
        }

        /// <summary>
        /// Components without the method are skipped silently, and inactive objects still receive
        /// the message. Unity sends nothing to inactive objects and by default logs an error when
        /// no receiver is found.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in mComponents.ToArray())
            {
                Engine.Call(c, methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            return sAll.Find(go => go.activeSelf && go.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(routine);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;

        public Quaternion rotation;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion q = new Quaternion();
            q.eulerAngles = new Vector3(x, y, z);
            return q;
        }
    }

    public class Texture : Object
    {
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }
    }

    // Reads the Resources folder beside the program: .txt and .bytes as TextAsset, a .prefab placeholder as a
    // GameObject with the components whose type names it lists, one a line.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string ext in new string[] { ".txt", ".bytes" })
            {
                if (File.Exists(file + ext))
                {
                    return new TextAsset(File.ReadAllBytes(file + ext));
                }
            }
            if (!File.Exists(file + ".prefab"))
            {
                return null;
            }
            // Unity gives the prefab asset without placing it in the scene, but this builds a live
            // object whose components get Awake, Start and Update.
            GameObject go = new GameObject(Path.GetFileName(path));
            foreach (string line in File.ReadAllLines(file + ".prefab"))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = a.GetType(line.Trim());
                    if (type != null && type.IsSubclassOf(typeof(Component)))
                    {
                        go.AddComponent(type);
                    }
                }
            }
            return go;
        }

        /// <summary>
        /// Does nothing here, while Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)Engine.sClock.Elapsed.TotalSeconds; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        internal static bool sQuit;

        public static void Quit()
        {
            sQuit = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs here, while Unity opens the address in the browser.
            Debug.Log("OpenURL: " + url);
        }

        // As the engine does on Linux: ~/.config/unity3d/<company>/<product>, created when missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "DefaultCompany", "Launcher");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class QualitySettings
    {
        public static string[] names = new string[] { "Default" };

        public static int GetQualityLevel()
        {
            return 0;
        }
    }

    public static class Screen
    {
        public static int width = 1280;

        public static int height = 720;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); }
        }

        /// <summary>
        /// Fixed at 0 here, while Unity reports the graphics memory.
        /// </summary>
        public static int graphicsMemorySize = 0;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float mUntil;

        public WaitForSeconds(float seconds)
        {
            mUntil = Time.time + seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private IEnumerator mRoutine;

        internal bool mDone;

        internal int mFrame;

        internal Coroutine(IEnumerator routine)
        {
            mRoutine = routine;
            Resume();
        }

        internal bool waiting
        {
            get
            {
                WaitForSeconds wait = mRoutine.Current as WaitForSeconds;
                Coroutine inner = mRoutine.Current as Coroutine;
                return (wait != null && Time.time < wait.mUntil) || (inner != null && !inner.mDone);
            }
        }

        internal void Resume()
        {
            mFrame = Time.frameCount;
            try
            {
                mDone = !mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                mDone = true;
            }
        }
    }

    public static class Engine
    {
        internal static System.Diagnostics.Stopwatch sClock = System.Diagnostics.Stopwatch.StartNew();

        internal static List<Component> sNew = new List<Component>();

        private static List<Coroutine> sCoroutines = new List<Coroutine>();

        // Runs frames until Application.Quit(), calling afterFrame at the end of each, then OnDestroy of every component.
        public static void Run(Action afterFrame)
        {
            while (!Application.sQuit)
            {
                float now = Time.realtimeSinceStartup;
                Time.deltaTime = now - Time.time;
                Time.time = now;
                Time.frameCount++;
                while (sNew.Count > 0)
                {
                    Component[] started = sNew.ToArray();
                    sNew.Clear();
                    foreach (Component c in started)
                    {
                        Call(c, "Awake", null);
                    }
                    foreach (Component c in started)
                    {
                        IEnumerator routine = Call(c, "Start", null) as IEnumerator;
                        if (routine != null)
                        {
                            StartCoroutine(routine);
                        }
                    }
                }
                foreach (GameObject go in GameObject.sAll.ToArray())
                {
                    foreach (Component c in go.mComponents.ToArray())
                    {
                        if (go.activeSelf)
                        {
                            Call(c, "Update", null);
                        }
                    }
                }
                foreach (Coroutine co in sCoroutines.ToArray())
                {
                    if (!co.mDone && co.mFrame != Time.frameCount && !co.waiting)
                    {
                        co.Resume();
                    }
                }
                sCoroutines.RemoveAll(co => co.mDone);
                afterFrame();
                if (Application.targetFrameRate > 0)
                {
                    Thread.Sleep(Math.Max(0, (int)(1000f * (now + 1f / Application.targetFrameRate - Time.realtimeSinceStartup))));
                }
            }
            foreach (GameObject go in GameObject.sAll)
            {
                foreach (Component c in go.mComponents)
                {
                    Call(c, "OnDestroy", null);
                }
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(routine);
            sCoroutines.Add(co);
            return co;
        }

        // Calls a message on a component as the engine does: by name, public or not, with the value when it takes one.
        internal static object Call(Component c, string name, object value)
        {
            MethodInfo m = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
