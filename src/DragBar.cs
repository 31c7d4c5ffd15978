/*
 * Drags a RectTransform with the pointer. A press records where the pointer and the target start,
 * and each drag event offsets the target by the pointer's travel since then, scaled from screen
 * pixels into m_scaler units.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class DragBar : MonoBehaviour, IDragHandler, IPointerDownHandler
{
	public RectTransform m_rectTransform;
	public Vector2 m_scaler;

	private Vector2 m_mousePosBegin;
	private Vector2 m_targetPosBegin;


	void Awake()
	{
		
	}

	void Start()
	{
		
	}


	void Update()
	{
		
	}

	public void SetScaler(Vector2 __scaler)
	{
		m_scaler = __scaler;
	}

	public void OnDrag(PointerEventData __data)
	{
		var mousePositionNow = (Vector2)Input.mousePosition - m_mousePosBegin;
		// Example: a 540-pixel move on a 1080-wide screen with m_scaler.x 720 gives 360.
		mousePositionNow.x = mousePositionNow.x * m_scaler.x / Screen.width;
		mousePositionNow.y = mousePositionNow.y * m_scaler.y / Screen.height;
		m_rectTransform.anchoredPosition = new Vector2(
			m_targetPosBegin.x + mousePositionNow.x,
			m_targetPosBegin.y + mousePositionNow.y);
	}

	public void OnPointerDown(PointerEventData __data)
	{
		m_mousePosBegin = Input.mousePosition;
		m_targetPosBegin = m_rectTransform.anchoredPosition;
	}
}
