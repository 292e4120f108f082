/*
 * Delegate types for untyped event callbacks and typed message callbacks.
 */
using UnityEngine;
using sys;
using UnityEngine.UI;


public delegate void EventListener(params object[] para);
//MsgListener框架|事件
public delegate void MsgListener(MsgBase msgBase);
