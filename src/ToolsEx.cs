/*
 * Two layout helpers for this object's RectTransform. While following is on, Update keeps its y at
 * a target's y minus the target's height and a gap. AutoHeight sizes it to a base height plus the
 * heights of its active children.
 */
using UnityEngine;

public class ToolsEx : MonoBehaviour
{
//-struct
	[System.Serializable]
	public struct KeeyBottomStr
	{
		public bool auto;
		public RectTransform target;
	    public float faraway;

	    [HideInInspector]
	    public float prefar;
	}

	[System.Serializable]
	public struct AutoHeightStr
	{
		public float baseHeight;
	}

	public KeeyBottomStr m_keeybottom;
	public AutoHeightStr m_autoHeight;

	void Awake()
	{
		m_keeybottom.prefar = 0;
	}

	void Start()
	{
		
	}

	void Update()
	{
		if(m_keeybottom.target && m_keeybottom.auto)
		{
			// Example: target y -100, height 200 and gap 10 give -310.
			var _faraway = m_keeybottom.target.anchoredPosition.y - m_keeybottom.target.rect.height - m_keeybottom.faraway;
            // The value is written only when it changes. prefar starts at 0, so a first value of
            // exactly 0 is not applied.
            if(_faraway != m_keeybottom.prefar)
            {
				var _targettf = this.GetComponent<RectTransform>();
                _targettf.anchoredPosition = new Vector2(_targettf.anchoredPosition.x, _faraway);
                m_keeybottom.prefar = _faraway;
            }
		}
		
	}



	public void AutoHeight()
	{
		var _tf = this.GetComponent<RectTransform>();

		var _height = m_autoHeight.baseHeight;
		for(var i = 0; i < _tf.childCount; i ++)
		{
			var _clidren = _tf.GetChild(i);
			// Inactive children are skipped. For example, base 20 with active children of 100 and
			// 50 and an inactive one of 30 gives 170.
			if(_clidren.gameObject.activeSelf)
			{
				var _childtf = _clidren.GetComponent<RectTransform>();
				_height += _childtf.rect.height;
			}
		}

		_tf.sizeDelta = new Vector2(_tf.sizeDelta.x, _height);
	}

	public void SetBaseHeight(float __height = 0)
	{
		m_autoHeight.baseHeight = __height;
	}

	public float GetBaseHeight()
	{
		return m_autoHeight.baseHeight;
	}

	public void SetFaraway(float __faraway = 0)
	{
		m_keeybottom.faraway = __faraway;
	}

	/// <summary>
	/// Returns the current gap without changing it.
	/// </summary>
	public float SetFaraway()
	{
		return m_keeybottom.faraway;
	}

	/// <summary>
	/// Turns following the given target at the given distance on or off.
	/// </summary>
	public void SetKeeyBottom(bool __auto = false, RectTransform __target = null, float __faraway = 0)
	{
		// Called with no arguments, this stops following, clears the target and sets the gap to 0.
		m_keeybottom.target = __target;
		m_keeybottom.faraway = __faraway;
		m_keeybottom.auto = __auto;
	}
}
