/*
 * Turns pointer events on a UI element into enter, down, click, hold and release UnityEvents. A
 * press held longer than interval seconds fires onHold once from Update, and releasing then fires
 * onRelease; a shorter press fires onClick instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class RepeatPressEventTrigger : MonoBehaviour
    , IPointerEnterHandler
    , IPointerDownHandler
    , IPointerUpHandler
    , IPointerExitHandler
{
    public float interval = 0.3f;
    public UnityEvent onEnter = new UnityEvent();
    public UnityEvent onDown = new UnityEvent();
    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onHold = new UnityEvent();
    public UnityEvent onRelease = new UnityEvent();

    private bool isDown;
    private bool isHolding;
    private float startDownTime;

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onDown.Invoke();
        startDownTime = Time.time;
        isDown = true;
        isHolding = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A press abandoned by leaving is no click; a hold still ends with onRelease.
        if (isHolding)
        {
            onRelease.Invoke();
        }
        else if (isDown)
        {
            onClick.Invoke();
        }
        isDown = false;
    }

    /// <summary>
    /// Leaving cancels a pending click and stops Update from starting a hold; isHolding is left
    /// set.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        isDown = false;
    }

    private void Update()
    {
        if (!isDown)
        {
            return;
        }
        if (isHolding)
        {
            return;
        }
        // With an interval of 0.3, a press started at time 5.0 fires onHold on the first frame
        // after 5.3.
        if (Time.time - startDownTime > interval)
        {
            onHold.Invoke();
            isHolding = true;
        }
    }

}
