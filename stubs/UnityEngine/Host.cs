// Stand-in for the Unity host's side (not rebuilt): the player loop on simulated time, and what a user
// does to the phone: taps, typing, and a text dump of the screen.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public const float c_deltaTime = 0.02f;

        public static float m_time;
        public static int m_frame;
        internal static List<Transform> m_roots = new List<Transform>();
        internal static List<MonoBehaviour> m_behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> m_coroutines = new List<Coroutine>();
        static Dictionary<string, MethodInfo> m_methods = new Dictionary<string, MethodInfo>();
        static Thread m_mainThread = Thread.CurrentThread;

        //---------player loop-----------------
        /// <summary>
        /// One frame: Start where due, Update, the coroutines whose wait is over, then end of frame.
        /// </summary>
        public static void Frame()
        {
            m_frame++;
            m_time += c_deltaTime;
            m_behaviours.RemoveAll(_b => _b.m_destroyed);
            MonoBehaviour[] _behaviours = m_behaviours.ToArray();
            foreach (MonoBehaviour _behaviour in _behaviours)
            {
                if (IsRunning(_behaviour) && !_behaviour.m_started)
                {
                    _behaviour.m_started = true;
                    Call(_behaviour, "Start");
                }
            }
            foreach (MonoBehaviour _behaviour in _behaviours)
            {
                if (IsRunning(_behaviour) && _behaviour.m_started) Call(_behaviour, "Update");
            }
            StepCoroutines(false);
            StepCoroutines(true);
        }

        /// <summary>
        /// Runs frames until nothing is pending (no coroutine, no Start due), at most __maxFrames.
        /// </summary>
        public static void Run(int __maxFrames = 3000)
        {
            int _count = 0;
            do
            {
                Frame();
            }
            while (++_count < __maxFrames && (m_coroutines.Count > 0 || m_behaviours.Exists(_b => IsRunning(_b) && !_b.m_started)));
        }

        public static void Wait(float __seconds)
        {
            for (float _end = m_time + __seconds; m_time < _end - 0.0001f;) Frame();
        }

        /// <summary>
        /// Ends everything: the scene, the assets and the device's state.
        /// </summary>
        public static void Reset()
        {
            m_mainThread = Thread.CurrentThread;
            foreach (Transform _root in m_roots.ToArray()) Object.Destroy(_root.gameObject);
            m_behaviours.Clear();
            m_coroutines.Clear();
            Resources.m_assets.Clear();
            InputField.m_editing = null;
            Application.platform = RuntimePlatform.Android;
            Screen.width = 1080;
            Screen.height = 1920;
            Screen.fullScreen = false;
            Phone.View.m_keyboardHeight = 800;
            Phone.MediaScannerConnection.m_paths.Clear();
            Phone.WXEntryActivity.m_shares.Clear();
            Phone.WXEntryActivity.m_answer = true;
        }

        /// <summary>
        /// As in Unity, engine calls made off the thread that runs the player loop throw.
        /// </summary>
        internal static void MainThread(string __name)
        {
            if (Thread.CurrentThread != m_mainThread) throw new InvalidOperationException(__name + " can only be called from the main thread.");
        }

        internal static void WakeTree(GameObject __gameObject)
        {
            if (!__gameObject.activeInHierarchy) return;
            foreach (Component _component in __gameObject.m_components.ToArray())
            {
                if (_component is MonoBehaviour _behaviour && !_behaviour.m_awoken && !_behaviour.m_destroyed)
                {
                    _behaviour.m_awoken = true;
                    Call(_behaviour, "Awake");
                }
            }
            foreach (Transform _child in __gameObject.transform.m_children.ToArray()) WakeTree(_child.gameObject);
        }

        static bool IsRunning(MonoBehaviour __behaviour)
        {
            return __behaviour.m_awoken && __behaviour.enabled && !__behaviour.m_destroyed && __behaviour.gameObject.activeInHierarchy;
        }

        static void StepCoroutines(bool __endOfFrame)
        {
            foreach (Coroutine _coroutine in m_coroutines.ToArray())
            {
                // As in Unity, a coroutine ends with its object's deactivation or destruction.
                if (!_coroutine.m_owner || !_coroutine.m_owner.gameObject.activeInHierarchy) m_coroutines.Remove(_coroutine);
                else if (m_coroutines.Contains(_coroutine) && _coroutine.IsReady(__endOfFrame)) _coroutine.Step();
            }
        }

        /// <summary>
        /// Calls a message method (private ones too) as Unity does; an exception is logged, as there.
        /// </summary>
        static void Call(MonoBehaviour __behaviour, string __name)
        {
            string _key = __behaviour.GetType().FullName + "." + __name;
            if (!m_methods.TryGetValue(_key, out MethodInfo _method))
            {
                for (System.Type t = __behaviour.GetType(); _method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    _method = t.GetMethod(__name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                }
                m_methods[_key] = _method;
            }
            if (_method == null) return;
            try
            {
                _method.Invoke(__behaviour, null);
            }
            catch (TargetInvocationException _e)
            {
                Debug.Log(_e.InnerException);
            }
        }

        //---------user-----------------
        /// <summary>
        /// The active object at a path of names from a root, such as "MainInit/TitleBar/Back".
        /// </summary>
        public static GameObject Find(string __path)
        {
            foreach (Transform _root in m_roots.ToArray())
            {
                GameObject _found = Find(_root, __path);
                if (_found != null) return _found;
            }
            throw new ArgumentException("no active object at " + __path);
        }

        static GameObject Find(Transform __transform, string __path)
        {
            GameObject _gameObject = __transform.gameObject;
            if (!_gameObject.activeInHierarchy) return null;
            if (__path == _gameObject.name) return _gameObject;
            if (!__path.StartsWith(_gameObject.name + "/")) return null;
            foreach (Transform _child in __transform.m_children)
            {
                GameObject _found = Find(_child, __path.Substring(_gameObject.name.Length + 1));
                if (_found != null) return _found;
            }
            return null;
        }

        /// <summary>
        /// Pointer down, up and click, each to the nearest object up the path that handles it.
        /// </summary>
        public static void Tap(string __path)
        {
            GameObject _target = Find(__path);
            var _data = new PointerEventData();
            _data.position = Input.mousePosition;
            Send<IPointerDownHandler>(_target, _h => _h.OnPointerDown(_data));
            Send<IPointerUpHandler>(_target, _h => _h.OnPointerUp(_data));
            Send<IPointerClickHandler>(_target, _h => _h.OnPointerClick(_data));
        }

        /// <summary>
        /// Types the text into an interactable InputField and ends the edit.
        /// </summary>
        public static void Type(string __path, string __text)
        {
            InputField _field = Find(__path).GetComponent<InputField>();
            if (_field.interactable) _field.EndEdit(__text);
        }

        static void Send<T>(GameObject __target, Action<T> __action)
        {
            for (Transform t = __target.transform; t != null; t = t.m_parent)
            {
                bool _handled = false;
                foreach (Component _component in t.gameObject.m_components.ToArray())
                {
                    if (!(_component is T _handler) || !((Behaviour)_component).enabled) continue;
                    _handled = true;
                    try
                    {
                        __action(_handler);
                    }
                    catch (Exception _e)
                    {
                        Debug.Log(_e);
                    }
                }
                if (_handled) return;
            }
        }

        /// <summary>
        /// Each active Text, InputField and RawImage by its path, with its text or texture's name, and colour.
        /// </summary>
        public static string Dump()
        {
            var _text = new StringBuilder();
            foreach (Transform _root in m_roots.ToArray()) Dump(_root, "", _text);
            return _text.ToString();
        }

        static void Dump(Transform __transform, string __path, StringBuilder __text)
        {
            GameObject _gameObject = __transform.gameObject;
            if (!_gameObject.activeInHierarchy) return;
            string _path = __path + _gameObject.name;
            foreach (Component _component in _gameObject.m_components)
            {
                if (_component is Text _label) __text.AppendLine(_path + " Text \"" + _label.text + "\" " + _label.color);
                else if (_component is InputField _field) __text.AppendLine(_path + " InputField \"" + _field.text + "\"");
                else if (_component is RawImage _image) __text.AppendLine(_path + " RawImage " + (_image.texture ? _image.texture.name + " " + _image.texture.width + "x" + _image.texture.height : "none") + " " + _image.color);
            }
            foreach (Transform _child in __transform.m_children) Dump(_child, _path + "/", __text);
        }
    }
}
