/*
 * Keeps one scene-wide manager whose static methods all reach the instance that Awake stores, so
 * none of them may run before that Awake. Screens are prefabs loaded by name into m_canvasRoot.
 * There is one base canvas, which LoadCanvas replaces, and a stack of pushed canvases above it.
 * ShowTitle sets the title bar and the bottom navigation from that stack. Alert and MessageShow
 * each keep one pending OK callback, which a button listener wired in Start runs. Backend requests
 * are built from the site address, the account number and a JSON payload, and replies must carry
 * state 1 before callers get them.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main scene's manager: settings, canvases, dialogs and the protocol with the backend. Its static
/// members work on the one instance.
/// </summary>
public class MainInit : MonoBehaviour
{
    public string m_webSite;
    public int m_myGuidID;
    public Color[] m_mainColors;
    public BottomNavigation m_bottomNavigation;
    public RectTransform m_canvasRoot;
    public GameObject m_map;
    public GameObject m_loading;
    public TitleBarStr m_titleBar;
    public DialogStr m_alert;
    public DialogStr m_message;

    /// <summary>
    /// Set by the latest Awake; every static member dereferences it, so calling one before Awake
    /// throws a NullReferenceException.
    /// </summary>
    private static MainInit m_instance;
    private CanvasStr m_canvas;
    private List<CanvasStr> m_pushCanvas;
    private bool m_isLoading;
    private System.Action m_alertOk;
    private System.Action m_messageOk;
    //---------函数体-----------------
    private void Awake()
    {
        m_instance = this;
        m_pushCanvas = new List<CanvasStr>();
    }

    private void Start()
    {
        m_titleBar.back.onClick.AddListener(PopCanvas);
        m_alert.ok.onClick.AddListener(() => {
            // The callback is taken and cleared before the dialog is hidden and the callback runs,
            // so a callback that opens a new Alert keeps that alert's callback and leaves it
            // showing.
            System.Action _onOk = m_alertOk;
            m_alertOk = null;
            m_alert.target.SetActive(false);
            if (_onOk != null) _onOk();
        });
        // OK leaves the message open and runs the callback as it stands; hiding is left to the
        // callback or to Cancel, which calls MessageHide.
        m_message.ok.onClick.AddListener(() => { m_messageOk(); });
        m_message.cancel.onClick.AddListener(MessageHide);
    }
    //---------设置-----------------
    public static string GetWebSite()
    {
        return m_instance.m_webSite;
    }

    public static int GetMyGuidID()
    {
        return m_instance.m_myGuidID;
    }

    public static Color GetMainColor(int __type = 0)
    {
        return m_instance.m_mainColors[__type];
    }
    //---------画布-----------------
    public static void LoadCanvas(string __modName)
    {
        while (m_instance.m_pushCanvas.Count > 0) PopCanvas();
        // The loop above empties the stack first, and each pop updates the title bar, so the new
        // base screen ends with the title bar hidden and the bottom navigation shown; the new base
        // keeps an empty title.
        Destroy(m_instance.m_canvas.target);
        m_instance.m_canvas = OpenCanvas(__modName, "");
    }

    public static void PushCanvas(string __name, string __title)
    {
        m_instance.m_pushCanvas.Add(OpenCanvas(__name, __title));
        m_instance.ShowTitle();
    }

    public static void PopCanvas()
    {
        List<CanvasStr> _canvases = m_instance.m_pushCanvas;
        if (_canvases.Count == 0) return;
        Destroy(_canvases[_canvases.Count - 1].target);
        _canvases.RemoveAt(_canvases.Count - 1);
        m_instance.ShowTitle();
    }

    public static void ReloadCanvas()
    {
        List<CanvasStr> _canvases = m_instance.m_pushCanvas;
        // Rebuilds whatever is on top, either the last pushed screen or the base, from its stored
        // prefab name and title; it keeps its place in the stack, and the title bar needs no
        // refresh.
        CanvasStr _top = _canvases.Count > 0 ? _canvases[_canvases.Count - 1] : m_instance.m_canvas;
        Destroy(_top.target);
        _top = OpenCanvas(_top.name, _top.title);
        // CanvasStr is a struct, so the new copy must be written back to the list slot or the
        // field, or they would still hold the destroyed object.
        if (_canvases.Count > 0) _canvases[_canvases.Count - 1] = _top;
        else m_instance.m_canvas = _top;
    }

    public static void SwitchTo(int __index)
    {
        m_instance.m_bottomNavigation.SwitchTo(__index);
    }

    public static void SetMapActive(bool __active)
    {
        m_instance.m_map.SetActive(__active);
    }
    //---------对话框-----------------
    public static void Alert(string __msg, System.Action __onOk = null)
    {
        // A second Alert before OK replaces both the text and the pending callback, so the earlier
        // callback never runs.
        m_instance.m_alert.value.text = __msg;
        m_instance.m_alertOk = __onOk;
        m_instance.m_alert.target.SetActive(true);
    }

    public static void MessageShow(string __msg, System.Action __onOk)
    {
        m_instance.m_message.value.text = __msg;
        m_instance.m_messageOk = __onOk;
        m_instance.m_message.target.SetActive(true);
    }

    public static void MessageHide()
    {
        m_instance.m_message.target.SetActive(false);
    }

    public static bool IsLoading()
    {
        return m_instance.m_isLoading;
    }

    public static void LockLoading(bool __lock, bool __show = true)
    {
        // With __show false the app is locked but the overlay stays hidden; unlocking always hides
        // it.
        m_instance.m_isLoading = __lock;
        m_instance.m_loading.SetActive(__lock && __show);
    }

    public static void UnlockLoading()
    {
        LockLoading(false);
    }
    //---------协议-----------------
    public static string GetPostUrl(string __server)
    {
        // Plain concatenation with no separator added, so m_webSite must end with a slash: a site
        // ending in "/" and "game_userListGet" give the site followed by "api/game_userListGet".
        return GetWebSite() + "api/" + __server;
    }

    public static WWWForm BuildPostData(JsonData __data)
    {
        WWWForm _form = new WWWForm();
        _form.AddField("guid", GetMyGuidID().ToString());
        _form.AddField("data", __data.ToJson());
        return _form;
    }

    /// <summary>
    /// A reply with state 1, decoded; otherwise its msg (or a failure text) is alerted and null returned.
    /// </summary>
    public static DecodeJson GetVisibleJson(string __text)
    {
        DecodeJson _json = DecodeJson.begin(__text);
        if (_json == null)
        {
            Alert("网络数据异常，请稍后再试");
            return null;
        }
        if (_json.get<int>("state") != 1)
        {
            Alert(_json.get<string>("msg"));
            return null;
        }
        return _json;
    }

    public static JsonData BuildWhere<T>(int __type, T __value)
    {
        // Gives {type, value}: BuildWhere(1, 5) yields {"type":1,"value":5}. LitJson's
        // JsonData(object) wraps bool, int, long, double or string and throws ArgumentException
        // for other types.
        JsonData _where = new JsonData();
        _where["type"] = __type;
        _where["value"] = new JsonData(__value);
        return _where;
    }

    public static JsonData BuildSelect(int __type, string __alias)
    {
        return BuildWhere(__type, __alias);
    }
    //---------工具-----------------
    public static string GetWebTempFile(string __name)
    {
        return "temp/" + __name;
    }

    public static string GetWebDataFile(string __name)
    {
        return "data/" + __name;
    }

    public static string GetAutoPageUrl(string __page)
    {
        return GetWebSite() + "auto.html?page=" + __page;
    }

    public static bool PhoneNumberCheck(string __phone)
    {
        return Regex.IsMatch(__phone, @"^1\d{10}$");
    }

    public static string FixString(string __str, int __length)
    {
        // The ellipsis counts toward the length: FixString("abcdef", 4) gives "abc…", four
        // characters. A non-empty string with __length 0 makes Substring throw
        // ArgumentOutOfRangeException.
        return __str.Length <= __length ? __str : __str.Substring(0, __length - 1) + "…";
    }

    public static Texture2D ScaleTexture(Texture2D __source, int __width, int __height)
    {
        Color[] _source = __source.GetPixels();
        Color[] _pixels = new Color[__width * __height];
        for (int y = 0; y < __height; ++y)
        {
            for (int x = 0; x < __width; ++x)
            {
                // Nearest-neighbour pick by integer division. Scaling 100 by 50 down to 50 by 25,
                // target (10, 10) reads row 10*50/25 = 20 and column 10*100/50 = 20, which is
                // index 20*100 + 20 = 2020.
                _pixels[y * __width + x] = _source[y * __source.height / __height * __source.width + x * __source.width / __width];
            }
        }
        Texture2D _result = new Texture2D(__width, __height);
        _result.SetPixels(0, 0, __width, __height, _pixels);
        _result.Apply();
        return _result;
    }

    /// <summary>
    /// Asks the phone's media scanner to add a saved picture to the gallery.
    /// </summary>
    public static void UpdatePicture(string __path)
    {
        using (AndroidJavaClass _player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaClass _scanner = new AndroidJavaClass("android.media.MediaScannerConnection"))
        {
            _scanner.CallStatic("scanFile", _player.GetStatic<AndroidJavaObject>("currentActivity"), new string[] { __path }, null, null);
        }
    }

    private static CanvasStr OpenCanvas(string __name, string __title)
    {
        return new CanvasStr { target = Instantiate(Resources.Load<GameObject>(__name), m_instance.m_canvasRoot), name = __name, title = __title };
    }

    private void ShowTitle()
    {
        // The title bar and the bottom navigation are shown in opposition: the bar with any pushed
        // screen, the navigation with none.
        bool _pushed = m_pushCanvas.Count > 0;
        m_titleBar.target.SetActive(_pushed);
        if (_pushed)
        {
            m_titleBar.title.text = m_pushCanvas[m_pushCanvas.Count - 1].title;
            m_bottomNavigation.Hide();
        }
        else m_bottomNavigation.Show();
    }

    [System.Serializable]
    public struct TitleBarStr
    {
        public GameObject target;
        public Text title;
        public Button back;
    }

    [System.Serializable]
    public struct DialogStr
    {
        public GameObject target;
        public Text value;
        public Button ok;
        public Button cancel;
    }

    private struct CanvasStr
    {
        public GameObject target;
        public string name;
        public string title;
    }
}
