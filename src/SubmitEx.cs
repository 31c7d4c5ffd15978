/*
 * A Button that shows no color tint in any state and can fire a long-press action. Pressing starts
 * a timer coroutine, and releasing before it finishes cancels it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubmitEx : Button, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler
{
	[System.Serializable]
	public struct LongStr
	{
	    public UnityEngine.Events.UnityAction touch;
	    public float sec;

	    public Coroutine iem;
	}

	private LongStr longBuffer;


    protected override void Awake()
    {
        base.Awake();
        // ColorBlock is a struct, so it is copied, edited and assigned back for the change to take
        // effect.
        ColorBlock colors_my = colors;
        colors_my.normalColor = Color.white;
        colors_my.highlightedColor = Color.white;
        colors_my.pressedColor = Color.white;
        colors_my.selectedColor = Color.white;
        colors_my.disabledColor = Color.white;
        colors = colors_my;

		// Long-press delay in seconds.
		longBuffer.sec = 1f;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData __data)
    {
		base.OnPointerDown(__data);
		// No timer starts until onLongTouch has registered an action.
		if(longBuffer.touch != null)
			longBuffer.iem = StartCoroutine(TouchDown());
    }

	public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData __data)
	{
		base.OnPointerUp(__data);
		if(longBuffer.iem != null)
			StopCoroutine(longBuffer.iem);
	}

	public void onLongTouch(UnityEngine.Events.UnityAction __action)
	{
		// Replaces any earlier action; only one is kept.
		longBuffer.touch = __action;
	}

	System.Collections.IEnumerator TouchDown()
	{
		yield return new WaitForSeconds(longBuffer.sec);
		// Runs once the full delay has passed without a release stopping this coroutine.
		longBuffer.touch?.Invoke();
	}
}
