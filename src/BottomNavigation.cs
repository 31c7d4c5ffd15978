/*
 * Drives a tab bar at the bottom of the screen. Start wires each menu button to SwitchTo, and half
 * a second later a coroutine opens tab 2. SwitchTo gives the previous tab its "Off" look and the
 * new tab its "On" look, and remembers the new index in m_preIndex. It then shows the map only for
 * tab 2 and asks MainInit to load the tab's canvas.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BottomNavigation : MonoBehaviour
{
    public GameObject m_target;
    public GuideMenuStr[] m_guideMenus;
    private int m_preIndex;
    //---------函数体-----------------
    private void Awake()
    {
        // -1 means no tab is selected yet, so the first SwitchTo has nothing to turn off.
        m_preIndex = -1;           
    }

    private void Start()
    {
        StartCoroutine(FirstIn());        
        for (int i = 0; i < m_guideMenus.Length; ++i)
        {
            // The lambda needs its own copy of i; capturing the for-loop variable itself would
            // make every button see its final value.
            int _index = i;
            m_guideMenus[i].button.onClick.AddListener(() => { SwitchTo(_index); });
        }        
    }

    private void Update()
    {        
    }
    //---------自定义-----------------
    public void SwitchTo(int __index)
    {
        // Only indices 0 to 4 that differ from the current tab are acted on, so tapping the open
        // tab again does not reload its canvas.
        if(__index >= 0 && __index < 5 && __index != m_preIndex)
        {            
            if(m_preIndex != -1)ChangeGuidHouseMenu(m_preIndex, "Off");            
            ChangeGuidHouseMenu(__index, "On");            
            m_preIndex = __index;

            //地图操作                        
            MainInit.SetMapActive(__index == 2);            
            MainInit.LoadCanvas(m_guideMenus[__index].modName);                                  
        }
    }

    public void Show()
    {
        m_target.SetActive(true);
    }

    public void Hide()
    {
        m_target.SetActive(false);
    }

    private IEnumerator FirstIn()
    {
        yield return new WaitForSeconds(0.5f);
        SwitchTo(2);                       
    }

    private void ChangeGuidHouseMenu(int __index, string __type)
    {
        // The resource name is one-based, e.g. index 2 with "On" loads "GuideHouse/3On".
        string _image = "GuideHouse/" + (__index + 1) + __type;
        //变换图标
        m_guideMenus[__index].image.texture = Resources.Load<Texture>(_image);
        //变换文本
        if(__index != 2)
        {
            // Tab 2 keeps its own tint; every other tab turns grey when off and takes the main
            // color when on.
            m_guideMenus[__index].value.color = __type == "Off" ? new Color(0.5f, 0.5f, 0.5f, 1f) : MainInit.GetMainColor();
            m_guideMenus[__index].image.color = __type == "Off" ? new Color(0.5f, 0.5f, 0.5f, 1f) : MainInit.GetMainColor();            
        }
        
    }

    [System.Serializable]
    public struct GuideMenuStr
    {
        public RawImage image;
        public Text value;
        public Button button;
        public string modName;
    }

}
