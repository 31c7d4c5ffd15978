/*
 * Resizes GridLayoutGroup cells so a row of constraintCount columns fills the target's width. It
 * recomputes whenever the screen width changes, then runs the optional resize coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutHelper : MonoBehaviour
{
	public GridLayoutGroup m_target;
	public float m_rat;
	public bool m_fixHeight;

	private int m_width;

	private System.Func<IEnumerator> m_resize;


	void Awake()
	{
		// 0 forces the first Update to compute the cell size.
		m_width = 0;
		m_resize = null;
	}

	void Start()
	{
		
	}


	void Update()
	{
		if(m_width != Screen.width)
		{
			// Example: width 1000, padding 20 and 20, spacing 10 and 3 columns give (1000 - 40 -
			// 20) / 3 ≈ 313.3.
			float _cellWidth = (m_target.GetComponent<RectTransform>().rect.width - m_target.padding.left - m_target.padding.right - m_target.spacing.x * (m_target.constraintCount - 1)) / m_target.constraintCount;
			if(m_fixHeight)
				m_target.cellSize = new Vector2(_cellWidth, m_target.cellSize.y);
			else
			{
				// m_rat is the cell height per unit of cell width.
				float _cellHeight = _cellWidth * m_rat;
				m_target.cellSize = new Vector2(_cellWidth, _cellHeight);
			}

			m_width = Screen.width;

			if(m_resize != null) StartCoroutine(m_resize());
		}
	}

	public void OnResize(System.Func<IEnumerator> __resize)
	{
		m_resize = __resize;
	}
}
