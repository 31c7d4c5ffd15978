/*
 * Loads five server queries batched into a single post on Start, then fills the reward text, coin
 * balance and user count from the reply, which comes back in the same order. A QR code of a page
 * link that carries the user's own id as parentId is drawn into the sender bar. On Android, the
 * save path composites that code onto the poster image and writes a JPEG, and the share paths call
 * static Java methods on the UI thread. A one-second polling coroutine then reports the share
 * result. Update watches the screen width, rescales the header, and defers the panel relayout to
 * the end of the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using ZXing;
using ZXing.QrCode;

public class Children : MonoBehaviour
{
    public ToolsEx m_tools;
    /// <summary>
    /// Header whose height follows its width; see ChildrenTopStr and Update.
    /// </summary>
    public ChildrenTopStr m_childrenTop;
    public DetailStr m_detail;
    public Button m_sender;
    public BoxStr m_box;
    public ButtonsStr m_buttons;
    public SenderBarStr m_senderBar;
    /// <summary>
    /// Thumbnail sent with both share calls; it must be a readable Texture2D.
    /// </summary>
    public UnityEngine.Texture m_icon;

    [Serializable]
    public struct ChildrenTopStr
    {
        public RectTransform transform;
        /// <summary>
        /// Height-to-width ratio of the header image, e.g. a rect width of 720 and imageRat 0.5
        /// give a height of 360.
        /// </summary>
        public float imageRat;
        /// <summary>
        /// Last Screen.width handled by Update; kept out of the inspector because it is runtime
        /// state only.
        /// </summary>
        [HideInInspector]
        public float width;
    }
    [Serializable]
    public struct DetailStr
    {
        public ToolsEx tools;
        public Text value1;
        public Text value2;
        public Text value3;
        public Text value4;
    }
    [Serializable]
    public struct BoxStr
    {
        public Text money;
        public Text sum;
    }
    [Serializable]
    public struct ButtonsStr
    {
        public Button linker;
        public Button vip;
    }
    [Serializable]
    public struct SenderBarStr
    {
        /// <summary>
        /// Poster whose texture is the background that SaveImage draws the QR code onto.
        /// </summary>
        public RawImage image;
        /// <summary>
        /// Holds the QR texture built by LoadCode; its anchors also decide where the code is
        /// stamped on the saved picture.
        /// </summary>
        public RawImage code;
        public Button save;
        public Button share;
    }

    void Awake()
    {
        // Zero never equals a real Screen.width, so the first Update always sizes the header.
        m_childrenTop.width = 0;
    }
    void Start()
    {
        JsonData t_childrenData = new JsonData();

        // The order of these five entries is the order of the "datas" array in the reply, and the
        // callback reads indices 0 to 4 in that same order; reordering one side alone mixes up the
        // data.
        t_childrenData["serverDatas"] = new JsonData();
        t_childrenData["serverDatas"].Add(GetMaskJsonData(true));
        t_childrenData["serverDatas"].Add(GetMineJsonData(true));
        t_childrenData["serverDatas"].Add(GetUserCountJsonData(true));
        t_childrenData["serverDatas"].Add(GetCensus2CaseJsonData(true));
        t_childrenData["serverDatas"].Add(GetCensus3CaseJsonData(true));

        // The loading lock taken here is released first thing in the response callback, before the
        // reply is parsed.
        MainInit.LockLoading(true);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(t_childrenData), (UnityWebRequest __request) =>
        {
            MainInit.UnlockLoading();

            DecodeJson t_visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);

            // When GetVisibleJson gives null, nothing is filled and the texts keep their scene
            // values.
            if (t_visibleJson != null)
            {
                DecodeJson t_datasJson = t_visibleJson.get<DecodeJson>("datas");
                AnalysisBoxDataAndUserListData(
                    t_datasJson.get<DecodeJson>(0),
                    t_datasJson.get<DecodeJson>(1),
                    t_datasJson.get<DecodeJson>(2),
                    t_datasJson.get<DecodeJson>(3),
                    t_datasJson.get<DecodeJson>(4)
                    );
            }
        }));
        m_sender.onClick.AddListener(() =>
        {
            MainInit.PushCanvas("ChildrenHelp", "推广攻略");
        });
        m_buttons.vip.onClick.AddListener(() =>
        {
            MainInit.SwitchTo(3);
        });
        // The link share and the image share both report through ShareWebWaitForResult.
        m_buttons.linker.onClick.AddListener(ShareWeb);
        m_senderBar.save.onClick.AddListener(() =>
        {
            SaveImage(delegate (string __path, byte[] __data)
            {
                MainInit.Alert("图片已保存至" + __path);
            });
        });
        m_senderBar.share.onClick.AddListener(ShareImage);
        
        // Built once at start, so the QR texture exists before any save or share needs it.
        LoadCode();
    }

    void Update()
    {
        // Runs only when the width changed since the last handled frame, so rotation or a window
        // resize reapplies the ratio once.
        if (m_childrenTop.width != Screen.width)
        {
            float t_height = m_childrenTop.transform.rect.width * m_childrenTop.imageRat;
            m_childrenTop.transform.sizeDelta = new Vector2(m_childrenTop.transform.sizeDelta.x, t_height);
            
            m_childrenTop.width = Screen.width;

            // The text panels are relaid after the header change; AnalysisBoxDataAndUserListData
            // starts the same coroutine after it changes the text.
            StartCoroutine(Resize());
        }
    }

	IEnumerator Resize()
	{
        // Waits until the end of the frame, so the size and text changes made this frame are in
        // place before AutoHeight runs.
        yield return new WaitForEndOfFrame();

        m_detail.tools.AutoHeight();
        m_tools.AutoHeight();
	}

    /// <summary>
    /// Polls the Java class's static ComdKey once per second. Any value other than "Wait" counts as
    /// finished. Starting at 30, the calls count down to 0, and the call with 0 reports a timeout
    /// whatever it reads, so the wait lasts about 31 seconds.
    /// </summary>
    IEnumerator ShareWebWaitForResult(int __tryCount)
    {
        yield return new WaitForSeconds(1f);

        string t_comdKey = "Wait";

        using (AndroidJavaClass t_jC = new AndroidJavaClass("com.ixtevia.jijibang.wxapi.WXEntryActivity"))
        {
            t_comdKey = t_jC.GetStatic<string>("ComdKey");
        }

        if (__tryCount > 0)
        {
            if(t_comdKey.Equals("Wait"))
            {
                // Each retry is a new coroutine with one less try, rather than a loop inside this
                // one.
                StartCoroutine(ShareWebWaitForResult(__tryCount - 1));
            }
            else
            {
                MainInit.Alert("分享完成");
            }
        }
        else
        {
            MainInit.Alert("分享超时，请重新再试");
        }
    }

    /// <summary>
    /// Does nothing off Android. The link is the same one encoded in the QR code by LoadCode.
    /// </summary>
    void ShareWeb()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // m_icon must be a Texture2D with read access, because EncodeToPNG reads its pixels.
            // Engine calls such as this one and StartCoroutine stay on the Unity thread.
            Texture2D t_img = m_icon as Texture2D;
            byte[] t_thumb = t_img.EncodeToPNG();

            using (AndroidJavaClass t_jC = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // The Java call is posted to the Android activity's UI thread; the thumbnail bytes
                // are encoded beforehand and captured by the closure.
                t_jC.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    using (AndroidJavaClass t_jC2 = new AndroidJavaClass("com.ixtevia.jijibang.wxapi.WXEntryActivity"))
                    {
                        t_jC2.CallStatic("WechatShareWeb",
                            MainInit.GetAutoPageUrl("index&parentId=" + MainInit.GetMyGuidID()),
                            "给附近的人发传单广告",
                            "给附近的人发广告，还能抢红包赚零花，公司营销、商家推广、互联网产品广告、微商吸粉...",
                            t_thumb,
                            0);
                    }
                }));

                // Polling starts right after the post and does not wait for the Java call to
                // begin.
                StartCoroutine(ShareWebWaitForResult(30));
            }
        }
    }

    /// <summary>
    /// Saves the composed picture first, then shares the saved file's path and its JPEG bytes along
    /// with the icon thumbnail.
    /// </summary>
    void ShareImage()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            SaveImage(delegate (string __path, byte[] __data)
            {
                Texture2D t_img = m_icon as Texture2D;
                byte[] t_thumb = t_img.EncodeToPNG();

                using (AndroidJavaClass t_jC = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    t_jC.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        using (AndroidJavaClass t_jC2 = new AndroidJavaClass("com.ixtevia.jijibang.wxapi.WXEntryActivity"))
                        {
                            t_jC2.CallStatic("WechatShareImage", __path, __data, t_thumb, 0);
                        }
                    }));

                    StartCoroutine(ShareWebWaitForResult(30));
                }
            });
        }
    }

    void LoadCode()
    {
        //实例化条形码绘制工具类   
        BarcodeWriter barcodeWriter = new BarcodeWriter();

        //设置条形码绘制的选项（高、宽、空余边际、字符编码）  
        barcodeWriter.Options = new ZXing.Common.EncodingOptions();
        // Width and height must stay at 256 to match the Texture2D below, because SetPixels32
        // needs exactly 256 × 256 = 65536 colours.
        barcodeWriter.Options.Height = 256;
        barcodeWriter.Options.Width = 256;
        // With no margin, the code fills the texture edge to edge.
        barcodeWriter.Options.Margin = 0;
        barcodeWriter.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
        barcodeWriter.Format = BarcodeFormat.QR_CODE;

        //绘制出一个Color32类型的二维数组（像素数组），简单的将该数组按照一定的顺序排列就可以得到一个二维码，也就是一个二维的像素图；  
        Color32[] color32 = barcodeWriter.Write(MainInit.GetAutoPageUrl("index&parentId=" + MainInit.GetMyGuidID()));

        //实例化二维码图片Texture2D  
        Texture2D texture = new Texture2D(256, 256);

        //向二维码图片填充像素；  
        texture.SetPixels32(color32);

        //将像素应用到图片上；  
        texture.Apply();

        m_senderBar.code.texture = texture;
    }

    /// <summary>
    /// Only on Android: composes the poster with the QR code, writes a JPEG to the camera folder,
    /// then calls __cb with the file path and bytes; on other platforms __cb is never called.
    /// </summary>
    void SaveImage(Action<string, byte[]> __cb)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Scaled to its own size to give a texture to draw on; it is destroyed once its JPEG
            // bytes exist.
            Texture2D t_print = MainInit.ScaleTexture((Texture2D)m_senderBar.image.texture, m_senderBar.image.texture.width, m_senderBar.image.texture.height);

            RectTransform t_codeTransform = m_senderBar.code.GetComponent<RectTransform>();
            // Anchor fractions of the code image become pixel rectangles on the print. For
            // example, anchors 0.6 to 0.9 on a 1000-pixel width give X = 600 and W = 900 − 600 =
            // 300. Both textures count Y from the bottom, like the anchors.
            int t_codeX = (int)Math.Ceiling(t_codeTransform.anchorMin.x * t_print.width);
            int t_codeW = (int)Math.Ceiling(t_codeTransform.anchorMax.x * t_print.width) - t_codeX;
            int t_codeY = (int)Math.Ceiling(t_codeTransform.anchorMin.y * t_print.height);
            int t_codeH = (int)Math.Ceiling(t_codeTransform.anchorMax.y * t_print.height) - t_codeY;

            // The code is rescaled to that rectangle so that SetPixels gets exactly W × H colours.
            Texture2D t_codeScaled = MainInit.ScaleTexture((Texture2D)m_senderBar.code.texture, t_codeW, t_codeH);
            
            t_print.SetPixels(t_codeX, t_codeY, t_codeW, t_codeH, t_codeScaled.GetPixels());
            t_print.Apply();
            // The temporary scaled code texture is released as soon as its pixels are copied.
            Destroy(t_codeScaled);

            string t_dir = "/sdcard/DCIM/Camera";

            //  创建文件夹
            if (!Directory.Exists(t_dir))
            {//  如果文件夹不存在，则创建
                Directory.CreateDirectory(t_dir);
            }

            byte[] t_bytes = t_print.EncodeToJPG();
            Destroy(t_print);
            // Whole seconds since 1970 computed from local time name the file, e.g.
            // IMG_JJB_1700000000.jpg.
            TimeSpan t_ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string t_fileName = "IMG_" + "JJB_" + Convert.ToInt64(t_ts.TotalSeconds).ToString();
            string t_file = t_dir + "/" + t_fileName + ".jpg";

            File.WriteAllBytes(t_file, t_bytes);

            // The written path goes to MainInit.UpdatePicture before the callback runs.
            MainInit.UpdatePicture(t_file);

            __cb.Invoke(t_file, t_bytes);
        }
    }

    void SetDetailText(string __x1, string __x2, string __x3, string __x4, string __x5, string __x6, int __joinCount, bool __isVip)
    {
        // Parsed with the invariant culture, so "0.05" reads with a dot on any device locale, then
        // ×100 gives 5 for the percent text.
        float t_x5 = float.Parse(__x5, System.Globalization.CultureInfo.InvariantCulture) * 100;
        float t_x6 = float.Parse(__x6, System.Globalization.CultureInfo.InvariantCulture) * 100;

        m_detail.value1.text = "每邀请1名好友进入平台，可增加" + __x1 + "个抢红包名额奖励。";
        // The reward amount is __x3 for VIP users and __x4 otherwise. The bracket shows progress,
        // e.g. __joinCount 3 and __x2 "10" give "(3/10)".
        m_detail.value2.text = "每邀请" + __x2 + "名好友进入平台，可获得" + (__isVip ? __x3 : __x4) + "邀请币奖励(" + __joinCount.ToString() + "/" + __x2 + ")。";
        m_detail.value3.text = "邀请的好友充值任务币，可获得充值金额" + t_x5.ToString() + "%邀请币奖励。";
        m_detail.value4.text = "可获得好友抢红包收入金额的" + t_x6.ToString() + "%邀请币奖励。";
    }
    void SetMoney(float __money, float __moneyTask)
    {
        // N2 gives two decimals with group separators, e.g. 1234.5 shows as 1,234.50 in an en-US
        // culture.
        m_box.money.text = string.Format("{0:N2}", __money) + "邀请币";
    }
    void SetSum(string __sum)
    {
        m_box.sum.text = __sum + "人";
    }
    /// <summary>
    /// Takes the first row of the user and count lists and the first six rows of the settings list
    /// by position. The six-row count requested in GetMaskJsonData matches indices 0 to 5 here.
    /// </summary>
    void AnalysisBoxDataAndUserListData(DecodeJson __maskData, DecodeJson __mineData, DecodeJson __userData, DecodeJson __census2Data, DecodeJson __census3Data)
    {
        DecodeJson t_mines = __mineData.get<DecodeJson>("list");
        DecodeJson t_users = __userData.get<DecodeJson>("list");
        DecodeJson t_masks = __maskData.get<DecodeJson>("list");
        DecodeJson t_census2s = __census2Data.get<DecodeJson>("list");
        DecodeJson t_census3s = __census3Data.get<DecodeJson>("list");
        
        DecodeJson t_myData = t_mines.get<DecodeJson>(0);
        DecodeJson t_userData = t_users.get<DecodeJson>(0);
        DecodeJson t_mask1 = t_masks.get<DecodeJson>(0);
        DecodeJson t_mask2 = t_masks.get<DecodeJson>(1);
        DecodeJson t_mask3 = t_masks.get<DecodeJson>(2);
        DecodeJson t_mask4 = t_masks.get<DecodeJson>(3);
        DecodeJson t_mask5 = t_masks.get<DecodeJson>(4);
        DecodeJson t_mask6 = t_masks.get<DecodeJson>(5);

        // Any value other than exactly "Y", including a missing one, counts as not VIP.
        bool t_isVIP = t_myData.get<string>("is_vip") == "Y";

        // The "cost_sum" read here is the name that the "calculate" entry of each census request
        // gives the summed cost.
        SetMoney(t_census2s.get<float>("cost_sum"), t_census3s.get<float>("cost_sum"));
        // "_sum_id" is the column named by BuildSelect in GetUserCountJsonData.
        SetSum(t_userData.get<string>("_sum_id"));

        // The settings rows are passed out of order: row 2 is __x1, row 0 is __x2, row 5 is __x3,
        // row 1 is __x4, row 3 is __x5 and row 4 is __x6.
        SetDetailText(
            t_mask3.get<string>("arg_1"),
            t_mask1.get<string>("arg_1"),
            t_mask6.get<string>("arg_1"),
            t_mask2.get<string>("arg_1"),
            t_mask4.get<string>("arg_1"),
            t_mask5.get<string>("arg_1"),
            int.Parse(t_myData.get<string>("join_count")),
            t_isVIP);

        StartCoroutine(Resize());
    }
    /// <summary>
    /// With __mix true, each request builder wraps its payload as {server, data} for the batched
    /// post; with false it returns the bare payload.
    /// </summary>
    JsonData GetUserCountJsonData(bool __mix = false)
    {
        JsonData t_tran = new JsonData();

        t_tran["where"] = new JsonData();
        // Rows whose parent_guid_id is the user's own id are the ones counted.
        t_tran["where"]["parent_guid_id"] = MainInit.BuildWhere<int>(1, MainInit.GetMyGuidID());
        t_tran["page"] = 0;
        t_tran["select"] = new JsonData();
        t_tran["select"]["guid_id"] = MainInit.BuildSelect(2, "_sum_id");

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_userListGet", ["data"] = t_tran };
        }
        else
        {
            return t_tran;
        }
    }
    JsonData GetMaskJsonData(bool __mix = false)
    {
        JsonData t_tran = new JsonData();

        t_tran["page"] = 0;
        // Six rows are requested to match the six ids listed below.
        t_tran["count"] = 6;
        t_tran["where"] = new JsonData();
        t_tran["where"]["id"] = MainInit.BuildWhere(3, "[1,2,3,7,8,9]");
        t_tran["dbName"] = "temp_mast";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopListGet", ["data"] = t_tran };
        }
        else
        {
            return t_tran;
        }
    }
    /// <summary>
    /// Identical to GetCensus3CaseJsonData except for the temp_census_id value, "2" here and "3"
    /// there.
    /// </summary>
    JsonData GetCensus2CaseJsonData(bool __mix = false)
    {
        JsonData t_tran = new JsonData();

        t_tran["dbName"] = "temp_census";
        t_tran["wheres"] = new JsonData();

        JsonData t_census = new JsonData();

        t_census["note"] = new JsonData();
        t_census["note"]["n"] = "?";
        t_census["note"]["w"] = new JsonData();
        t_census["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        t_census["note"]["w"]["temp_census_id"] = MainInit.BuildWhere(1, "2");

        t_tran["wheres"].Add(t_census);
        t_tran["calculate"] = new JsonData();
        t_tran["calculate"]["cost"] = "cost_sum";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopNoteFastGet", ["data"] = t_tran };
        }
        else
        {
            return t_tran;
        }
    }
    JsonData GetCensus3CaseJsonData(bool __mix = false)
    {
        JsonData t_tran = new JsonData();

        t_tran["dbName"] = "temp_census";
        t_tran["wheres"] = new JsonData();

        JsonData t_census = new JsonData();

        t_census["note"] = new JsonData();
        t_census["note"]["n"] = "?";
        t_census["note"]["w"] = new JsonData();
        t_census["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        t_census["note"]["w"]["temp_census_id"] = MainInit.BuildWhere(1, "3");

        t_tran["wheres"].Add(t_census);
        t_tran["calculate"] = new JsonData();
        t_tran["calculate"]["cost"] = "cost_sum";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopNoteFastGet", ["data"] = t_tran };
        }
        else
        {
            return t_tran;
        }
    }
    JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData t_tran = new JsonData();

        t_tran["page"] = 0;
        // Only the user's own row is needed, and AnalysisBoxDataAndUserListData reads it from
        // index 0.
        t_tran["count"] = 1;
        t_tran["admin"] = true;
        t_tran["where"] = new JsonData();
        t_tran["where"]["guid_id"] = MainInit.BuildWhere<int>(1, MainInit.GetMyGuidID());

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_userListGet", ["data"] = t_tran };
        }
        else
        {
            return t_tran;
        }
    }
}
