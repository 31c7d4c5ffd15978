/*
 * Checks the invite page reached from the bottom bar: its texts from backend rows, the QR code of
 * the invite link, saving the poster as a JPG, and sharing the link or the poster. Saves and
 * shares are read back from the static MediaScannerConnection.m_paths and WXEntryActivity.m_shares
 * lists, which the tests expect to be empty after Start. The last two tests check
 * InputFieldHelperer, which moves a field under a target while the soft keyboard is up. Every test
 * begins through OpenChildren or Field, and both call Start.
 */
using System.IO;
using System.Linq;
using Phone;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Fixture;

public class PhoneTests
{
    const string c_children = c_canvas + "Children(Clone)/Content/";

    /// <summary>
    /// is_vip is written to the backend row before the tab is tapped, so the page loads with it.
    /// </summary>
    static void OpenChildren(string __isVip = "Y")
    {
        Start();
        Set("user", 0, "is_vip", __isVip);
        Host.Tap("MainInit/BottomNavigation/Bar/Menu2");
        Host.Run();
    }

    [Fact]
    public void ChildrenShowsInviteCoinsCountAndRules()
    {
        OpenChildren();
        Assert.Equal("42.50邀请币", Text(c_children + "Money"));
        Assert.Equal("3人", Text(c_children + "Sum"));
        Assert.Equal("每邀请1名好友进入平台，可增加2个抢红包名额奖励。", Text(c_children + "Detail/Value1"));
        // The 3/5 matches the three invited people shown in Sum; a member gets 2 coins for five,
        // and a non-member gets 1, as checked below.
        Assert.Equal("每邀请5名好友进入平台，可获得2邀请币奖励(3/5)。", Text(c_children + "Detail/Value2"));
        Assert.Equal("邀请的好友充值任务币，可获得充值金额5%邀请币奖励。", Text(c_children + "Detail/Value3"));
        Assert.Equal("可获得好友抢红包收入金额的10%邀请币奖励。", Text(c_children + "Detail/Value4"));
        Assert.Equal(540, Host.Find(c_children + "Top").GetComponent<RectTransform>().rect.height);

        OpenChildren("N");
        Assert.Equal("每邀请5名好友进入平台，可获得1邀请币奖励(3/5)。", Text(c_children + "Detail/Value2"));
    }

    [Fact]
    public void InviteCodeIsAQrCodeOfTheInviteLink()
    {
        OpenChildren();
        var _code = (Texture2D)Host.Find(c_children + "Poster/Code").GetComponent<RawImage>().texture;
        Assert.Equal(256, _code.width);
        Color[] _pixels = _code.GetPixels();
        var _rgb = new byte[256 * 256 * 3];
        // The RGB buffer runs top row first. i / 768 is the row (768 = 256 × 3 bytes) and i / 3 %
        // 256 is the column, while 255 - row turns the row into the texture's bottom-first order.
        // For example, i = 770 reads pixel 254 × 256 + 0.
        for (int i = 0; i < _rgb.Length; ++i) _rgb[i] = (byte)(_pixels[(255 - i / 768) * 256 + i / 3 % 256].r * 255);
        var _result = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(_rgb, 256, 256, ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
        // The decoded text must be the invite URL for guid 1, Start's default.
        Assert.Equal(MainInit.GetAutoPageUrl("index&parentId=1"), _result.Text);
    }

    [Fact]
    public void SavePosterWritesAJpgWithTheCodeAndTellsTheScanner()
    {
        OpenChildren();
        string _alert = TapAlert(c_children + "Save");
        // Single requires exactly one path handed to the media scanner: the saved poster.
        string _file = MediaScannerConnection.m_paths.Single();
        Assert.Equal("图片已保存至" + _file, _alert);
        Assert.StartsWith("/sdcard/DCIM/Camera/IMG_JJB_", _file);
        var _image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(_file), StbImageSharp.ColorComponents.Grey);
        Assert.Equal(540 * 960, _image.Width * _image.Height);

        // The code fills x 162-378, y 48-264 from the bottom: dark modules there, none elsewhere.
        bool Inside(int i) => i % 540 >= 162 && i % 540 < 378 && 960 - i / 540 > 48 && 960 - i / 540 <= 264;
        // Grey data is top row first, so 960 - i / 540 is the height from the bottom. For example,
        // i = 540 × 900 + 200 is row 900, which is 60 up at column 200, inside the code.
        Assert.Contains(_image.Data.Select((_v, i) => (_v, i)), _p => _p._v < 64 && Inside(_p.i));
        Assert.DoesNotContain(_image.Data.Select((_v, i) => (_v, i)), _p => _p._v < 128 && !Inside(_p.i));
    }

