using System;

//事件
public class EventHandle
{
    //观察者弱引用
    public WeakReference weakObjRef;
    //回调接口
    public EventListener listener;
    //是否只调用一次
    public bool isOnce;
    /// <summary>
    /// Extra arguments stored with the subscription.
    /// </summary>
    public object[] para;

}
