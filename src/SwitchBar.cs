/*
 * A looping page carousel on a ScrollRect. Page i rests at content x = -width * (i + 1), with a
 * spare page slot at each end for wrap-around. Update's idle branch waits m_lastTime frames on a
 * page, then glides the content by m_step per frame until it crosses a page boundary, and LockPage
 * snaps to the neighbour. Releasing a touch picks the nearest page slot and glides there the same
 * way, buttons and LockPage jump to a page directly, and a quick tap reports the current page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SwitchBar : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public ScrollRect m_scrollRect;
	public float m_step;
	public int m_count;
	public int m_lastTime;
	public Button m_left;
	public Button m_right;

	public Transform m_points;

	int m_touchType; //1: down, 2: up, 0: other
	/// <summary>
	/// Frames left before gliding; a negative value means gliding.
	/// </summary>
	int m_timer;
	/// <summary>
	/// Current page, wrapped by VisiblePage; -1 until the first LockPage.
	/// </summary>
	int m_target;	

	/// <summary>
	/// When true, the glide moves by -m_step instead of m_step.
	/// </summary>
	bool m_xControl;

	Color m_pointColor;

	bool m_clickEn;
	Coroutine m_clearClick;
	System.Action<int> m_action;

	//* touch			touch on anywhere of scrollrect, begin update 
	//* up			touch up with offset ===> skip page
	//							  without ===> self

	void Awake()
	{
		m_target = -1;
		m_timer = 0;
		m_xControl = false;
	}

	void Start()
	{
		m_touchType = 0;

		m_left.onClick.AddListener(GotoPrevPage);
		m_right.onClick.AddListener(GotoNextPage);
	}


	void Update()
	{
		if(m_touchType == 0)
		{
			if(m_timer < 0)
			{
				var m_nowPos = m_scrollRect.content.anchoredPosition;
				var _viewport = m_scrollRect.viewport.rect;
				m_nowPos.x += m_xControl ? -m_step : m_step;
				// Moving one full page past the locked slot in either direction snaps to that
				// neighbour.
				if(m_nowPos.x < -_viewport.width * (m_target + 2))
				{
					LockPage(m_target + 1);
				}
				else if(m_nowPos.x > -_viewport.width * m_target)
				{
					LockPage(m_target - 1);
				}
				else
				{
					m_scrollRect.content.anchoredPosition = m_nowPos;
				}
			}

			// Keeps counting down while gliding; LockPage resets it.
			m_timer --;
		}
		else if(m_touchType == 2)
		{
			var m_nowPos = m_scrollRect.content.anchoredPosition;
			var _viewport = m_scrollRect.viewport.rect;
			var _absX = System.Math.Abs(m_nowPos.x);
			var _pageCount = (int)System.Math.Floor(_absX / _viewport.width);
			var _pageX = _viewport.width * _pageCount;

			// A remainder over half a page means the next slot is nearer. Example with width 100
			// and m_step -5: a release at x -170 gives page count 1 and remainder 70, so the
			// target is 0 and a leftward glide crosses -200 and locks page 1.
			if(_absX - _pageX > _viewport.width / 2)
			{
				if(_pageCount == 0) 
				{
					// With less than one page scrolled, the content moves one loop of m_count
					// pages left, so the glide starts from the last page and wraps through
					// LockPage to page 0.
					m_nowPos.x -= _viewport.width * m_count;
					m_scrollRect.content.anchoredPosition = m_nowPos;
				}
				// The direction comes from m_step's sign so that this glide always heads left,
				// toward the nearer slot.
				m_xControl = m_step > 0;
				m_target = VisiblePage(_pageCount - 1);
			}
			else
			{
				// Past the spare slot after the last page, the position and page count move back
				// one loop, the reverse of the wrap above.
				if(_pageCount == m_count + 1)
				{
					m_nowPos.x += _viewport.width * m_count;
					m_scrollRect.content.anchoredPosition = m_nowPos;
					_pageCount -= m_count;
				}
				// In this branch the glide always heads right.
				m_xControl = m_step < 0;
				m_target = VisiblePage(_pageCount);
			}

			m_touchType = 0;
			// A timer of 0 skips the m_lastTime wait, so the glide begins two frames later.
			m_timer = 0;
		}
	}

	public void SetContextWidth(float __width)
	{
		// Room for m_count pages plus the two spare slots.
		m_scrollRect.content.sizeDelta = new Vector2(__width * (m_count + 2), m_scrollRect.content.sizeDelta.y); 
	}

	public void LockPage(int __index)
	{
		// Clears the old page's highlight before m_target changes; this is skipped before any page
		// has been locked.
		if(m_target != -1)
		{
			PointColor();
		}

		m_target = VisiblePage(__index);
		var m_nowPos = m_scrollRect.content.anchoredPosition;
		var _viewport = m_scrollRect.viewport.rect;
		m_nowPos.x = -_viewport.width * (m_target + 1);
		m_scrollRect.content.anchoredPosition = m_nowPos;

		// Restarts the wait before the next automatic page turn.
		m_timer = m_lastTime;
		m_xControl = false;

		PointColor(true);
	}

	//***** interfaces
	public void OnPointerDown(PointerEventData __data)
	{
		m_touchType = 1;

		// Only the latest press's timer may clear the click.
		m_clickEn = true;
		if(m_clearClick != null) StopCoroutine(m_clearClick);
		m_clearClick = StartCoroutine(ClearClick());
	}

	public void OnPointerUp(PointerEventData __data)
	{
		m_touchType = 2;

		if(m_clickEn) 
		{
			// A release within 0.2 s of the press counts as a tap and reports the current page.
			if(m_action != null) m_action(m_target);
		}
	}

	public void AddClickFunction(System.Action<int> __action)
	{
		m_action = __action;
	}

	public void GotoPrevPage()
	{
		LockPage(m_target - 1);
	}

	public void GotoNextPage()
	{
		LockPage(m_target + 1);
	}

	int VisiblePage(int __index)
	{
		// Wraps by one step only: with m_count 5, 5 gives 0 and -1 gives 4.
		__index = __index < m_count ? __index : 0;
		__index = __index >= 0 ? __index : m_count - 1;
		return __index;
	}

	void PointColor(bool __isOn = false)
	{
		if(__isOn)
		{
			// Remembers this dot's color, then shows it at full alpha.
			var _image = m_points.GetChild(m_target).GetComponent<Image>();
			m_pointColor = _image.color;
			_image.color = new Color(_image.color.r, _image.color.g, _image.color.b, 1);
		
		}
		else
		{
			// Resets every dot to the color saved when the last page was highlighted.
			for(var i = 0; i < m_points.childCount; i ++)
			{
				var _image = m_points.GetChild(i).GetComponent<Image>();
				_image.color = m_pointColor;
			}
		}
	}

	IEnumerator ClearClick()
	{
		yield return new WaitForSeconds(0.2f);
		m_clickEn = false;
	}
}
