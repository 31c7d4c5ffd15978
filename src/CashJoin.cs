/*
 * Handles withdrawals of invitation coins. Start batches a recent-withdrawal count query and the
 * user-row query in one game_mixPost. The reply sets the 48-hour withdrawal count, the VIP and
 * WeChat flags and the balance in m_navBar. Tier buttons store the picked index in m_navBar.flag.
 * SubmitCash checks that index against the shared state and confirms, then DoCash posts a
 * temp_cashjoin record and reloads the canvas on success.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
public class CashJoin : MonoBehaviour
{
    public NavBarStr m_navBar;
    public Button m_look;
    public Button m_submit;
    public Text m_title;
    public Text m_detail;
    //---------函数体-----------------
    private void Awake()
    {
        // width 0 forces the first Update to size the grid; flag -1 means nothing is picked.
        m_navBar.width = 0;
        m_navBar.flag = -1;
        m_navBar.remain = 0;
        m_navBar.cashCount = 0;
    }

    private void Start()
    {
        //进入数据整理               
        JsonData _mixdata = new JsonData();
        _mixdata["serverDatas"] = new JsonData();
        // The reply's "datas" follow this order: index 0 the recent-withdrawal count, index 1 the
        // user row.
        _mixdata["serverDatas"].Add(GetCashJoinCase1JsonData(true));
        _mixdata["serverDatas"].Add(GetMineJsonData(true));
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(
            MainInit.GetPostUrl("game_mixPost"),
            MainInit.BuildPostData(_mixdata),
            (__request => {
                MainInit.UnlockLoading();
                DecodeJson _visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (_visibleJson != null)
                {
                    DecodeJson _mixdatas = _visibleJson.get<DecodeJson>("datas");
                    AnalysisCashJoinCase(_mixdatas.get<DecodeJson>(0));
                    AnalysisMineData(_mixdatas.get<DecodeJson>(1));
                }
            })));
                     
        for (int i = 0; i < m_navBar.buttons.Length; ++i)
        {
            int _index = i;
            m_navBar.buttons[_index].target.onClick.AddListener(() => {
                if (m_navBar.flag != -1) m_navBar.buttons[m_navBar.flag].flag.SetActive(false);
                m_navBar.buttons[_index].flag.SetActive(true);
                m_navBar.flag = _index;
            });
        }
        m_look.onClick.AddListener(() => {
            MainInit.PushCanvas("CashJoinLook", "提现记录");
        });
        m_submit.onClick.AddListener(SubmitCash);        
    }

    private void Update()
    {
        if (m_navBar.width != Screen.width)
        {
            // The cell width is the grid rect minus 240, split over constraintCount columns, and
            // is recomputed only when Screen.width changes.
            float _width = (m_navBar.navGuid.GetComponent<RectTransform>().rect.width - 240) / m_navBar.navGuid.constraintCount;
            m_navBar.width = Screen.width;
            m_navBar.navGuid.cellSize = new Vector2(_width, m_navBar.navGuid.cellSize.y);
        }
    }
    //---------自定义-----------------
    private void DoCash(int __money)
    {
        JsonData _cashsetadddata = GetCashJoinAddJsonData(__money);
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(
            MainInit.GetPostUrl("game_masterShopNoteAdd"),
            MainInit.BuildPostData(_cashsetadddata),
            (__request => {
                MainInit.UnlockLoading();
                if (MainInit.GetVisibleJson(__request.downloadHandler.text) != null)
                {
                    MainInit.Alert("提交完成，请等待审核");
                    // Reloading reruns Start, so the balance and counters reflect the new request.
                    MainInit.ReloadCanvas();
                }
            })));
    }

    private void SubmitCash()
    {
        if (MainInit.IsLoading()) return;
        // With no tier picked, flag is -1 and GetMoney returns 0, which the amount check below
        // catches.
        int _money = GetMoney(m_navBar.flag);
        // Any withdrawal counted in the last 48 hours blocks another.
        if (m_navBar.cashCount > 0) { MainInit.Alert("48小时内最多提现1次"); return; }
        if (_money == 0) { MainInit.Alert("请选择提现金额"); return; }
        if (m_navBar.remain - _money < 0) { MainInit.Alert("您的邀请币不足"); return; }
        // Tier 0 is open to everyone; higher tiers need the VIP flag, and closing the alert
        // switches to bottom tab 3.
        if (m_navBar.flag > 0 && !m_navBar.isVip)
        {
            MainInit.Alert("成为城主，解锁邀请币提现权限", () => {
                MainInit.SwitchTo(3);
            }); return;
        }
        if (!m_navBar.isWechat) { MainInit.Alert("使用非微信账户无法提现"); return; }        
        MainInit.MessageShow("是否确定提现" + _money + "元？", (() => {
            DoCash(_money);
            MainInit.MessageHide();
        }));
    }

    private void SetTitle(float __remain)
    {
        m_navBar.remain = __remain;
        // The balance is shown with two decimals in rich-text tags, e.g. 30 shows as 30.00.
        m_title.text = "您的邀请币：<size=70><color=#FF0000FF>" + string.Format("{0:N2}", __remain) + "</color></size>";
    }
    private void AnalysisCashJoinCase(DecodeJson __data)
    {
        DecodeJson _list = __data.get<DecodeJson>("list");
        // A single aggregated count as an int; no per-amount breakdown is read here.
        m_navBar.cashCount = _list.get<int>("count_id");
    }
    private void AnalysisMineData(DecodeJson __data)
    {
        DecodeJson _list = __data.get<DecodeJson>("list");
        // Without a user row the defaults stay (remain 0, isWechat false), so every amount fails
        // the balance check.
        if (_list.getCount() > 0)
        {
            DecodeJson _temp = _list.get<DecodeJson>(0);
            DecodeJson _tempg = _temp.get<DecodeJson>("_g");
            m_navBar.isVip = (_temp.get<string>("is_vip") == "Y");
            m_navBar.isWechat = _tempg.get<string>("type").Contains("weixin");
            // The balance comes from money_join, parsed with InvariantCulture so a dot decimal
            // works under any locale.
            SetTitle(float.Parse(_temp.get<string>("money_join"), System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    private JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["page"] = 0;
        _data["count"] = 1;
        _data["admin"] = true;
        _data["where"] = new JsonData();
        _data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if (__mix) return new JsonData()
        {
            ["server"] = "game_userListGet",
            ["data"] = _data
        };
        return _data;
    }
    private JsonData GetCashJoinAddJsonData(int __cost, bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_cashjoin";
        // Every request uses record id 1; only the cost changes with the tier.
        _data["id"] = 1;
        _data["dat"] = new JsonData();
        _data["dat"]["paytype"] = "A";
        _data["dat"]["cost"] = __cost;
        if (__mix) return new JsonData()
        {
            ["server"] = "game_masterShopNoteAdd",
            ["data"] = _data
        };
        return _data;
    }

    private JsonData GetCashJoinCase1JsonData(bool __mix = false)
    {
        DateTime _start = new DateTime(1970, 1, 1, 8, 0, 0);                //起始时间
        // Local time minus 1970-01-01 08:00 gives Unix seconds on a UTC+8 clock. Subtracting two
        // days of seconds sets the 48-hour window.
        int _unionTime = System.Convert.ToInt32((DateTime.Now - _start).TotalSeconds) - 86400 * 2;        //截止时间
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_cashjoin";
        _data["wheres"] = new JsonData();
        _data["wheres"].Add(new JsonData());
        _data["wheres"][0]["note"] = new JsonData();
        _data["wheres"][0]["note"]["n"] = "?";
        _data["wheres"][0]["note"]["w"] = new JsonData();
        _data["wheres"][0]["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _data["wheres"][0]["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
        // Counts this user's set 1 records in state A or B created after that cutoff.
        _data["wheres"][0]["note"]["w"]["temp_cashjoin_id"] = MainInit.BuildWhere(1, "1"); 
        _data["wheres"][0]["note"]["w"]["create_time"] = MainInit.BuildWhere(5, ">" + _unionTime);
        _data["caladdine"] = new JsonData();
        _data["caladdine"]["id"] = "count_id";
        if (__mix) return new JsonData()
        {
            ["server"] = "game_masterShopNoteFastGet",
            ["data"] = _data
        };
        return _data;
    }
    //---------临时-----------------
    private int GetMoney(int __index)
    {
        // Tier amounts: 0 → 15, 1 → 30, 2 → 50, 3 → 100; any other index gives 0.
        switch (__index)
        {
            case 0: return 15;
            case 1: return 30;
            case 2: return 50;
            case 3: return 100;
        }
        return 0;
    }

    /// <summary>
    /// Pairs each tier's button with its selected marker.
    /// </summary>
    [System.Serializable]
    public struct ButtonsStr
    {
        public Button target;
        public GameObject flag;
    }
    /// <summary>
    /// Inspector-set grid and tiers, plus hidden state filled by the load callback and read by
    /// SubmitCash.
    /// </summary>
    [System.Serializable]
    public struct NavBarStr
    {
        public GridLayoutGroup navGuid;
        public ButtonsStr[] buttons;
        [HideInInspector]
        public int cashCount;
        [HideInInspector]
        public bool isVip;
        [HideInInspector]
        public float width;
        [HideInInspector]
        public int flag;
        [HideInInspector]
        public bool isWechat;
        [HideInInspector]
        public float remain;
    }
}
