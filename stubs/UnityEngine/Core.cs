// Stand-in for the Unity engine, which is the host and is not rebuilt: only the types and members
// that the app's scripts call, each doing its plain work on one simulated player loop (see Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Engine types for the app's scripts, all run on one simulated player loop: GameObjects own a
    /// tree of RectTransforms, Instantiate clones a tree and copies serialized fields through a map
    /// from originals to clones, and coroutines advance by frame or simulated time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public class Object
    {
        public string name;
        internal bool m_destroyed;

        public static implicit operator bool(Object __object)
        {
            return !ReferenceEquals(__object, null) && !__object.m_destroyed;
        }

        /// <summary>
        /// Clones the hierarchy of a GameObject (or of a component's GameObject) with its components and
        /// their serialized fields; references inside the original point at the clones.
        /// </summary>
        public static T Instantiate<T>(T __original, Transform __parent = null) where T : Object
        {
            var _map = new Dictionary<Object, Object>();
            GameObject _source = __original as GameObject ?? ((Component)(Object)__original).gameObject;
            GameObject _clone = _source.CloneTree(_map);
            foreach (var _pair in _map)
            {
                if (_pair.Key is Component) CopyFields(_pair.Key, _pair.Value, _map);
                else ((GameObject)_pair.Value).m_active = ((GameObject)_pair.Key).m_active;
            }
            _clone.name = _source.name + "(Clone)";
            _clone.transform.SetParent(__parent, false);
            return (T)_map[__original];
        }

        /// <summary>
        /// Unlike Unity, which destroys an object only after the current frame's Update loop and
        /// calls OnDisable and OnDestroy, this stub marks the object destroyed and detaches it at
        /// once, and it calls neither message.
        /// </summary>
        public static void Destroy(Object __object)
        {
            if (!__object) return;
            if (__object is GameObject _gameObject)
            {
                Transform _transform = _gameObject.transform;
                (_transform.m_parent != null ? _transform.m_parent.m_children : Host.m_roots).Remove(_transform);
                _transform.m_parent = null;
                _gameObject.MarkDestroyed();
            }
            else __object.m_destroyed = true;
        }

        //---------serialized fields-----------------
        internal static bool IsSerialized(FieldInfo __field)
        {
            // Any value type passes here, while Unity serializes a custom struct only when it is
            // marked Serializable.
            Type _type = __field.FieldType;
            return !__field.IsStatic && !__field.IsInitOnly && !__field.IsNotSerialized
                && (__field.IsPublic || __field.IsDefined(typeof(SerializeField)))
                && (_type.IsValueType || _type.IsArray || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type)
                    || (_type.Attributes & TypeAttributes.Serializable) != 0);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type __type)
        {
            for (Type t = __type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo _field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(_field)) yield return _field;
                }
            }
        }

        static void CopyFields(object __source, object __target, Dictionary<Object, Object> __map)
        {
            foreach (FieldInfo _field in SerializedFields(__source.GetType()))
            {
                _field.SetValue(__target, CloneValue(_field.GetValue(__source), __map));
            }
        }

        static object CloneValue(object __value, Dictionary<Object, Object> __map)
        {
            if (__value == null) return null;
            if (__value is Object _object) return __map.TryGetValue(_object, out Object _clone) ? _clone : _object;
            Type _type = __value.GetType();
            if (_type.IsPrimitive || _type.IsEnum || __value is string) return __value;
            if (__value is Array _array)
            {
                Array _copy = Array.CreateInstance(_type.GetElementType(), _array.Length);
                for (int i = 0; i < _array.Length; ++i) _copy.SetValue(CloneValue(_array.GetValue(i), __map), i);
                return _copy;
            }
            object _new = Activator.CreateInstance(_type);
            CopyFields(__value, _new, __map);
            return _new;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        /// <summary>
        /// Unity refuses, with an error, to start a coroutine on an inactive object; this stub has
        /// no such check and runs the routine to its first yield even then.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator __routine)
        {
            Host.MainThread("StartCoroutine");
            var _coroutine = new Coroutine(__routine, this);
            Host.m_coroutines.Add(_coroutine);
            _coroutine.Step();
            return _coroutine;
        }

        public void StopCoroutine(Coroutine __routine)
        {
            Host.m_coroutines.Remove(__routine);
        }
    }

    public class GameObject : Object
    {
        internal bool m_active = true;
        internal List<Component> m_components = new List<Component>();

        public GameObject(string __name = "New Game Object")
        {
            name = __name;
            // Unlike Unity, where a new GameObject gets a plain Transform, this stub gives every
            // object a RectTransform as component 0, which the rect and SetParent code relies on.
            Attach(typeof(RectTransform));
            Host.m_roots.Add(transform);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && !m_destroyed && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool __value)
        {
            m_active = __value;
            // Unlike Unity, which calls OnEnable or OnDisable here, this stub only runs a pending
            // Awake through WakeTree.
            Host.WakeTree(this);
        }

        /// <summary>
        /// As in Unity, serializable fields left null get an empty value, and Awake runs at once when the
        /// object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T _component = (T)Attach(typeof(T));
            foreach (FieldInfo _field in SerializedFields(typeof(T)))
            {
                Type _type = _field.FieldType;
                if (_field.GetValue(_component) != null || typeof(Object).IsAssignableFrom(_type)) continue;
                if (_type == typeof(string)) _field.SetValue(_component, "");
                else if (_type.IsArray) _field.SetValue(_component, Array.CreateInstance(_type.GetElementType(), 0));
                else if (!_type.IsValueType) _field.SetValue(_component, Activator.CreateInstance(_type));
            }
            Host.WakeTree(this);
            return _component;
        }

        public T GetComponent<T>()
        {
            foreach (Component _component in m_components)
            {
                if (_component is T _found && !_component.m_destroyed) return _found;
            }
            return default(T);
        }

        internal Component Attach(Type __type)
        {
            var _component = (Component)Activator.CreateInstance(__type, true);
            _component.m_gameObject = this;
            m_components.Add(_component);
            if (_component is MonoBehaviour _behaviour) Host.m_behaviours.Add(_behaviour);
            return _component;
        }

        internal GameObject CloneTree(Dictionary<Object, Object> __map)
        {
            // Inactive until its fields are copied, so nothing wakes early.
            var _clone = new GameObject(name);
            _clone.m_active = false;
            __map[this] = _clone;
            __map[transform] = _clone.transform;
            for (int i = 1; i < m_components.Count; ++i) __map[m_components[i]] = _clone.Attach(m_components[i].GetType());
            foreach (Transform _child in transform.m_children)
            {
                _child.gameObject.CloneTree(__map).transform.SetParent(_clone.transform, false);
            }
            return _clone;
        }

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            foreach (Component _component in m_components) _component.m_destroyed = true;
            foreach (Transform _child in transform.m_children) _child.gameObject.MarkDestroyed();
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Transform parent { get { return m_parent; } }
        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int __index)
        {
            return m_children[__index];
        }

        /// <summary>
        /// Keeps the world position unless told not to, as Unity does.
        /// </summary>
        public void SetParent(Transform __parent, bool __worldPositionStays = true)
        {
            var _rectTransform = this as RectTransform;
            Vector2 _before = _rectTransform.WorldPosition();
            (m_parent != null ? m_parent.m_children : Host.m_roots).Remove(this);
            m_parent = __parent;
            (m_parent != null ? m_parent.m_children : Host.m_roots).Add(this);
            if (__worldPositionStays) _rectTransform.anchoredPosition += _before - _rectTransform.WorldPosition();
            Host.WakeTree(gameObject);
        }
    }

    /// <summary>
    /// Its rect follows from the parent's rect (the screen for a root), the anchors, sizeDelta and pivot.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition;

        public Rect rect
        {
            get
            {
                Rect _parent = ParentRect();
                float _width = (anchorMax.x - anchorMin.x) * _parent.width + sizeDelta.x;
                float _height = (anchorMax.y - anchorMin.y) * _parent.height + sizeDelta.y;
                return new Rect(-pivot.x * _width, -pivot.y * _height, _width, _height);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Scale(sizeDelta, pivot); }
            set
            {
                Vector2 _offset = value - offsetMin;
                sizeDelta -= _offset;
                anchoredPosition += Scale(_offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 _offset = value - offsetMax;
                sizeDelta += _offset;
                anchoredPosition += Scale(_offset, pivot);
            }
        }

        Rect ParentRect()
        {
            return m_parent != null ? ((RectTransform)m_parent).rect : new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>
        /// The pivot's position on the screen.
        /// </summary>
        internal Vector2 WorldPosition()
        {
            Rect _parent = ParentRect();
            Vector2 _anchor = new Vector2(
                _parent.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * _parent.width,
                _parent.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * _parent.height);
            Vector2 _origin = m_parent != null ? ((RectTransform)m_parent).WorldPosition() : Vector2.zero;
            return _origin + _anchor + anchoredPosition;
        }

        static Vector2 Scale(Vector2 __a, Vector2 __b)
        {
            return new Vector2(__a.x * __b.x, __a.y * __b.y);
        }
    }

    //---------player loop-----------------
    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float __seconds)
        {
            m_seconds = __seconds;
        }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task m_task;
    }

    public class Coroutine : YieldInstruction
    {
        IEnumerator m_routine;
        internal MonoBehaviour m_owner;
        object m_wait;
        int m_frame;
        float m_until;

        internal Coroutine(IEnumerator __routine, MonoBehaviour __owner)
        {
            m_routine = __routine;
            m_owner = __owner;
        }

        /// <summary>
        /// A wait is over on a later frame (null), once the simulated time has passed, once the operation is
        /// done (the frame waits for it), or at the end of the frame.
        /// </summary>
        internal bool IsReady(bool __endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame) return __endOfFrame;
            if (__endOfFrame || m_frame >= Host.m_frame) return false;
            if (m_wait is WaitForSeconds) return Host.m_time >= m_until - 0.0001f;
            // Unlike Unity, which polls an AsyncOperation without holding up the frame, this stub
            // blocks the frame for up to 30 seconds on the task, and a timeout leaves the wait for
            // a later frame.
            if (m_wait is AsyncOperation _operation) return _operation.m_task.Wait(30000);
            return true;
        }

        internal void Step()
        {
            bool _more;
            try
            {
                _more = m_routine.MoveNext();
            }
            catch (Exception _e)
            {
                Debug.Log(_e);
                _more = false;
            }
            if (!_more)
            {
                Host.m_coroutines.Remove(this);
                return;
            }
            m_wait = m_routine.Current;
            m_frame = Host.m_frame;
            if (m_wait is WaitForSeconds _seconds) m_until = Host.m_time + _seconds.m_seconds;
        }
    }

    //---------values-----------------
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float __x, float __y)
        {
            x = __x;
            y = __y;
        }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }

        public static Vector2 operator +(Vector2 __a, Vector2 __b) { return new Vector2(__a.x + __b.x, __a.y + __b.y); }
        public static Vector2 operator -(Vector2 __a, Vector2 __b) { return new Vector2(__a.x - __b.x, __a.y - __b.y); }
        public static implicit operator Vector2(Vector3 __v) { return new Vector2(__v.x, __v.y); }
        public static implicit operator Vector3(Vector2 __v) { return new Vector3(__v.x, __v.y, 0); }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float __x, float __y, float __z)
        {
            x = __x;
            y = __y;
            z = __z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float __x, float __y, float __width, float __height)
        {
            x = __x;
            y = __y;
            width = __width;
            height = __height;
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float __r, float __g, float __b, float __a = 1f)
        {
            r = __r;
            g = __g;
            b = __b;
            a = __a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static implicit operator Color32(Color __c)
        {
            return new Color32(ToByte(__c.r), ToByte(__c.g), ToByte(__c.b), ToByte(__c.a));
        }

        public static implicit operator Color(Color32 __c)
        {
            return new Color(__c.r / 255f, __c.g / 255f, __c.b / 255f, __c.a / 255f);
        }

        static byte ToByte(float __value)
        {
            return (byte)Math.Round(Math.Clamp(__value, 0f, 1f) * 255f);
        }

        public override string ToString()
        {
            Color32 _c = this;
            // Unlike Unity, whose Color.ToString gives an RGBA(...) form with float parts, this
            // stub gives a hex string of its rounded bytes.
            return "#" + _c.r.ToString("X2") + _c.g.ToString("X2") + _c.b.ToString("X2") + _c.a.ToString("X2");
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte __r, byte __g, byte __b, byte __a)
        {
            r = __r;
            g = __g;
            b = __b;
            a = __a;
        }
    }

    //---------device-----------------
    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer,
    }

    public static class Application
    {
        /// <summary>
        /// Unlike Unity, which reports the device it runs on, this stub uses a settable field that
        /// starts at Android.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and follow the real display; in this stub
        /// they are settable fields with a fixed default.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        static bool m_fullScreen;

        public static bool fullScreen
        {
            get { return m_fullScreen; }
            set { Host.MainThread("fullScreen"); m_fullScreen = value; }
        }
    }

    public static class Input
    {
        /// <summary>
        /// Unlike Unity, which reads the pointer from the device, this stub keeps a settable field.
        /// </summary>
        public static Vector3 mousePosition;
    }

    public static class Debug
    {
        public static void Log(object __message)
        {
            Console.Error.WriteLine(__message);
        }
    }

    /// <summary>
    /// An asset table that the scene fills; unknown paths give null.
    /// </summary>
    public static class Resources
    {
        internal static Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        public static T Load<T>(string __path) where T : Object
        {
            return m_assets.TryGetValue(__path, out Object _asset) ? _asset as T : null;
        }

        public static void Add(string __path, Object __asset)
        {
            m_assets[__path] = __asset;
        }
    }
}
