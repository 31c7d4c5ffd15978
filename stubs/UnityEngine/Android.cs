// Stand-in for the phone's Java side (Android is not rebuilt): AndroidJavaClass and AndroidJavaObject
// reach the plain classes in namespace Phone by the Java class's short name and call their members by
// name. WXEntryActivity stands for the app's Java side that hands a share to WeChat, which is not here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        internal object m_object;
        internal Type m_type;

        public AndroidJavaObject(string __className, params object[] __args)
        {
            m_type = Class(__className);
            m_object = Activator.CreateInstance(m_type, Unwrap(__args));
        }

        internal AndroidJavaObject(object __object, Type __type)
        {
            m_object = __object;
            m_type = __type;
        }

        public void Call(string __method, params object[] __args) { Invoke(__method, __args); }
        public T Call<T>(string __method, params object[] __args) { return Wrap<T>(Invoke(__method, __args)); }
        public void CallStatic(string __method, params object[] __args) { Invoke(__method, __args); }
        public T Get<T>(string __field) { return Wrap<T>(m_type.GetField(__field).GetValue(m_object)); }
        public T GetStatic<T>(string __field) { return Wrap<T>(m_type.GetField(__field).GetValue(null)); }
        public void Dispose() { }

        internal static Type Class(string __className)
        {
            return Type.GetType("Phone." + __className.Substring(__className.LastIndexOf('.') + 1))
                ?? throw new Exception("java.lang.ClassNotFoundException: " + __className);
        }

        object Invoke(string __method, object[] __args)
        {
            MethodInfo _method = m_type.GetMethods().First(_m => _m.Name == __method && _m.GetParameters().Length == __args.Length);
            return _method.Invoke(_method.IsStatic ? null : m_object, Unwrap(__args));
        }

        static object[] Unwrap(object[] __args)
        {
            return __args.Select(_a => _a is AndroidJavaObject _j ? _j.m_object : _a).ToArray();
        }

        static T Wrap<T>(object __value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(__value, __value.GetType());
            return (T)__value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string __className) : base((object)null, Class(__className))
        {
        }
    }
}

namespace Phone
{
    public class UnityPlayer
    {
        public static Activity currentActivity = new Activity();
        View m_view = new View();

        public View getView() { return m_view; }
    }

    public class Activity
    {
        public UnityPlayer mUnityPlayer = new UnityPlayer();
        Window m_window = new Window();

        /// <summary>
        /// Runs the runnable on a thread of its own, as the phone's UI thread, and waits for it; what it
        /// throws ends only the runnable, and is logged.
        /// </summary>
        public void runOnUiThread(UnityEngine.AndroidJavaRunnable __runnable)
        {
            var _thread = new System.Threading.Thread(() =>
            {
                try { __runnable(); }
                catch (Exception _e) { UnityEngine.Debug.Log(_e); }
            });
            _thread.Start();
            _thread.Join();
        }
        public Window getWindow() { return m_window; }
    }

    public class Window
    {
        public int m_flags = 512;

        public void addFlags(int __flags) { m_flags |= __flags; }
        public void clearFlags(int __flags) { m_flags &= ~__flags; }
    }

    public class View
    {
        public static int m_keyboardHeight = 800;

        /// <summary>
        /// The screen less the soft keyboard, which is up while an InputField is being edited.
        /// </summary>
        public void getWindowVisibleDisplayFrame(Rect __rect)
        {
            __rect.right = UnityEngine.Screen.width;
            __rect.bottom = UnityEngine.Screen.height - (UnityEngine.UI.InputField.m_editing != null ? m_keyboardHeight : 0);
        }
    }

    public class Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int height() { return bottom - top; }
    }

    public class MediaScannerConnection
    {
        public static List<string> m_paths = new List<string>();

        public static void scanFile(object __context, string[] __paths, string[] __mimeTypes, object __callback)
        {
            m_paths.AddRange(__paths);
        }
    }

    /// <summary>
    /// Keeps each share; ComdKey is "Wait" until WeChat answers, which it does at once unless m_answer is off.
    /// </summary>
    public class WXEntryActivity
    {
        public static string ComdKey = "Wait";
        public static bool m_answer = true;
        public static List<object[]> m_shares = new List<object[]>();

        public static void WechatShareWeb(string __url, string __title, string __text, byte[] __thumb, int __scene)
        {
            Share(new object[] { __url, __title, __text, __thumb, __scene });
        }

        public static void WechatShareImage(string __path, byte[] __image, byte[] __thumb, int __scene)
        {
            Share(new object[] { __path, __image, __thumb, __scene });
        }

        static void Share(object[] __share)
        {
            m_shares.Add(__share);
            ComdKey = m_answer ? "Done" : "Wait";
        }
    }
}
