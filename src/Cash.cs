/*
 * Shows the user's coin balance and a row of withdrawal tiers, and submits a withdrawal request
 * for the picked tier. Start sends five queries in one game_mixPost batch. The reply fills
 * m_navBar with the recent-withdrawal count, the invitee count, the balance, the account flags and
 * each tier's remaining quota. Tapping a tier marks it and stores its index in m_navBar.flag.
 * SubmitCash runs a chain of checks against that shared state, asks for confirmation and calls
 * DoCash, which posts the request and reloads the canvas on success. Update keeps the tier grid's
 * cell width fitted to the screen.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
public class Cash : MonoBehaviour
{
    public NavBarStr m_navBar;
    public Button m_look;
    public Button m_submit;
    public Text m_title;   
    //---------函数体-----------------
    private void Awake()
    {
        // width 0 never equals a real Screen.width, so the first Update sizes the grid; flag -1
        // means no tier is picked.
        m_navBar.width = 0;
        m_navBar.flag = -1;
        m_navBar.cashCount = 0;
        m_navBar.mvpCount = 0;
        m_navBar.remain = 0;
        m_navBar.level = 0;
    }

    private void Start()
    {
        //进入数据整理               
        JsonData _mixdata = new JsonData();
        _mixdata["serverDatas"] = new JsonData();
        // The order of these Add calls fixes each result's position in the reply's "datas" list,
        // which the callback reads by index: 0 and 1 are the two withdrawal-record queries, 2 the
        // user row, 3 the coin file, 4 the invitee sum.
        _mixdata["serverDatas"].Add(GetCashSetCase1JsonData(true));
        _mixdata["serverDatas"].Add(GetCashSetCase2JsonData(true));
        _mixdata["serverDatas"].Add(GetMineJsonData(true));
        _mixdata["serverDatas"].Add(GetCashCoinJsonData(true));
        _mixdata["serverDatas"].Add(GetUserCountJsonData(true));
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
                    // Reply index 0 carries the withdrawals in the last day and index 4 the
                    // invitee total.
                    AnalysisCashSetCase(_mixdatas.get<DecodeJson>(0), _mixdatas.get<DecodeJson>(4));
                    AnalysisMineData(_mixdatas.get<DecodeJson>(2));
                    // Index 3 holds the per-tier maximum list and index 1 the per-cost withdrawal
                    // counts.
                    AnalysisCashCoinData(_mixdatas.get<DecodeJson>(3), _mixdatas.get<DecodeJson>(1));                    
                }
            })));                                

        for (int i = 0; i < m_navBar.buttons.Length; ++i)
        {
            int _index = i;
            m_navBar.buttons[_index].target.onClick.AddListener(() => {
                // Only one tier marker is visible at a time: the previous one is hidden before the
                // new one is shown.
                if(m_navBar.flag != -1)m_navBar.buttons[m_navBar.flag].flag.SetActive(false);
                m_navBar.buttons[_index].flag.SetActive(true);
                m_navBar.flag = _index;                
            });
        }
        m_look.onClick.AddListener(() => {
            MainInit.PushCanvas("CashLook", "提现记录");            
        });
        m_submit.onClick.AddListener(SubmitCash);        
    }

    private void Update()
    {
        // Screen.width is stored only as a change marker; the cell width comes from the grid's own
        // rect. E.g. a 1080-wide rect with 240 reserved and constraintCount 4 gives cells (1080 -
        // 240) / 4 = 210 wide.
        if (m_navBar.width != Screen.width)
        {
            float _width = (m_navBar.navGuid.GetComponent<RectTransform>().rect.width - 240) / m_navBar.navGuid.constraintCount;
            m_navBar.width = Screen.width;
            m_navBar.navGuid.cellSize = new Vector2(_width, m_navBar.navGuid.cellSize.y);
        }
    }
    //---------自定义-----------------    
    private void DoCash(float __money)
    {
        // On a readable reply the whole canvas is reloaded, which reruns Start and refreshes the
        // balance and quotas.
        JsonData _cashsetadddata = GetCashSetAddJsonData(__money);
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(
            MainInit.GetPostUrl("game_masterShopNoteAdd"),
            MainInit.BuildPostData(_cashsetadddata),
            (__request => {
                MainInit.UnlockLoading();
                if(MainInit.GetVisibleJson(__request.downloadHandler.text) != null)
                {
                    MainInit.Alert("提交完成，请等待审核");
                    MainInit.ReloadCanvas();
                }
            })));        
    }
    private void SubmitCash()
    {
        if (MainInit.IsLoading()) return;
        // With no tier picked, flag is -1 and GetMoney returns 0. The "choose an amount" check
        // below then stops before any buttons[flag] lookup.
        float _money = GetMoney(m_navBar.flag);
        int _needCount = GetMvpCount(m_navBar.flag);
        // Any counted withdrawal in the last 24 hours blocks a new one.
        if (m_navBar.cashCount > 0) { MainInit.Alert("24小时内最多提现1次"); return; }
        if (_money == 0) { MainInit.Alert("请选择提现金额"); return; }
        if (m_navBar.remain - _money < 0) { MainInit.Alert("您的金币不足"); return; }
        if (!m_navBar.isNextDay) { MainInit.Alert("新注册用户须隔天才能提现"); return; }        
        // Tier 0 gets its own message when its quota is used up; other tiers reach the generic
        // sold-out check further down.
        if (m_navBar.flag == 0 && m_navBar.buttons[m_navBar.flag].count <= 0) { MainInit.Alert("您已经参与过该新人单次福利了"); return; }
        // Tiers above 0 need enough invitees; closing the alert switches to bottom tab 1.
        if (m_navBar.flag > 0 && m_navBar.mvpCount < _needCount)
        {
            MainInit.Alert("邀请" + _needCount + "名以上好友解锁该权限", () => {
                MainInit.SwitchTo(1);
            });
            return;
        }
        if (m_navBar.buttons[m_navBar.flag].count <= 0) { MainInit.Alert("该金额提现次数已售罄"); return; }
        if (!m_navBar.isWechat) { MainInit.Alert("使用非微信账户无法提现"); return; }
        MainInit.MessageShow("是否确定提现" + _money + "元？", (() => {
            DoCash(_money);
            MainInit.MessageHide();
        }));        
    }

    private void SetTitle(float __remain)
    {
        m_navBar.remain = __remain;
        // The balance is shown with two decimals inside rich-text size and color tags, e.g. 12.5
        // shows as 12.50.
        m_title.text = "您的金币：<size=70><color=#FF0000FF>" + string.Format("{0:N2}", __remain) + "</color></size>";
    }
    private void AnalysisCashSetCase(DecodeJson __data1, DecodeJson __data2)
    {        
        DecodeJson _list1 = __data1.get<DecodeJson>("list");
        DecodeJson _list2 = __data2.get<DecodeJson>("list");
        m_navBar.cashCount = _list1.get<int>("count_id");
        // _sum_id arrives as a string; non-numeric text makes int.Parse throw here.
        m_navBar.mvpCount = int.Parse(_list2.get<DecodeJson>(0).get<string>("_sum_id"));
    }
    private void AnalysisMineData(DecodeJson __data)
    {
        DecodeJson _list = __data.get<DecodeJson>("list");
        // With no user row the balance and flags keep their defaults (remain 0, isNextDay and
        // isWechat false), so SubmitCash refuses every amount at the balance check.
        if(_list.getCount() > 0)
        {
            DecodeJson _temp = _list.get<DecodeJson>(0);
            DecodeJson _tempg = _temp.get<DecodeJson>("_g");
            // InvariantCulture makes a dot-decimal value such as "12.50" parse the same under
            // every device locale.
            SetTitle(float.Parse(_temp.get<string>("money"), System.Globalization.CultureInfo.InvariantCulture));
            m_navBar.isVip = (_temp.get<string>("is_vip") == "Y");
            // True when today's local date, formatted yyyyMMdd, differs from the stored login_date
            // string.
            m_navBar.isNextDay = DateTime.Now.ToString("yyyyMMdd") != _temp.get<string>("login_date");
            // Only accounts whose "_g" type contains "weixin" pass the WeChat check in SubmitCash.
            m_navBar.isWechat = _tempg.get<string>("type").Contains("weixin");
            m_navBar.zfbEn = !_tempg.get<string>("zfb_userid").Equals("");            
            m_navBar.level = int.Parse(_temp.get<string>("vip_level"));                                   
        }
    }
    private void AnalysisCashCoinData(DecodeJson __data1, DecodeJson __data2)
    {
        // The file's "text" field is itself JSON, holding one maximum per tier as strings.
        DecodeJson _text = DecodeJson.begin(__data1.get<string>("text"));
        DecodeJson _list = __data2.get<DecodeJson>("list");
        if(_text != null)
        {
            for(int i = 0; i < _text.getCount(); ++i)
            {
                int _maxValue = int.Parse(_text.get<string>(i));
                int _count = _list.get<int>("count_id_" + GetMoney(i));
                // Remaining quota is the tier maximum minus past withdrawals of that amount, read
                // from "count_id_" plus the GetMoney value. Tier index i must line up with the
                // buttons array.
                m_navBar.buttons[i].count = _maxValue - _count;
            }            
        }
    }
    private JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["page"] = 0;
        _data["count"] = 1;
        _data["admin"] = true;
        _data["where"] = new JsonData();
        // Fetches only the current user's own row: one record from page 0.
        _data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if (__mix) return new JsonData()
        {
            ["server"] = "game_userListGet",
            ["data"] = _data
        };
        return _data;
    }
    private JsonData GetMineEditJsonData(string __zfbUserId, bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["dbName"] = "guid";
        _data["where"] = new JsonData();
        _data["where"]["id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _data["dat"] = new JsonData();
        _data["dat"]["zfb_userid"] = __zfbUserId;
        if (__mix) return new JsonData()
        {
            ["server"] = "game_userEdit",
            ["data"] = _data
        };
        return _data;
    }
    private JsonData GetCashSetAddJsonData(float __cost, bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_cashset";
        // The record id follows the picked tier through GetSetID: tier 0 uses 1, every other tier
        // 3.
        _data["id"] = GetSetID(m_navBar.flag);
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
    private JsonData GetUserCountJsonData(bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["where"] = new JsonData();
        // Sums over users whose parent is the current user; the total comes back as _sum_id.
        _data["where"]["parent_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _data["page"] = 0;
        _data["select"] = new JsonData();
        _data["select"]["guid_id"] = MainInit.BuildSelect(2, "_sum_id");
        if (__mix) return new JsonData()
        {
            ["server"] = "game_userListGet",
            ["data"] = _data
        };
        return _data;
    }
    private JsonData GetCashSetCase1JsonData(bool __mix = false)
    {
        // Subtracting 1970-01-01 08:00 from local time gives Unix seconds when the device clock is
        // on UTC+8. Taking off 86400 sets the cutoff one day back.
        DateTime _start = new DateTime(1970, 1, 1, 8, 0, 0);                //起始时间
        int _unionTime = System.Convert.ToInt32((DateTime.Now - _start).TotalSeconds) - 86400;        //截止时间
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_cashset";
        _data["wheres"] = new JsonData();
        _data["wheres"].Add(new JsonData());
        _data["wheres"][0]["note"] = new JsonData();
        _data["wheres"][0]["note"]["n"] = "?";
        _data["wheres"][0]["note"]["w"] = new JsonData();
        _data["wheres"][0]["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _data["wheres"][0]["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
        // Counts this user's records of sets 1 to 4 in state A or B created after the cutoff.
        _data["wheres"][0]["note"]["w"]["temp_cashset_id"] = MainInit.BuildWhere(3, "[1,2,3,4]"); //只取1-4区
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
    private JsonData GetCashSetCase2JsonData(bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_cashset";
        _data["wheres"] = new JsonData();
        _data["wheres"].Add(new JsonData());
        _data["wheres"][0]["note"] = new JsonData();
        _data["wheres"][0]["note"]["n"] = "?";
        _data["wheres"][0]["note"]["w"] = new JsonData();
        _data["wheres"][0]["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _data["wheres"][0]["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
        // Restricted to set 3 and grouped by cost, so each amount gets its own count, which
        // AnalysisCashCoinData reads per tier.
        _data["wheres"][0]["note"]["w"]["temp_cashset_id"] = MainInit.BuildWhere(1, "3");
        _data["calsgroup"] = "cost";
        _data["caladdine"] = new JsonData();
        _data["caladdine"]["id"] = "count_id";
        if (__mix) return new JsonData()
        {
            ["server"] = "game_masterShopNoteFastGet",
            ["data"] = _data
        };
        return _data;
    }
    private JsonData GetCashCoinJsonData(bool __mix = false)
    {
        JsonData _data = new JsonData();
        // The path is relative, one directory above the web temp file location MainInit returns.
        _data["path"] = "../" + MainInit.GetWebTempFile("coin_max_value.chao");
        if (__mix) return new JsonData()
        {
            ["server"] = "game_fileGet",
            ["data"] = _data
        };
        return _data;
    }
    //---------临时-----------------
    private float GetMoney(int __index)
    {
        // Tier amounts: 0 → 0.5, 1 → 50, 2 → 100, 3 → 200; any other index, including -1, gives 0.
        switch (__index)
        {
            case 0: return 0.5f;
            case 1: return 50;
            case 2: return 100;
            case 3: return 200;
        }
        return 0;
    }
    private int GetSetID(int __index)
    {
        if (__index == 0) return 1;
        else return 3;
    }
    private int GetMvpCount(int __index)
    {
        // Returns the invitees needed for a tier, capped at the next threshold the user has not
        // reached. E.g. tier 3 with 15 invitees: 15 < 30 asks tier 2, and 15 ≥ 10 returns 30. With
        // 5 invitees tier 3 resolves to 10; with 35 it returns 60.
        switch (__index)
        {
            case 1: return 10;
            case 2: return m_navBar.mvpCount < 10 ? GetMvpCount(1) : 30;
            case 3: return m_navBar.mvpCount < 30 ? GetMvpCount(2) : 60;            
        }
        return 0;
    }
    
    /// <summary>
    /// Per tier: the button, its selected marker, a detail object, and the remaining quota filled
    /// from the server reply.
    /// </summary>
    [System.Serializable]
    public struct ButtonsStr
    {
        public Button target;
        public GameObject flag;
        public GameObject detail;
        [HideInInspector]
        public int count;
    }
    /// <summary>
    /// Inspector-set grid and tiers, plus hidden runtime state shared by the load callback and
    /// SubmitCash.
    /// </summary>
    [System.Serializable]
    public struct NavBarStr
    {
        public GridLayoutGroup navGuid;
        public ButtonsStr[] buttons;
        [HideInInspector]
        public float width;
        [HideInInspector]
        public int flag;
        [HideInInspector]
        public int cashCount;
        [HideInInspector]
        public int mvpCount;
        [HideInInspector]
        public bool isVip;
        [HideInInspector]
        public bool isWechat;
        [HideInInspector]
        public bool isNextDay;
        [HideInInspector]
        public bool zfbEn;
        [HideInInspector]
        public float remain;
        [HideInInspector]
        public int level;
    }
}
