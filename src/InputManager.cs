/*
 * Combines keyboard and on-screen controls into clamped movement and turret axes each frame, and
 * turns the Space and M keys into fire and aim events sent through EventManager. The Joy and Touch
 * fields are written by other code. Update reads them and writes moveX, moveY, turretX and
 * turretY, and does nothing until Init has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class InputManager
{
    public static bool isInited = false;
    /// <summary>
    /// Written by other code and added to the keyboard axes in Update before clamping.
    /// </summary>
    public static float JoyMoveX;
    public static float JoyMoveY;
    public static float moveX = 0f;
    public static float moveY = 0f;
    public static float TouchTurretX;
    public static float TouchTurretY;
    public static float turretX = 0f;
    public static float turretY = 0f;
    static bool isKeyAimState = false;
    // 字符串定义事件名是为了更好的调试, 枚举符号方便输入, 没想好取舍
    public static string EVENT_FIRE = "inputmanager_event_fire";
    public static string EVENT_AIM = "inputmanager_event_aim";
    public static string EVENT_CANCEL_AIM = "inputmanager_event_cancel_aim";
    public static void Init()
    {
        isInited = true;
    }
    /// <summary>
    /// Up wins when both keys are held: returns 1, else -1 for down, else 0.
    /// </summary>
    static float KeyToAxis(KeyCode up, KeyCode down)
    {
        if (Input.GetKey(up))
        {
            return 1;
        }
        else if (Input.GetKey(down))
        {
            return -1;
        }
        return 0;
    }
    public static void FireButtonEvent(string ev)
    {
        EventManager.Fire(ev);
    }
    public static void Update()
    {
        if (isInited == false)
        {
            return;
        }

        float axisX = Input.GetAxis("Horizontal");
        float axisY = Input.GetAxis("Vertical");
        moveX = Mathf.Clamp(JoyMoveX + axisX, -1.0f, 1.0f);
        moveY = Mathf.Clamp(JoyMoveY + axisY, -1.0f, 1.0f);
        // The touch X value is negated before clamping, so a TouchTurretX of 3 gives a turretX of
        // -1.
        turretX = Mathf.Clamp(-TouchTurretX, -1.0f, 1.0f);
        turretY = Mathf.Clamp(TouchTurretY, -1.0f, 1.0f);

        // GetKey is true on every frame the key is held, so holding Space fires EVENT_FIRE once
        // per frame.
        if (Input.GetKey(KeyCode.Space))
        {
            FireButtonEvent(EVENT_FIRE);
        }

        // Toggles once per press of M, however long it is held.
        if (Input.GetKeyDown(KeyCode.M))
        {
            isKeyAimState = !isKeyAimState;
            if (isKeyAimState)
            {
                FireButtonEvent(EVENT_AIM);
            }
            else
            {
                FireButtonEvent(EVENT_CANCEL_AIM);
            }
        }
    }
}
