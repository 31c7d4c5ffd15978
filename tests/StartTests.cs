/*
 * Covers the app shell: bottom-bar tab switching, the canvas stack with its title bar, alert and
 * message dialogs, the loading lock, theme-colour components and the DecodeJson reader. Tab state
 * is read through the icon texture names, whose On or Off suffix marks the active menu.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Fixture;

public class StartTests
{
    const string c_bar = "MainInit/BottomNavigation/Bar/";

    static string Icon(int __menu)
    {
        // The icon's texture name ends in On or Off, which is how the active tab is told apart.
        return Host.Find(c_bar + "Menu" + __menu + "/Icon").GetComponent<RawImage>().texture.name;
    }

    [Fact]
    public void OpensOnTheMapTabAndSwitchesTabs()
    {
        Start();
        Assert.Equal("GuideHouse/3On", Icon(3));
        Assert.True(Shown("MainInit/Map"));
        Assert.Equal("Tab2", Text(c_canvas + "Tab2(Clone)/Name"));

        Host.Tap(c_bar + "Menu5");
        Host.Run();
        Assert.Equal("GuideHouse/5On", Icon(5));
        Assert.Equal(MainInit.GetMainColor(), Host.Find(c_bar + "Menu5/Text").GetComponent<Text>().color);
        Assert.Equal(MainInit.GetMainColor(), Host.Find(c_bar + "Menu5/Icon").GetComponent<RawImage>().color);
        Assert.Equal("GuideHouse/3Off", Icon(3));
        Assert.False(Shown("MainInit/Map"));
        Assert.False(Shown(c_canvas + "Tab2(Clone)"));
        Assert.True(Shown(c_canvas + "Tab4(Clone)"));

        Host.Tap(c_bar + "Menu2");
        Host.Run();
        Assert.Equal("GuideHouse/5Off", Icon(5));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), Host.Find(c_bar + "Menu5/Text").GetComponent<Text>().color);
        // The reference lets the later Assert.Same prove the canvas was not rebuilt.
        GameObject _children = Host.Find(c_canvas + "Children(Clone)");

        // The open tab, and indexes out of range, change nothing.
        Host.Tap(c_bar + "Menu2");
        MainInit.SwitchTo(5);
        MainInit.SwitchTo(-1);
        Host.Run();
        Assert.Same(_children, Host.Find(c_canvas + "Children(Clone)"));
        Assert.Equal("GuideHouse/2On", Icon(2));
    }

    [Fact]
    public void CanvasStackAndDialogs()
    {
        Start();
        MainInit.PushCanvas("Business", "商务合作");
        Host.Run();
        Assert.True(Shown(c_canvas + "Business(Clone)"));
        Assert.Equal("商务合作", Text("MainInit/TitleBar/Title"));
        Assert.False(Shown("MainInit/BottomNavigation/Bar"));
        // Back pops the canvas, hides the title bar and brings back the bottom bar.
        Host.Tap("MainInit/TitleBar/Back");
        Assert.False(Shown(c_canvas + "Business(Clone)"));
        Assert.False(Shown("MainInit/TitleBar"));
        Assert.True(Shown("MainInit/BottomNavigation/Bar"));

        int _calls = 0;
        MainInit.Alert("好", () => { _calls++; });
        Assert.Equal("好", Text("MainInit/Alert/Value"));
        Host.Tap("MainInit/Alert/Ok");
        Assert.False(Shown("MainInit/Alert"));
        MainInit.MessageShow("确定？", () => { _calls += 10; });
        Host.Tap("MainInit/Message/Cancel");
        Assert.False(Shown("MainInit/Message"));
        // Only the Alert Ok callback ran (+1); Cancel on the message skipped its +10.
        Assert.Equal(1, _calls);

        MainInit.PushCanvas("CashLook", "提现记录");
        GameObject _top = Host.Find(c_canvas + "CashLook(Clone)");
        // Reloading destroys the top canvas and rebuilds the same prefab, so the old reference
        // tests false while a new clone shows.
        MainInit.ReloadCanvas();
        Assert.False(_top);
        Assert.True(Shown(c_canvas + "CashLook(Clone)"));
        // LoadCanvas replaces the whole stack, so the pushed CashLook is gone and the bar returns.
        MainInit.LoadCanvas("Vip");
        Assert.False(Shown(c_canvas + "CashLook(Clone)"));
        Assert.True(Shown("MainInit/BottomNavigation/Bar"));

        MainInit.LockLoading(true);
        Assert.True(MainInit.IsLoading());
        MainInit.UnlockLoading();
        Assert.False(MainInit.IsLoading());
    }

    [Fact]
    public void ThemeColourControlsTakeTheSecondMainColour()
    {
        Start();
        GameObject _node = new GameObject("Theme");
        // Each colour component picks up GetMainColor(1) as soon as it is added.
        Assert.Equal(MainInit.GetMainColor(1), _node.AddComponent<ImageColorEx>().color);
        Assert.Equal(MainInit.GetMainColor(1), _node.AddComponent<RawImageColorEx>().color);
        Assert.Equal(MainInit.GetMainColor(1), _node.AddComponent<TextColorEx>().color);
        // The two colours differ, so a component that used index 0 would fail the asserts above.
        Assert.NotEqual(MainInit.GetMainColor(0), MainInit.GetMainColor(1));
    }

    [Fact]
    public void DecodeJsonReadsTypedValuesWithoutThrowing()
    {
        // Empty or malformed input gives null rather than an exception.
        Assert.Null(DecodeJson.begin(""));
        Assert.Null(DecodeJson.begin("{not json"));
        DecodeJson _json = DecodeJson.begin("{\"i\":3,\"f\":2.5,\"s\":\"x\",\"b\":true,\"o\":{\"k\":1},\"a\":[7,\"y\"]}");
        Assert.Equal(3, _json.get<int>("i"));
        // An int reads fine as float, but a float read as int gives 0 rather than 2.
        Assert.Equal(3f, _json.get<float>("i"));
        Assert.Equal(2.5f, _json.get<float>("f"));
        Assert.Equal(0, _json.get<int>("f"));
        Assert.Equal("x", _json.get<string>("s"));
        // A number read as string gives null, and a missing key gives the type's default.
        Assert.Null(_json.get<string>("i"));
        Assert.True(_json.get<bool>("b"));
        Assert.Equal(1, _json.get<DecodeJson>("o").get<int>("k"));
        Assert.Null(_json.get<DecodeJson>("i"));
        Assert.Equal(0, _json.get<int>("missing"));
        Assert.Equal(6, _json.getCount());

        DecodeJson _list = _json.get<DecodeJson>("a");
        Assert.Equal(7, _list.get<int>(0));
        Assert.Equal("y", _list.get<string>(1));
        // Arrays are read by index; an index past the end gives null, and a string key on an array
        // gives 0.
        Assert.Null(_list.get<string>(2));
        Assert.Equal(0, _list.get<int>("key"));
        Assert.Equal(2, _list.getCount());
    }
}