    [Fact]
    public void ShareHandsTheLinkOrPosterToWeChat()
    {
        OpenChildren();
        Assert.Equal("分享完成", TapAlert(c_children + "Linker"));
        object[] _share = WXEntryActivity.m_shares.Single();
        Assert.Equal(MainInit.GetAutoPageUrl("index&parentId=1") + "|给附近的人发传单广告", _share[0] + "|" + _share[1]);
        // The fourth entry of the share holds image bytes that decode 64 pixels wide.
        Assert.Equal(64, StbImageSharp.ImageResult.FromMemory((byte[])_share[3]).Width);

        Assert.Equal("分享完成", TapAlert(c_children + "Share"));
        // The poster share is the second entry; its path is the one reported to the scanner, and
        // its bytes are that file's contents.
        _share = WXEntryActivity.m_shares[1];
        Assert.Equal(MediaScannerConnection.m_paths.Single(), _share[0]);
        Assert.Equal(File.ReadAllBytes((string)_share[0]), _share[1]);

        // Thirty polls without an answer time out.
        WXEntryActivity.m_answer = false;
        Host.Tap(c_children + "Linker");
        // After 29 seconds no alert is up yet; the run that follows ends the wait in the timeout
        // alert.
        Host.Wait(29);
        Assert.False(Shown("MainInit/Alert"));
        Host.Run();
        Assert.Equal("分享超时，请重新再试", Text("MainInit/Alert/Value"));
        Host.Tap("MainInit/Alert/Ok");

        Host.Tap(c_children + "Help");
        Assert.Equal("推广攻略", Text("MainInit/TitleBar/Title"));
        Assert.True(Shown(c_canvas + "ChildrenHelp(Clone)"));
        Host.Tap("MainInit/TitleBar/Back");
        Host.Tap(c_children + "Vip");
        Assert.True(Shown(c_canvas + "Vip(Clone)"));
    }

    [Fact]
    public void OnAnotherPlatformSaveAndShareDoNothing()
    {
        OpenChildren();
        Application.platform = RuntimePlatform.IPhonePlayer;
        // The three alert texts are joined, so the check holds only if none of the taps showed an
        // alert.
        Assert.Equal("", TapAlert(c_children + "Save") + TapAlert(c_children + "Linker") + TapAlert(c_children + "Share"));
        Assert.Empty(WXEntryActivity.m_shares);
        Assert.Empty(MediaScannerConnection.m_paths);
    }

    static InputFieldHelperer Field(out RectTransform __target, System.Collections.Generic.List<string> __events)
    {
        Start();
        __target = new GameObject("Target").GetComponent<RectTransform>();
        __target.anchoredPosition = new Vector2(0, 500);
        GameObject _field = new GameObject("Field");
        // The field stays inactive until its helper is wired, so the helper's start-up on
        // activation already sees the target, the scaler and the listeners.
        _field.SetActive(false);
        _field.transform.SetParent(new GameObject("Form").transform);
        _field.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -300);
        _field.AddComponent<InputField>();
        InputFieldHelperer _helper = _field.AddComponent<InputFieldHelperer>();
        _helper.m_rectTransform = __target;
        _helper.m_scalerY = 1280;
        _helper.m_beginShow.AddListener(_v => __events.Add("begin " + _v));
        _helper.m_onShow.AddListener(_v => __events.Add("show " + _v));
        _helper.m_onHide.AddListener(() => __events.Add("hide"));
        _helper.m_onLongTouch.AddListener(() => __events.Add("long"));
        _helper.m_onDrag.AddListener(_d => __events.Add("drag"));
        _field.SetActive(true);
        Host.Run();
        return _helper;
    }

    [Fact]
    public void InputFieldHelpererKeepsTheFieldAboveTheKeyboard()
    {
        var _events = new System.Collections.Generic.List<string>();
        InputFieldHelperer _helper = Field(out RectTransform _target, _events);
        Transform _home = _helper.transform.parent;
        Host.Type("Form/Field", "ignored");
        // Typing before any tap has started an edit leaves the text empty.
        Assert.Equal("", _helper.GetComponent<InputField>().text);

        Host.Tap("Form/Field");
        Host.Wait(0.12f);
        Assert.Same(_target, _helper.transform.parent);
        // Under a target at 500 the field is placed at -800, and 500 - 800 keeps it at its earlier
        // -300.
        Assert.Equal(new Vector2(0, -800), _helper.GetComponent<RectTransform>().anchoredPosition);
        Assert.Equal(0, UnityPlayer.currentActivity.getWindow().m_flags);
        Assert.Equal(new[] { "begin 533.3333", "show 533.3333", "show 533.3333" }, _events.Take(3));
        // A drag while editing, then a tap, keeps the saved place.
        _helper.OnBeginDrag(new PointerEventData());
        _helper.OnEndDrag(new PointerEventData());
        Host.Tap("Target/Field");
        Host.Run();

        Host.Type("Target/Field", "你好");
        Host.Run();
        Assert.Same(_home, _helper.transform.parent);
        Assert.Equal(new Vector2(0, -300), _helper.GetComponent<RectTransform>().anchoredPosition);
        // Typing ends the edit, which puts the field back under Form at -300 and reports hide
        // last.
        Assert.Equal("hide", _events.Last());
        Assert.Equal(512, UnityPlayer.currentActivity.getWindow().m_flags);
        Assert.False(Screen.fullScreen);

        // A press held a second is a long touch; a drag cancels it.
        _events.Clear();
        _helper.OnPointerDown(new PointerEventData());
        Host.Wait(1.1f);
        _helper.OnPointerDown(new PointerEventData());
        _helper.OnBeginDrag(new PointerEventData());
        _helper.OnDrag(new PointerEventData());
        Host.Wait(1.1f);
        // Only one long event arrives, because the drag cuts off the second press and reports a
        // drag instead.
        Assert.Equal(new[] { "long", "drag" }, _events);
    }

    [Fact]
    public void AKeyboardThatNeverComesUpReportsHeightZero()
    {
        var _events = new System.Collections.Generic.List<string>();
        InputFieldHelperer _helper = Field(out RectTransform _target, _events);
        View.m_keyboardHeight = 0;
        Host.Tap("Form/Field");
        Host.Wait(4);
        Assert.Empty(_events);
        Host.Wait(4);
        // With a zero keyboard height nothing arrives for four seconds; within the next four,
        // begin comes with height 0.
        Assert.Equal("begin 0", _events.First());
    }
}
