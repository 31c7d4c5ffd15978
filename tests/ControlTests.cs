/*
 * Exercises single UI scripts and the HTTP loader by hand. Every test first calls the fixture's
 * Start to reset the host and rebuild the scene, then makes its own nodes with Node and fills
 * their public fields. It then advances time with Host.Run, Host.Wait or Host.Frame before
 * checking positions, colours, texts and callback counts. The expected numbers follow from the
 * sizes each test sets, so changing a size means recomputing its asserts.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Fixture;

public class ControlTests
{
    /// <summary>
    /// Passing false to SetParent keeps the local values as set instead of holding a world place. A
    /// null parent leaves the node at the root.
    /// </summary>
    static T Node<T>(string __name, Transform __parent = null) where T : Component
    {
        GameObject _node = new GameObject(__name);
        _node.transform.SetParent(__parent, false);
        return _node.AddComponent<T>();
    }

    [Fact]
    public void HttpLoadRetriesUntilItSucceedsAndCachesImages()
    {
        Start();
        MainInit _main = Host.Find("MainInit").GetComponent<MainInit>();
        // The backend at m_site is expected to serve this file as temp/retry.txt, but it does not
        // exist yet, so the first attempts fail.
        string _file = Path.Combine(AppContext.BaseDirectory, "site", "temp", "retry.txt");
        string _text = null;
        _main.StartCoroutine(HttpLoad.DynGet(m_site + "temp/retry.txt", _request => { _text = _request.downloadHandler.text; }));
        // After 2.5 seconds without the file, the callback must still not have run, so the load
        // keeps trying rather than reporting a failure.
        Host.Wait(2.5f);
        Assert.Null(_text);
        File.WriteAllText(_file, "ok");
        Host.Run();
        // The file is deleted before the assert, so a failed check does not leave it behind for
        // the next run.
        File.Delete(_file);
        Assert.Equal("ok", _text);

        string _url = m_site + "data/1/head.jpg?load";
        Texture _first = null, _second = null, _third = null;
        _main.StartCoroutine(HttpLoad.DynImage(_url, _t => { _first = _t; }));
        Host.Run();
        Assert.Equal(8, _first.width);
        _main.StartCoroutine(HttpLoad.DynImage(_url, _t => { _second = _t; }));
        // No frame runs between the request and this check, so a cached image must reach the
        // callback inside StartCoroutine itself, as the very same Texture object.
        Assert.Same(_first, _second);
        // With -1 as the third argument the cache is passed over, and after the run a new Texture
        // arrives, still 8 by 8.
        _main.StartCoroutine(HttpLoad.DynImage(_url, _t => { _third = _t; }, -1));
        Host.Run();
        Assert.NotSame(_first, _third);
        Assert.Equal(8, _third.height);

        bool _failed = false;
        _main.StartCoroutine(HttpLoad.DynImage(m_site + "data/9/head.jpg", _t => { _failed = true; }));
        Host.Run();
        Assert.False(_failed);
    }

    [Fact]
    public void VipItemShowsAMemberWithTheirHeadPicture()
    {
        Start();
        VipItem _item = Node<VipItem>("VipItem");
        _item.m_name = Node<Text>("Name", _item.transform);
        _item.m_count = Node<Text>("Count", _item.transform);
        _item.m_money = Node<Text>("Money", _item.transform);
        _item.m_head = Node<RawImage>("Head", _item.transform);
        // The nine characters show as the first seven plus an ellipsis in the dump below.
        _item.SetName("一二三四五六七八九");
        _item.SetCount("5");
        // 1234.5 is expected as "1,234.50", with two decimals and a thousands separator.
        _item.SetMoney(1234.5f);
        _item.SetPic("1");
        Host.Run();
        // The dump is cut at the first "VipItem/", which leaves out the scene nodes built by
        // Start; the head entry shows the downloaded URL and its 8x8 size.
        Assert.Equal("VipItem/Name Text \"一二三四五六七…\" #FFFFFFFF\nVipItem/Count Text \"5\" #FFFFFFFF\nVipItem/Money Text \"1,234.50\" #FFFFFFFF\n"
            + "VipItem/Head RawImage " + m_site + "data/1/head.jpg 8x8 #FFFFFFFF\n", Host.Dump().Substring(Host.Dump().IndexOf("VipItem/")));
    }

    [Fact]
    public void SwitchBarSlidesLocksWrapsAndReportsClicks()
    {
        Start();
        SwitchBar _bar = Node<SwitchBar>("Bar");
        _bar.m_scrollRect = Node<ScrollRect>("Scroll", _bar.transform);
        _bar.m_scrollRect.viewport = _bar.m_scrollRect.GetComponent<RectTransform>();
        _bar.m_scrollRect.viewport.sizeDelta = new Vector2(300, 100);
        _bar.m_scrollRect.content = new GameObject("Content").GetComponent<RectTransform>();
        _bar.m_count = 3;
        _bar.m_step = -50;
        _bar.m_lastTime = 10;
        _bar.m_left = Node<Button>("Left", _bar.transform);
        _bar.m_right = Node<Button>("Right", _bar.transform);
        _bar.m_points = new GameObject("Points").transform;
        for (int i = 0; i < 3; ++i) Node<Image>("Point" + i, _bar.m_points).color = new Color(1, 1, 1, 0.5f);
        int _clicked = -1;
        _bar.AddClickFunction(_page => { _clicked = _page; });

        // With a 300-wide viewport and three pages, the content becomes 1500 wide, five times the
        // viewport.
        _bar.SetContextWidth(300);
        Assert.Equal(1500, _bar.m_scrollRect.content.sizeDelta.x);
        _bar.LockPage(1);
        // Page p sits at x = -(p + 1) × 300. Page 1 is at -600, and the asserts below give page 2
        // at -900 and page 0 at -300.
        Assert.Equal(-600, _bar.m_scrollRect.content.anchoredPosition.x);
        Assert.Equal(1, _bar.m_points.GetChild(1).GetComponent<Image>().color.a);
        // Within half a second the content slides on from -600 through -800 to -900, which is page
        // 2, and the lit point moves from 1 to 2.
        Host.Wait(0.3f);
        Assert.Equal(-800, _bar.m_scrollRect.content.anchoredPosition.x);
        Host.Wait(0.2f);
        Assert.Equal(-900, _bar.m_scrollRect.content.anchoredPosition.x);
        Assert.Equal(0.5f, _bar.m_points.GetChild(1).GetComponent<Image>().color.a);
        Assert.Equal(1, _bar.m_points.GetChild(2).GetComponent<Image>().color.a);

        Host.Tap("Bar/Right");
        // From the last page, Right wraps to page 0 at -300, and Left then wraps back to -900.
        Assert.Equal(-300, _bar.m_scrollRect.content.anchoredPosition.x);
        Host.Tap("Bar/Left");
        Assert.Equal(-900, _bar.m_scrollRect.content.anchoredPosition.x);
        Host.Tap("Bar/Scroll");
        Assert.Equal(2, _clicked);

        // With four pages, a release just past the last settles on the first; a quick second tap is a click.
        _bar.m_count = 4;
        Node<Image>("Point3", _bar.m_points);
        _bar.m_scrollRect.content.anchoredPosition = new Vector2(-1550, 0);
        Host.Tap("Bar/Scroll");
        Host.Wait(0.1f);
        Assert.Equal(-300, _bar.m_scrollRect.content.anchoredPosition.x);
        _bar.OnPointerDown(new PointerEventData());
        Host.Wait(0.14f);
        // _clicked is cleared after the press so only the release can set it; 0 is the page the
        // wrap settled on.
        _clicked = -1;
        _bar.OnPointerUp(new PointerEventData());
        Assert.Equal(0, _clicked);
    }

    [Fact]
    public void DragBarMovesItsTargetWithThePointer()
    {
        Start();
        Screen.width = 540;
        Screen.height = 960;
        DragBar _drag = Node<DragBar>("Drag");
        _drag.m_rectTransform = new GameObject("Target").GetComponent<RectTransform>();
        _drag.m_rectTransform.anchoredPosition = new Vector2(10, 10);
        // A 1080×1920 reference on a 540×960 screen makes each screen pixel two canvas units.
        _drag.SetScaler(new Vector2(1080, 1920));
        Input.mousePosition = new Vector3(100, 100, 0);
        _drag.OnPointerDown(new PointerEventData());
        Input.mousePosition = new Vector3(154, 80, 0);
        _drag.OnDrag(new PointerEventData());
        // The pointer moves by (54, -20) pixels, which is (108, -40) units, so the target goes
        // from (10, 10) to (118, -30).
        Assert.Equal(new Vector2(118, -30), _drag.m_rectTransform.anchoredPosition);
    }

    [Fact]
    public void GridLayoutHelperFillsTheWidthWhenItChanges()
    {
        Start();
        GridLayoutGroup _grid = Node<GridLayoutGroup>("Grid");
        _grid.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
        _grid.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
        _grid.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        _grid.padding.left = 20;
        _grid.padding.right = 20;
        _grid.spacing = new Vector2(10, 10);
        _grid.constraintCount = 3;
        _grid.cellSize = new Vector2(1, 80);
        GridLayoutHelper _helper = _grid.gameObject.AddComponent<GridLayoutHelper>();
        _helper.m_target = _grid;
        _helper.m_rat = 0.5f;
        int _resized = 0;
        _helper.OnResize(() => { _resized++; return new System.Collections.ArrayList().GetEnumerator(); });
        Host.Frame();
        // The formula (W - 40 padding - 2 × 10 spacing) / 3 = 340 needs W = 1080, the screen width
        // after Start. Then 340 × m_rat 0.5 gives 170. A second frame without a width change does
        // not call the callback again.
        Assert.Equal(new Vector2(340, 170), _grid.cellSize);
        Host.Frame();
        Assert.Equal(1, _resized);

        Screen.width = 720;
        _helper.m_fixHeight = true;
        Host.Frame();
        // At 720 wide each cell is (720 - 60) / 3 = 220 across, while m_fixHeight keeps the height
        // at 170.
        Assert.Equal(new Vector2(220, 170), _grid.cellSize);
        Assert.Equal(2, _resized);
    }

    [Fact]
    public void ToolsExSetsAutoHeightAndKeepsBelowItsTarget()
    {
        Start();
        ToolsEx _tools = Node<ToolsEx>("Tools");
        _tools.SetBaseHeight(10);
        Node<Text>("A", _tools.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(0, 40);
        Node<Text>("B", _tools.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(0, 60);
        Node<Text>("C", _tools.transform).gameObject.SetActive(false);
        _tools.AutoHeight();
        // The base of 10 plus 40 for A and 60 for B gives 110; the inactive C adds nothing.
        Assert.Equal(110, _tools.GetComponent<RectTransform>().rect.height);

        RectTransform _target = new GameObject("Target").GetComponent<RectTransform>();
        _target.anchoredPosition = new Vector2(0, -100);
        _target.sizeDelta = new Vector2(0, 200);
        _tools.SetKeeyBottom(true, _target, 20);
        Host.Frame();
        // The target's bottom is -100 - 200 = -300, and the 20 gap puts the tools at -320; when
        // the target moves to -50, they follow to -270.
        Assert.Equal(-320, _tools.GetComponent<RectTransform>().anchoredPosition.y);
        _target.anchoredPosition = new Vector2(0, -50);
        Host.Frame();
        Assert.Equal(-270, _tools.GetComponent<RectTransform>().anchoredPosition.y);
        _tools.SetKeeyBottom(false, _target, 20);
        _target.anchoredPosition = new Vector2(0, 0);
        Host.Frame();
        // With keeping switched off, the target's move to 0 leaves the tools at -270.
        Assert.Equal(-270, _tools.GetComponent<RectTransform>().anchoredPosition.y);
    }

    [Fact]
    public void SubmitExFiresItsLongActionOnlyAfterASecond()
    {
        Start();
        SubmitEx _submit = Node<SubmitEx>("Submit");
        int _clicks = 0, _longs = 0;
        _submit.onClick.AddListener(() => { _clicks++; });
        _submit.onLongTouch(() => { _longs++; });
        Host.Tap("Submit");
        Host.Wait(1.5f);
        Assert.Equal(1, _clicks);
        Assert.Equal(0, _longs);

        _submit.OnPointerDown(new PointerEventData());
        Host.Wait(0.5f);
        _submit.OnPointerUp(new PointerEventData());
        Host.Wait(1f);
        // A press released after half a second gives no long action, even a second later.
        Assert.Equal(0, _longs);
        _submit.OnPointerDown(new PointerEventData());
        Host.Wait(1.1f);
        Assert.Equal(1, _longs);
    }
}
