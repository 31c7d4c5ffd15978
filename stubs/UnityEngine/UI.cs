// Stand-in for Unity's UI, events and textures (the engine is not rebuilt): the controls the scripts
// call, with their state and events; textures hold real pixels and read and write PNG and JPG.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 __arg0);

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction __call) { m_calls.Add(__call); }

        public void Invoke()
        {
            foreach (UnityAction _call in m_calls.ToArray()) _call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> __call) { m_calls.Add(__call); }

        public void Invoke(T0 __arg0)
        {
            foreach (UnityAction<T0> _call in m_calls.ToArray()) _call(__arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData __data); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData __data); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData __data); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData __data); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData __data); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData __data); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        public bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;
        public ColorBlock colors;

        /// <summary>
        /// Select does nothing in this stub apart from InputField's override, whereas Unity's moves
        /// the EventSystem's current selection to the control.
        /// </summary>
        public virtual void Select() { }

        public virtual void OnPointerDown(PointerEventData __data)
        {
            if (interactable) Select();
        }

        public virtual void OnPointerUp(PointerEventData __data) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData __data)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    /// <summary>
    /// Selecting it starts an edit (the phone's soft keyboard is up while one lasts); typing ends it.
    /// </summary>
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        internal static InputField m_editing;

        public string text = "";
        public bool shouldHideMobileInput;
        public SubmitEvent onEndEdit = new SubmitEvent();

        public override void Select()
        {
            if (interactable && IsActive()) m_editing = this;
        }

        internal void EndEdit(string __text)
        {
            text = __text;
            if (m_editing == this) m_editing = null;
            onEndEdit.Invoke(text);
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public int constraintCount = 2;
        public RectOffset padding = new RectOffset();
        public Vector2 spacing;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
    }
}

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    /// <summary>
    /// Pixels are kept bottom row first, as in Unity.
    /// </summary>
    public class Texture2D : Texture
    {
        int m_width;
        int m_height;
        Color32[] m_pixels;

        public Texture2D(int __width, int __height)
        {
            m_width = __width;
            m_height = __height;
            m_pixels = new Color32[__width * __height];
        }

        public override int width { get { return m_width; } }
        public override int height { get { return m_height; } }

        public void SetPixels32(Color32[] __colors)
        {
            if (__colors.Length != m_pixels.Length) throw new ArgumentException("SetPixels32 needs " + m_pixels.Length + " pixels");
            __colors.CopyTo(m_pixels, 0);
        }

        public void SetPixels(int __x, int __y, int __blockWidth, int __blockHeight, Color[] __colors)
        {
            for (int j = 0; j < __blockHeight; ++j)
                for (int i = 0; i < __blockWidth; ++i) m_pixels[(__y + j) * m_width + __x + i] = __colors[j * __blockWidth + i];
        }

        public Color[] GetPixels()
        {
            return Array.ConvertAll(m_pixels, _c => (Color)_c);
        }

        /// <summary>
        /// Apply is empty here because pixels live only in memory; Unity's uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            Host.MainThread("EncodeToPNG");
            var _stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Rgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, _stream);
            return _stream.ToArray();
        }

        public byte[] EncodeToJPG(int __quality = 75)
        {
            var _stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(Rgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, _stream, __quality);
            return _stream.ToArray();
        }

        internal static Texture2D Decode(byte[] __data, string __name)
        {
            var _image = StbImageSharp.ImageResult.FromMemory(__data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var _texture = new Texture2D(_image.Width, _image.Height);
            _texture.name = __name;
            for (int y = 0; y < _image.Height; ++y)
            {
                for (int x = 0; x < _image.Width; ++x)
                {
                    int _at = ((_image.Height - 1 - y) * _image.Width + x) * 4;
                    _texture.m_pixels[y * _image.Width + x] = new Color32(_image.Data[_at], _image.Data[_at + 1], _image.Data[_at + 2], _image.Data[_at + 3]);
                }
            }
            return _texture;
        }

        /// <summary>
        /// The pixels top row first, as image files keep them.
        /// </summary>
        byte[] Rgba()
        {
            var _data = new byte[m_pixels.Length * 4];
            for (int y = 0; y < m_height; ++y)
            {
                for (int x = 0; x < m_width; ++x)
                {
                    Color32 _c = m_pixels[(m_height - 1 - y) * m_width + x];
                    int _at = (y * m_width + x) * 4;
                    _data[_at] = _c.r;
                    _data[_at + 1] = _c.g;
                    _data[_at + 2] = _c.b;
                    _data[_at + 3] = _c.a;
                }
            }
            return _data;
        }
    }
}
