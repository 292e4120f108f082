/*
 * Makes a scroll rect act as a joystick. The Joy child is kept within a circle whose radius is its
 * width times dis, and its direction is published as a unit vector in axisX and axisY.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollCircle : ScrollRect
{
    private float radius;
    public float axisX;
    public float axisY;
    [SerializeField]
    public float dis = 1.5f; //半径的比例，因为有时候摇杆圆的边界是扁的，得稍微大一点才能正好充满整个圆圈。

    private void Start()
    {
        base.Start();

        content = (RectTransform)transform.Find("Joy");
        radius = content.sizeDelta.x * dis;
        return;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        Vector2 contentPosition = content.anchoredPosition;
        // Past the edge, the knob is pulled back onto the circle; for example, a width of 100 with
        // dis 1.5 gives a radius of 150.
        if (contentPosition.magnitude > radius)
        {
            contentPosition = contentPosition.normalized * radius;
            SetContentAnchoredPosition(contentPosition);
        }

        // Normalized, so the axes give only direction, not distance: any off-centre position
        // yields length 1, and the centre gives zero.
        Vector2 axis = content.anchoredPosition.normalized;
        axisX = axis.x;
        axisY = axis.y;
    }
    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        axisX = 0.0f;
        axisY = 0.0f;
    }
}
