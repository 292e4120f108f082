/*
 * Pairs a weakly referenced owner with a MsgListener callback.
 */
using System;
using UnityEngine;

public class NetMsgHandle
{
    public WeakReference weakObjRef;
    public MsgListener listener;
}
