/*
 * Collects a cooperation form (contact, phone, WeChat, purpose) and checks each field in turn.
 * After the user confirms, it posts the form as a note record through the game_masterShopNoteAdd
 * service. The loading lock is set before the request and released in its callback, so
 * SenderMessage returns early while a submission is pending. A readable server reply shows a
 * success alert, and closing that alert pops this canvas.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class Business : MonoBehaviour
{
    public InputField m_linkman;
    public InputField m_phone;
    public InputField m_wechat;
    public InputField m_dowhat;
    public Button m_submit;
    //---------函数体-----------------
    private void Start()
    {
        m_submit.onClick.AddListener(SenderMessage);
    }

    private void Update()
    {
    }
    //---------自定义-----------------
    private void SenderMessage()
    {
        if (MainInit.IsLoading()) return;
        string _linkman = m_linkman.text;
        string _phone = m_phone.text;
        string _wechat = m_wechat.text;
        string _dowhat = m_dowhat.text;

        // Checks run in order and stop at the first failure with an alert, so only one message
        // shows at a time.
        if (_linkman == "") { MainInit.Alert("联系人不能为空"); return; }
        if (!MainInit.PhoneNumberCheck(_phone)) { MainInit.Alert("请填写有效手机号"); return; }
        if (_wechat == "") { MainInit.Alert("微信号不能为空"); return; }
        if (_dowhat == "") { MainInit.Alert("意向/目的不能为空"); return; }
        MainInit.MessageShow("是否确定提交合作资料？", (() => {
            JsonData _adddata = GetBussinessAddJsonData(_linkman, _phone, _wechat, _dowhat);
            MainInit.LockLoading(true, false);
            StartCoroutine(HttpLoad.DynPost(
                MainInit.GetPostUrl("game_masterShopNoteAdd"),
                MainInit.BuildPostData(_adddata),
                (__request => {
                    MainInit.UnlockLoading();
                    if (MainInit.GetVisibleJson(__request.downloadHandler.text) != null)
                    {
                        MainInit.Alert("提交完成，请等待平台与您联系", () => {
                            MainInit.PopCanvas();
                        });
                    }                                       
                })
            ));                     
            // The confirm dialog is hidden as soon as the request starts, not when the reply
            // arrives.
            MainInit.MessageHide();
        }));

    }
    
    /// <summary>
    /// With __mix the payload is wrapped as {server, data} for a batched call; here it is posted
    /// bare.
    /// </summary>
    private JsonData GetBussinessAddJsonData(string __linkman, string __phone, string __wechat, string __dowhat, bool __mix = false)
    {
        JsonData _data = new JsonData();
        _data["dbName"] = "temp_business";
        _data["id"] = 1;
        _data["dat"] = new JsonData();
        _data["dat"]["paytype"] = "A";
        _data["dat"]["linkman"] = __linkman;
        _data["dat"]["phone"] = __phone;
        _data["dat"]["wechat"] = __wechat;
        _data["dat"]["dowhat"] = __dowhat;
        if (__mix) return new JsonData()
        {
            ["server"] = "game_masterShopNoteAdd",
            ["data"] = _data
        };
        return _data;
    }

}
