/*
 * Shifts an angle by one turn toward -180..180 degrees, so 350 becomes -10, then clamps it to
 * min..max.
 */
using UnityEngine;

public class AnglesUtils
{
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -180)
            angle += 360;
        if (angle > 180)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

}
