/*
 * Drives the withdrawal screens and the business-cooperation form through the Fixture host: each
 * test starts the app, pushes a canvas, runs the host loop, taps controls and reads back alert or
 * confirm text. Submit wraps the shared path of loading Tab2, pushing a screen, picking an amount
 * button and tapping Submit. Tests seed rows with Set and AddRows to steer which rule a screen
 * reports. They then inspect Backend.m_tables to check the note that was posted. Each step depends
 * on the state earlier steps left, so the order of calls within a test matters.
 */
using System;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;
using static Fixture;

public class ScreenTests
{
    const string c_cash = c_canvas + "Cash(Clone)";
    const string c_cashJoin = c_canvas + "CashJoin(Clone)";

    /// <summary>
    /// Opens the screen, picks the amount (none below 0) and submits; gives the alert, else the question.
    /// </summary>
    static string Submit(string __screen, int __amount, bool __close = true)
    {
        // LoadCanvas drops pushed canvases (StartTests checks this), so every call builds a fresh
        // screen instead of stacking onto the last one.
        MainInit.LoadCanvas("Tab2");
        MainInit.PushCanvas(__screen, "提现");
        Host.Run();
        // A negative amount taps no button, so Submit("Cash", -1) submits with nothing chosen;
        // otherwise the index picks a button, e.g. 3 taps "Amount3".
        if (__amount >= 0) Host.Tap(c_canvas + __screen + "(Clone)/Nav/Amount" + __amount);
        // Passing false leaves the alert open so the caller can tap its Ok and observe the
        // callback.
        string _alert = TapAlert(c_canvas + __screen + "(Clone)/Submit", __close);
        // TapAlert yields "" when no alert appeared; in that case the confirm dialog's text is the
        // result.
        return _alert != "" ? _alert : Text("MainInit/Message/Value");
    }

    [Fact]
    public void BusinessChecksEachFieldThenPostsANote()
    {
        Start();
        MainInit.PushCanvas("Business", "商务合作");
        Host.Run();
        const string c_form = c_canvas + "Business(Clone)";
        // The fields are checked in a fixed order (contact, phone, WeChat, purpose); filling each
        // one moves the alert on to the next.
        Assert.Equal("联系人不能为空", TapAlert(c_form + "/Submit"));
        Host.Type(c_form + "/Linkman", "王先生");
        // A ten-digit number fails the phone check, while the eleven-digit one typed next passes
        // it.
        Host.Type(c_form + "/Phone", "2380013800");
        Assert.Equal("请填写有效手机号", TapAlert(c_form + "/Submit"));
        Host.Type(c_form + "/Phone", "13800138000");
        Assert.Equal("微信号不能为空", TapAlert(c_form + "/Submit"));
        Host.Type(c_form + "/Wechat", "wang01");
        Assert.Equal("意向/目的不能为空", TapAlert(c_form + "/Submit"));
        Host.Type(c_form + "/Dowhat", "投放广告");
        Host.Tap(c_form + "/Submit");
        Assert.Equal("是否确定提交合作资料？", Text("MainInit/Message/Value"));
        Host.Tap("MainInit/Message/Ok");

        // A second submit while the first is loading is ignored.
        Host.Tap(c_form + "/Submit");
        // The confirm dialog not reappearing shows that the loading lock swallows the second tap.
        Assert.False(Shown("MainInit/Message"));
        Host.Run();
        Assert.Equal("提交完成，请等待平台与您联系", Text("MainInit/Alert/Value"));
        // Single() also proves the double tap posted only one row.
        JsonData _note = Backend.m_tables["temp_business"].Single();
        // All fields are joined into one string so a single assertion shows every mismatched value
        // at once.
        Assert.Equal("1|1|A|王先生|13800138000|wang01|投放广告", _note["guid_id"] + "|" + _note["temp_business_id"] + "|" + _note["o_state"]
            + "|" + _note["linkman"] + "|" + _note["phone"] + "|" + _note["wechat"] + "|" + _note["dowhat"]);
        Host.Tap("MainInit/Alert/Ok");
        // Ok on the success alert pops the form and brings back the bottom bar.
        Assert.False(Shown(c_form));
        Assert.True(Shown("MainInit/BottomNavigation/Bar"));
    }

    [Fact]
    public void CashShowsTheBalanceAndDrawsOncePerDay()
    {
        Start();
        Assert.Equal("请选择提现金额", Submit("Cash", -1));
        // The balance is shown with two decimals inside rich-text size and colour tags.
        Assert.Equal("您的金币：<size=70><color=#FF0000FF>120.50</color></size>", Text(c_cash + "/Title"));
        Assert.Equal("是否确定提现0.5元？", Submit("Cash", 0));
        // The reference is kept to show that a successful draw rebuilds the screen: Unity's bool
        // check on the old object turns false while a new clone shows.
        GameObject _before = Host.Find(c_cash);
        Assert.Equal("提交完成，请等待审核", TapAlert("MainInit/Message/Ok"));
        Assert.False(_before);
        Assert.True(Shown(c_cash));
        JsonData _note = Backend.m_tables["temp_cashset"].Single();
        Assert.Equal("1|1|0.5|A", _note["guid_id"] + "|" + _note["temp_cashset_id"] + "|" + _note["cost"] + "|" + _note["o_state"]);
        // The row just posted trips the 24-hour limit on the next attempt.
        Assert.Equal("24小时内最多提现1次", Submit("Cash", 0));

        Host.Tap(c_cash + "/Look");
        Assert.True(Shown(c_canvas + "CashLook(Clone)"));
        Assert.Equal("提现记录", Text("MainInit/TitleBar/Title"));
    }

