/*
 * Takes over tapping an InputField on Android. A tap moves the field under m_rectTransform and
 * selects it. A per-frame state machine in Update then goes fullscreen, clears a window flag,
 * waits for the covered screen height to grow, and reports that height through m_beginShow and
 * m_onShow. Ending the edit puts the field back and undoes the window changes. m_clickState tracks
 * presses, long presses fire m_onLongTouch, and m_editLevel tracks the screen phases; on other
 * platforms only drag events are forwarded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[System.Serializable]
public class InputFieldHelperer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
//-struct
	[System.Serializable]
	public class UserxEvent : UnityEvent<float>
	{
		
	}
	[System.Serializable]
	public class UseryEvent : UnityEvent<PointerEventData>
	{
		
	}


	/// <summary>
	/// The field's layout and parent as they were before editing, restored when editing ends.
	/// </summary>
	public struct Position2DMy
	{
		public Vector2 pivot;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 offsetMin;
		public Vector2 offsetMax;

		public Transform parent;
	}



	public UnityEvent m_readyShow;
	public UserxEvent m_beginShow;
	public UserxEvent m_onShow;
	public UnityEvent m_onHide;
	public UnityEvent m_onLongTouch;

	public UseryEvent m_onBeginDrag;
	public UseryEvent m_onDrag;
	public UseryEvent m_onEndDrag;

	public RectTransform m_rectTransform;
	public float m_scalerY;

	/// <summary>
	/// Static, so all instances share one baseline height; a covered height equal to it counts as
	/// nothing shown.
	/// </summary>
	static int m_baseDisRectHeight;

	Position2DMy m_savePosition2D;
	/// <summary>
	/// 0 idle, 1 go fullscreen, 2 clear the flag, 3 wait for the UI thread, 4 to 300 poll the
	/// height, 301 track the height, 302 restore.
	/// </summary>
	int m_editLevel;
	/// <summary>
	/// 0 idle, 1 pressed while idle, 2 editing, 3 pressed while editing, 4 dragging.
	/// </summary>
	int m_clickState;

//- android
	AndroidJavaClass m_unity;

	InputField m_input;


	void Awake ()
	{
		m_editLevel = 0;
		m_clickState = 0;
	}
	
	void Start ()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			m_input = this.GetComponent<InputField>();
	        if(m_input != null)
	        {
	            // The field stays non-interactable until a tap opens the edit, so editing starts
	            // only through this component's tap flow.
	            m_input.shouldHideMobileInput = true;
	            m_input.interactable = false;
	            // Ending the edit jumps straight to the restore phase and resets the tap state.
	            m_input.onEndEdit.AddListener(delegate(string __text){
					m_editLevel = 302;
					m_clickState = 0;
	                LoadInputPosition2D();
	            });
			}
	        

			m_unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		}
	}
	

	void Update ()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			if(m_editLevel == 1)
			{
				// Fullscreen is set first; the window change follows a frame later at level 2.
				Screen.fullScreen = true;
				m_editLevel = 2;
			}
			else if(m_editLevel == 2)
			{
				m_editLevel = 3;
				AndroidJavaObject _unityActivity = m_unity.GetStatic<AndroidJavaObject>("currentActivity");
				_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate(){
					AndroidJavaObject _uiActivity = _unityActivity.Call<AndroidJavaObject>("getWindow");
					// Runs on the Android UI thread; level 4 is set only after the flag is cleared
					// there, so level 3 holds polling off until then, and only if the edit has not
					// ended meanwhile.
					_uiActivity.Call("clearFlags", 512);
					System.Threading.Interlocked.CompareExchange(ref m_editLevel, 4, 3);
                }));

			}
			else if(4 <= m_editLevel && m_editLevel <= 300)
			{
				// Polls once per frame; after about 297 polls without a large enough height, level
				// 300 gives up.
				int _height = TryGetSomeHeight();
				if(_height > 300)
				{
					// More than 300 covered pixels counts as shown.
					BeginInitImageAndInput(_height);
                	OnShowResize(_height);

					m_editLevel = 301;
				}
				else
				{
					if(m_editLevel == 300)
					{
						// On timeout it reports height 0, so listeners still get both show events.
						BeginInitImageAndInput(0);
	                    OnShowResize(0);
						m_editLevel = 301;
					}
					else
						m_editLevel ++;
				}
			}
			else if(m_editLevel == 301)
			{
				int _height = TryGetSomeHeight();
				// A height back at the baseline, or a failed reading, ends tracking.
				if(_height == m_baseDisRectHeight || _height < 0)
				{
					m_editLevel = 302;
				}
				else
				{
					// Called every frame while tracking, not only when the height changes.
					OnShowResize(_height);
				}
			}
			else if(m_editLevel == 302)
			{
				// Restores only if fullscreen is still set.
				if(Screen.fullScreen)
				{
					// Undoes the level-1 fullscreen here, and the flag cleared at level 2 on the UI
					// thread.
					Screen.fullScreen = false;
					AndroidJavaObject _unityActivity = m_unity.GetStatic<AndroidJavaObject>("currentActivity");
					_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate(){
						AndroidJavaObject _uiActivity = _unityActivity.Call<AndroidJavaObject>("getWindow");
						_uiActivity.Call("addFlags", 512);
	                }));
				}

				m_editLevel = 0;
			}
		}
	}

	public static void SetBaseDisRectHeight(int __height)
	{
		m_baseDisRectHeight = __height;
	}

	public void SetParentTransform(RectTransform __parent)
	{
		m_rectTransform = __parent;
	}

	public void OnPointerDown(PointerEventData __data)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			// A press while editing moves to 3, so a long press can still be detected without
			// leaving the edit.
			if(m_clickState == 0)
			{
				m_clickState = 1;
				StartCoroutine(TouchDown());
			}
			else if(m_clickState == 2)
			{
				m_clickState = 3;
				StartCoroutine(TouchDown());
			}
		}
	}

	public void OnPointerUp(PointerEventData __data)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			// Only a release of a press made while idle opens editing; releasing a press made
			// while editing just returns to 2.
			if(m_clickState == 1)
			{
				m_clickState = 2;
				StartCoroutine(TouchBeginDoing());
			}
			else if(m_clickState == 3)
			{
				m_clickState = 2;
			}
		}
	}

	public void OnBeginDrag(PointerEventData __data)
	{
		// Dragging cancels any pending tap or long press, since both the release and the timer
		// check for 1 or 3.
		m_clickState = 4;

		if(m_onBeginDrag != null)
			m_onBeginDrag.Invoke(__data);
	}

	public void OnDrag(PointerEventData __data)
	{
		if(m_onDrag != null)
			m_onDrag.Invoke(__data);
	}

	public void OnEndDrag(PointerEventData __data)
	{
		// A drag while editing returns to state 2, so the next tap does not save the moved field's
		// position over the original.
		m_clickState = m_input != null && m_input.interactable ? 2 : 0;

		if(m_onEndDrag != null)
			m_onEndDrag.Invoke(__data);
	}

	IEnumerator TouchDown()
	{
		yield return new WaitForSeconds(1f);

		// Still held after one second: this fires the long touch instead of opening the edit,
		// because the release then finds state 0.
		if(m_clickState == 1)
		{
			m_clickState = 0;
			if(m_onLongTouch != null)
				m_onLongTouch.Invoke();
		}
		else if(m_clickState == 3)
		{
			m_clickState = 2;
			if(m_onLongTouch != null)
				m_onLongTouch.Invoke();
		}
	}

	IEnumerator TouchBeginDoing()
	{
		yield return new WaitForEndOfFrame();

		SaveInputPosition2D();
		// Starts the Update phases on the next frame.
		m_editLevel = 1;
		

        if(m_input != null) m_input.Select();
	}

	void SaveInputPosition2D()
	{
		if(m_readyShow != null)
			m_readyShow.Invoke();
		if (m_input) m_input.interactable = true;

		var _targetRectTF = this.GetComponent<RectTransform>();
		if(_targetRectTF != null)
		{
			m_savePosition2D.pivot = _targetRectTF.pivot;
			m_savePosition2D.anchorMin = _targetRectTF.anchorMin;
			m_savePosition2D.anchorMax = _targetRectTF.anchorMax;
			m_savePosition2D.offsetMin = _targetRectTF.offsetMin;
			m_savePosition2D.offsetMax = _targetRectTF.offsetMax;
			m_savePosition2D.parent = _targetRectTF.parent;
			// SetParent keeps world position by default, so the field stays where it was under the
			// new parent until listeners move it.
			_targetRectTF.SetParent(m_rectTransform);
		}
	}

	void LoadInputPosition2D()
	{
		var _targetRectTF = this.GetComponent<RectTransform>();
		if(_targetRectTF != null)
		{
			// The parent is restored before the anchors and offsets so they apply in the original
			// parent's space.
			_targetRectTF.SetParent(m_savePosition2D.parent);
			_targetRectTF.pivot = m_savePosition2D.pivot;
			_targetRectTF.anchorMin = m_savePosition2D.anchorMin;
			_targetRectTF.anchorMax = m_savePosition2D.anchorMax;
			_targetRectTF.offsetMin = m_savePosition2D.offsetMin;
			_targetRectTF.offsetMax = m_savePosition2D.offsetMax;
		}
        
		if (m_input) m_input.interactable = false;
		if(m_onHide != null) m_onHide.Invoke();
	}

	int TryGetSomeHeight()
	{
		var _height = -1;

		AndroidJavaObject _unityActivity = m_unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject _unityPlayer = _unityActivity.Get<AndroidJavaObject>("mUnityPlayer");
        AndroidJavaObject _unityView = _unityPlayer.Call<AndroidJavaObject>("getView");
        using (AndroidJavaObject rct = new AndroidJavaObject("android.graphics.Rect"))
        {
            _unityView.Call("getWindowVisibleDisplayFrame", rct);
            // Screen height minus the height of the player view's visible display frame, in
            // pixels; for example, 2400 - 1500 = 900.
            _height = Screen.height - rct.Call<int>("height");
        }

		return _height;
	}

	void BeginInitImageAndInput(int __height) 
	{
        // Converts to m_scalerY units above the baseline: height 900, baseline 60, m_scalerY 1280
        // and screen 2400 give 840 * 1280 / 2400 = 448.
        var _fromxxx = ((__height - m_baseDisRectHeight) * m_scalerY) / Screen.height;
		if(m_beginShow != null) m_beginShow.Invoke(_fromxxx);
	}

    void OnShowResize(int __height) 
	{
		var _fromxxx = ((__height - m_baseDisRectHeight) * m_scalerY) / Screen.height;
		if(m_onShow != null) m_onShow.Invoke(_fromxxx);
	}
}
