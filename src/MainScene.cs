/*
 * Builds the main scene entirely in code. It first registers placeholder textures and every screen
 * prefab in Resources, under the names the scripts load. It then creates the MainInit root
 * inactive, fills each serialized reference with a newly made child object, and activates the root
 * last. Prefabs live under an inactive Prefabs object, so their scripts stay asleep until MainInit
 * instantiates copies into the canvas root.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main scene and its prefabs, built in code in their plainest form: the objects and references
/// that the scripts look up or bind, with the values a designer would set. Missing art is blank.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Module names of the five bottom menus in order; entry i names the screen for Menu i+1 and is
    /// also its label, and BuildPrefabs makes a prefab for each.
    /// </summary>
    private static readonly string[] m_tabs = { "Tab0", "Children", "Tab2", "Vip", "Tab4" };
    //---------场景-----------------
    public static MainInit Build(string __webSite, int __myGuidID)
    {
        // Ten icons, GuideHouse/1On to GuideHouse/5Off; numbering from 1 matches the i+1 that the
        // menu loop below loads.
        for (int i = 1; i <= 5; ++i)
        {
            Resources.Add("GuideHouse/" + i + "On", Blank("GuideHouse/" + i + "On", 64, 64));
            Resources.Add("GuideHouse/" + i + "Off", Blank("GuideHouse/" + i + "Off", 64, 64));
        }
        // Prefabs are registered before the root becomes active, so they can be loaded as soon as
        // its scripts start.
        BuildPrefabs();

        // Inactive until every reference is set, as a loaded scene is when Awake runs.
        GameObject _root = new GameObject("MainInit");
        _root.SetActive(false);
        Stretch(_root);
        MainInit _main = _root.AddComponent<MainInit>();
        _main.m_webSite = __webSite;
        _main.m_myGuidID = __myGuidID;
        _main.m_mainColors = new Color[] { new Color(1f, 0.35f, 0.2f), new Color(1f, 0.55f, 0.1f) };
        // Stretched to fill the root; every screen MainInit opens is instantiated under this node.
        _main.m_canvasRoot = Stretch(Node(_root.transform, "Canvas"));
        _main.m_map = Node(_root.transform, "Map");
        _main.m_map.AddComponent<RawImage>().texture = Blank("Map", 64, 64);
        _main.m_map.SetActive(false);

        BottomNavigation _navigation = Node(_root.transform, "BottomNavigation").AddComponent<BottomNavigation>();
        _navigation.m_target = Node(_navigation.transform, "Bar");
        _navigation.m_guideMenus = new BottomNavigation.GuideMenuStr[5];
        for (int i = 0; i < 5; ++i)
        {
            // Each menu is a button, Menu1 to Menu5, under Bar. It has an icon that starts on its
            // Off texture and a label, both tinted grey.
            Button _button = Add<Button>(_navigation.m_target.transform, "Menu" + (i + 1));
            _navigation.m_guideMenus[i].button = _button;
            _navigation.m_guideMenus[i].modName = m_tabs[i];
            _navigation.m_guideMenus[i].image = Add<RawImage>(_button.transform, "Icon");
            _navigation.m_guideMenus[i].image.texture = Resources.Load<Texture>("GuideHouse/" + (i + 1) + "Off");
            _navigation.m_guideMenus[i].image.color = new Color(0.5f, 0.5f, 0.5f);
            _navigation.m_guideMenus[i].value = Add<Text>(_button.transform, "Text");
            _navigation.m_guideMenus[i].value.text = m_tabs[i];
            _navigation.m_guideMenus[i].value.color = new Color(0.5f, 0.5f, 0.5f);
        }
        _main.m_bottomNavigation = _navigation;

        _main.m_titleBar.target = Node(_root.transform, "TitleBar");
        _main.m_titleBar.title = Add<Text>(_main.m_titleBar.target.transform, "Title");
        _main.m_titleBar.back = Add<Button>(_main.m_titleBar.target.transform, "Back");
        // Hidden until a screen is pushed; MainInit.ShowTitle toggles it, and MainInit.Start wires
        // Back to PopCanvas.
        _main.m_titleBar.target.SetActive(false);
        _main.m_loading = Node(_root.transform, "Loading");
        _main.m_loading.SetActive(false);
        // The alert gets no Cancel button; the message needs one because MainInit.Start adds a
        // listener to its cancel.
        _main.m_alert = Dialog(_root.transform, "Alert", false);
        _main.m_message = Dialog(_root.transform, "Message", true);

        // Activating the fully wired root lets MainInit.Awake store the instance with every
        // reference already set.
        _root.SetActive(true);
        return _main;
    }
    //---------预制体-----------------
    private static void BuildPrefabs()
    {
        Transform _prefabs = new GameObject("Prefabs").transform;
        // The inactive parent keeps each prefab's scripts from waking. Instantiate copies only the
        // prefab's own active flag, which is on, so copies placed under the active canvas root do
        // run.
        _prefabs.gameObject.SetActive(false);
        // Screens whose scripts are not in this code: a blank canvas that names itself.
        foreach (string _name in new string[] { "Tab0", "Tab2", "Vip", "Tab4", "CashLook", "CashJoinLook", "ChildrenHelp" })
        {
            // Each blank screen gets a Text called Name that shows its own prefab name, so it can
            // be recognised when opened.
            Add<Text>(Canvas(_prefabs, _name), "Name").text = _name;
        }

        Transform _business = Canvas(_prefabs, "Business");
        Business _businessScript = _business.gameObject.AddComponent<Business>();
        _businessScript.m_linkman = Add<InputField>(_business, "Linkman");
        _businessScript.m_phone = Add<InputField>(_business, "Phone");
        _businessScript.m_wechat = Add<InputField>(_business, "Wechat");
        _businessScript.m_dowhat = Add<InputField>(_business, "Dowhat");
        _businessScript.m_submit = Add<Button>(_business, "Submit");

        Transform _cash = Canvas(_prefabs, "Cash");
        Cash _cashScript = _cash.gameObject.AddComponent<Cash>();
        _cashScript.m_title = Add<Text>(_cash, "Title");
        // Cash's grid holds four buttons, Amount0 to Amount3, each with a hidden Flag child and a
        // Detail child; CashJoin below builds the same grid without Detail.
        _cashScript.m_navBar.navGuid = Nav(_cash);
        _cashScript.m_navBar.buttons = new Cash.ButtonsStr[4];
        for (int i = 0; i < 4; ++i)
        {
            _cashScript.m_navBar.buttons[i].target = Amount(_cashScript.m_navBar.navGuid.transform, i, out _cashScript.m_navBar.buttons[i].flag);
            _cashScript.m_navBar.buttons[i].detail = Node(_cashScript.m_navBar.buttons[i].target.transform, "Detail");
        }
        _cashScript.m_look = Add<Button>(_cash, "Look");
        _cashScript.m_submit = Add<Button>(_cash, "Submit");

        Transform _cashJoin = Canvas(_prefabs, "CashJoin");
        CashJoin _cashJoinScript = _cashJoin.gameObject.AddComponent<CashJoin>();
        _cashJoinScript.m_title = Add<Text>(_cashJoin, "Title");
        _cashJoinScript.m_detail = Add<Text>(_cashJoin, "Detail");
        _cashJoinScript.m_navBar.navGuid = Nav(_cashJoin);
        _cashJoinScript.m_navBar.buttons = new CashJoin.ButtonsStr[4];
        for (int i = 0; i < 4; ++i)
        {
            _cashJoinScript.m_navBar.buttons[i].target = Amount(_cashJoinScript.m_navBar.navGuid.transform, i, out _cashJoinScript.m_navBar.buttons[i].flag);
        }
        _cashJoinScript.m_look = Add<Button>(_cashJoin, "Look");
        _cashJoinScript.m_submit = Add<Button>(_cashJoin, "Submit");

        BuildChildren(Canvas(_prefabs, "Children"));
    }

    private static void BuildChildren(Transform __canvas)
    {
        Children _children = __canvas.gameObject.AddComponent<Children>();
        // Content is pinned to the top edge across the full width, with its pivot at the top, and
        // starts at zero height.
        RectTransform _content = Node(__canvas, "Content").GetComponent<RectTransform>();
        _content.anchorMin = new Vector2(0, 1);
        _content.anchorMax = new Vector2(1, 1);
        _content.pivot = new Vector2(0.5f, 1);
        _content.sizeDelta = new Vector2(0, 0);
        _children.m_tools = _content.gameObject.AddComponent<ToolsEx>();

        // Top is first stretched, then its anchorMin is raised to y 1, which leaves a zero-height
        // strip along Content's top edge.
        _children.m_childrenTop.transform = Stretch(Node(_content, "Top"));
        _children.m_childrenTop.transform.anchorMin = new Vector2(0, 1);
        _children.m_childrenTop.imageRat = 0.5f;
        _children.m_box.money = Add<Text>(_content, "Money");
        _children.m_box.sum = Add<Text>(_content, "Sum");

        Transform _detail = Node(_content, "Detail").transform;
        _children.m_detail.tools = _detail.gameObject.AddComponent<ToolsEx>();
        _children.m_detail.tools.m_autoHeight.baseHeight = 40;
        _children.m_detail.value1 = Add<Text>(_detail, "Value1");
        _children.m_detail.value2 = Add<Text>(_detail, "Value2");
        _children.m_detail.value3 = Add<Text>(_detail, "Value3");
        _children.m_detail.value4 = Add<Text>(_detail, "Value4");

        _children.m_sender = Add<Button>(_content, "Help");
        _children.m_buttons.linker = Add<Button>(_content, "Linker");
        _children.m_buttons.vip = Add<Button>(_content, "Vip");
        _children.m_senderBar.image = Add<RawImage>(_content, "Poster");
        _children.m_senderBar.image.texture = Blank("Poster", 540, 960);
        // The code image sits inside the poster, anchored from 30 to 70 percent across and from 5
        // to 27.5 percent up. With zero sizeDelta it fills that box, which on a 540 by 960 poster
        // is 216 by 216.
        _children.m_senderBar.code = Add<RawImage>(_children.m_senderBar.image.transform, "Code");
        RectTransform _code = _children.m_senderBar.code.GetComponent<RectTransform>();
        _code.anchorMin = new Vector2(0.3f, 0.05f);
        _code.anchorMax = new Vector2(0.7f, 0.275f);
        _code.sizeDelta = new Vector2(0, 0);
        _children.m_senderBar.save = Add<Button>(_content, "Save");
        _children.m_senderBar.share = Add<Button>(_content, "Share");
        _children.m_icon = Blank("ShareIcon", 64, 64);
    }
    //---------工具-----------------
    private static GameObject Node(Transform __parent, string __name)
    {
        GameObject _node = new GameObject(__name);
        // worldPositionStays false keeps the node's local position, rotation and scale, so it sits
        // at its parent's origin.
        _node.transform.SetParent(__parent, false);
        return _node;
    }

    private static T Add<T>(Transform __parent, string __name) where T : Component
    {
        return Node(__parent, __name).AddComponent<T>();
    }

    private static RectTransform Stretch(GameObject __node)
    {
        // Anchors at both corners with zero sizeDelta make the rect exactly fill its parent; pivot
        // and position are left as they are.
        RectTransform _rect = __node.GetComponent<RectTransform>();
        _rect.anchorMin = new Vector2(0, 0);
        _rect.anchorMax = new Vector2(1, 1);
        _rect.sizeDelta = new Vector2(0, 0);
        return _rect;
    }

    private static Transform Canvas(Transform __prefabs, string __name)
    {
        GameObject _canvas = Node(__prefabs, __name);
        Stretch(_canvas);
        // Registered under its own name, which is the key MainInit.OpenCanvas passes to
        // Resources.Load.
        Resources.Add(__name, _canvas);
        return _canvas.transform;
    }

    private static GridLayoutGroup Nav(Transform __canvas)
    {
        GridLayoutGroup _nav = Add<GridLayoutGroup>(__canvas, "Nav");
        _nav.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
        _nav.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
        _nav.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 400);
        _nav.cellSize = new Vector2(0, 160);
        return _nav;
    }

    private static Button Amount(Transform __nav, int __index, out GameObject __flag)
    {
        Button _button = Add<Button>(__nav, "Amount" + __index);
        __flag = Node(_button.transform, "Flag");
        __flag.SetActive(false);
        return _button;
    }

    private static MainInit.DialogStr Dialog(Transform __parent, string __name, bool __cancel)
    {
        MainInit.DialogStr _dialog = new MainInit.DialogStr();
        _dialog.target = Node(__parent, __name);
        _dialog.value = Add<Text>(_dialog.target.transform, "Value");
        _dialog.ok = Add<Button>(_dialog.target.transform, "Ok");
        // Without __cancel the cancel field stays null.
        if (__cancel) _dialog.cancel = Add<Button>(_dialog.target.transform, "Cancel");
        _dialog.target.SetActive(false);
        return _dialog;
    }

    private static Texture2D Blank(string __name, int __width, int __height)
    {
        Texture2D _texture = new Texture2D(__width, __height);
        Color32[] _pixels = new Color32[__width * __height];
        // Every pixel is opaque white, and the name tells the blank textures apart.
        for (int i = 0; i < _pixels.Length; ++i) _pixels[i] = new Color32(255, 255, 255, 255);
        _texture.SetPixels32(_pixels);
        _texture.name = __name;
        return _texture;
    }
}
