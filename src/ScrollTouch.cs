/*
 * Reports the pointer movement of each drag event in axisX and axisY, as screen pixels since the
 * previous event, and zeroes them when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollTouch : ScrollRect
{
    public float axisX;
    public float axisY;

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag (eventData);
        axisX = eventData.delta.x;
        axisY = eventData.delta.y;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        axisX = 0;
        axisY = 0;
    }
}