    [Fact]
    public void CashChecksItsRulesInOrder()
    {
        Start();
        Set("user", 0, "login_date", DateTime.Now.ToString("yyyyMMdd"));
        // The balance check runs before the new-user check, so the login_date of today only
        // surfaces once money is raised.
        Assert.Equal("您的金币不足", Submit("Cash", 3));
        Set("user", 0, "money", "500");
        Assert.Equal("新注册用户须隔天才能提现", Submit("Cash", 3));
        // Any login_date other than today clears the new-user rule, exposing the invite tiers.
        Set("user", 0, "login_date", "20261101");

        // The invite tiers: 10 below 10 invites, 30 below 30, then 60.
        Assert.Equal("邀请10名以上好友解锁该权限", Submit("Cash", 3));
        // Rows whose parent_guid_id is 1 count as invites of user 1; these nine lift it past the
        // 10 tier.
        AddRows("user", 9, "{\"guid_id\":\"9\",\"parent_guid_id\":\"1\"}");
        Assert.Equal("邀请30名以上好友解锁该权限", Submit("Cash", 3));
        AddRows("user", 20, "{\"guid_id\":\"9\",\"parent_guid_id\":\"1\"}");
        Assert.Equal("邀请60名以上好友解锁该权限", Submit("Cash", 3));
        // Amount 1 reaches the confirm at this invite count, so its tier is lower than amount 3's.
        // Cancel closes it without posting.
        Assert.Equal("是否确定提现50元？", Submit("Cash", 1));
        Host.Tap("MainInit/Message/Cancel");

        // Old draws of amount 50 (set 3) use up its five, and one of 0.5 the new-user draw.
        AddRows("temp_cashset", 5, "{\"id\":9,\"guid_id\":1,\"temp_cashset_id\":3,\"o_state\":\"B\",\"create_time\":0,\"cost\":50.0}");
        // Five past rows of set 3 reach that amount's limit.
        Assert.Equal("该金额提现次数已售罄", Submit("Cash", 1));
        AddRows("temp_cashset", 1, "{\"id\":9,\"guid_id\":1,\"temp_cashset_id\":3,\"o_state\":\"B\",\"create_time\":0,\"cost\":0.5}");
        Assert.Equal("您已经参与过该新人单次福利了", Submit("Cash", 0));
    }

    [Fact]
    public void CashRefusesAPhoneAccountAndOkOnTheInviteAlertOpensTabOne()
    {
        Start(2);
        // Row 1 gets enough money so the balance check passes and the account-type check is
        // reached.
        Set("user", 1, "money", "100");
        Assert.Equal("使用非微信账户无法提现", Submit("Cash", 0));
        // Amount 1 skips the account-type refusal that amount 0 hit. Ok on the invite alert
        // switches to the Children canvas and drops Cash.
        Assert.Equal("邀请10名以上好友解锁该权限", Submit("Cash", 1, false));
        Host.Tap("MainInit/Alert/Ok");
        Host.Run();
        Assert.True(Shown(c_canvas + "Children(Clone)"));
        Assert.False(Shown(c_cash));
    }

    [Fact]
    public void CashJoinDrawsInviteCoinsOncePerTwoDaysWithAVipLock()
    {
        Start();
        // Amount 3 costs more than the 60 invite coins shown next.
        Assert.Equal("您的邀请币不足", Submit("CashJoin", 3));
        Assert.Equal("您的邀请币：<size=70><color=#FF0000FF>60.00</color></size>", Text(c_cashJoin + "/Title"));
        Assert.Equal("是否确定提现30元？", Submit("CashJoin", 1));
        Assert.Equal("提交完成，请等待审核", TapAlert("MainInit/Message/Ok"));
        JsonData _note = Backend.m_tables["temp_cashjoin"].Single();
        Assert.Equal("1|1|30", _note["guid_id"] + "|" + _note["temp_cashjoin_id"] + "|" + _note["cost"]);
        Assert.Equal("48小时内最多提现1次", Submit("CashJoin", 0));

        // Clearing the posted row lifts the 48-hour limit.
        Backend.m_tables["temp_cashjoin"].Clear();
        // Without VIP, amount 0 still confirms but amount 1 is locked; Ok on that alert opens the
        // Vip canvas.
        Set("user", 0, "is_vip", "N");
        Assert.Equal("是否确定提现15元？", Submit("CashJoin", 0));
        Host.Tap("MainInit/Message/Cancel");
        Assert.Equal("成为城主，解锁邀请币提现权限", Submit("CashJoin", 1, false));
        Host.Tap("MainInit/Alert/Ok");
        Host.Run();
        Assert.True(Shown(c_canvas + "Vip(Clone)"));
    }

    [Fact]
    public void AReplyWithStateZeroIsAlertedAndTheScreenLeftAsItWas()
    {
        Start(99);
        MainInit.PushCanvas("Cash", "提现");
        Host.Run();
        Assert.Equal("账号不存在，请重新登录", Text("MainInit/Alert/Value"));
        // The title stays empty because the failed reply is never applied.
        Assert.Equal("", Text(c_cash + "/Title"));
        Assert.False(MainInit.IsLoading());
        // Non-JSON text yields null and raises the network-data alert instead of throwing.
        Assert.Null(MainInit.GetVisibleJson("<html>"));
        Assert.Equal("网络数据异常，请稍后再试", Text("MainInit/Alert/Value"));
    }
}
