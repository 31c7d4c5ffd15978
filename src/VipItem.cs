/*
 * Fills one list row's texts and loads its head picture through HttpLoad's cached image download.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipItem : MonoBehaviour
{
    public Text m_name;
    public Text m_count;
    public Text m_money;
    public RawImage m_head;

    void Start()
    {

    }

    void Update()
    {

    }


    public void SetName(string __name)
    {
        m_name.text = MainInit.FixString(__name, 8);
    }

    public void SetCount(string __count)
    {
        m_count.text = __count;
    }

    public void SetMoney(float __money)
    {
        // N2 gives digit grouping and two decimals in the current culture; for example, 1234.5
        // shows as 1,234.50 under English formatting.
        m_money.text = string.Format("{0:N2}", __money);
    }

    public void SetPic(string __guidID)
    {
        // The texture is set only when the download succeeds or the cache already holds it.
        StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), delegate (Texture __texture) {
            m_head.texture = __texture;
        }));
    }
}
