/*
 * Tests on x and z only, ignoring y, whether a point is strictly within squareLength of the center
 * on each axis.
 */
using System;
using UnityEngine;

public class SquareUtils
{
    public static bool isInSquare(Vector3 pos, Vector3 squareCenter, float squareLength)
    {
        float x = Math.Abs(pos.x - squareCenter.x);
        float z = Math.Abs(pos.z - squareCenter.z);
        return x < squareLength && z < squareLength;
    }
}
