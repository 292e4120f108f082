/*
 * Keeps a static registry of listener callbacks keyed by event name, each held with a weak
 * reference to an owner object. Owners that have been collected, or Unity objects that compare
 * equal to null, are pruned when the event fires. Init must run first, because every other method
 * dereferences the dictionary it creates. Fire calls listeners directly on the thread stored in
 * Main.inst.mainThread. From any other thread it queues a copy of each handle with its arguments,
 * and Update drains that queue and invokes them on the calling thread. Registry access goes under
 * one lock, while the queue has its own.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class EventManager
{
    /// <summary>
    /// Maps an event name to its listeners; a name whose list empties is removed, so a missing key
    /// and an empty listener set mean the same thing.
    /// </summary>
    private static Dictionary<string, List<EventHandle>> handles = null;
    /// <summary>
    /// Handles waiting for Update; it is locked on itself because Fire enqueues from other threads.
    /// </summary>
    private static Queue<EventHandle> queue;
    // Fire also runs on socket threads, so the listener lists are only read and changed under this lock.
    private static readonly object handlesLock = new object();
    /// <summary>
    /// Lets Update return early before Init has created the queue.
    /// </summary>
    static private bool isInited = false;
    public static void Init()
    {
        handles = new Dictionary<string, List<EventHandle>>
        {

        };
        queue = new Queue<EventHandle>();
        isInited = true;
    }
    /// <summary>
    /// Duplicates are not checked: adding the same owner and listener twice makes two handles, and
    /// the event then calls that listener twice.
    /// </summary>
    public static void AddListener(string ev, object obj, EventListener listener, bool isOnce = false)
    {
        lock (handlesLock)
        {
            if (handles.ContainsKey(ev) == false)
            {
                handles[ev] = new List<EventHandle>();
            }
            List<EventHandle> evList = handles[ev];
            EventHandle evHandle = new EventHandle();

            // Only a weak reference is kept, so registering does not keep obj alive; once it is
            // gone, Fire drops the handle.
            evHandle.weakObjRef = new WeakReference(obj);
            evHandle.listener = listener;
            evHandle.isOnce = isOnce;
            evList.Add(evHandle);

            return;
        }
    }
    /// <summary>
    /// Removes only the newest matching handle, because the scan runs from the end and stops at the
    /// first match, so a pair added twice needs two calls.
    /// </summary>
    public static void RemoveListener(string ev, object obj, EventListener listener)
    {
        lock (handlesLock)
        {
            if (handles.ContainsKey(ev) == false)
            {
                return;
            }
            List<EventHandle> evList = handles[ev];
            for (int i = evList.Count - 1; i >= 0; --i)
            {
                EventHandle evHandle = evList[i];
                if (evHandle.weakObjRef.Target == obj && evHandle.listener == listener)
                {
                    evList.RemoveAt(i);
                    break;
                }
            }
            if (evList.Count <= 0)
            {
                handles.Remove(ev);
            }
            return;
        }
    }
    public static void RemoveAll(string ev)
    {
        lock (handlesLock)
        {
            if (handles.ContainsKey(ev) == false)
            {
                return;
            }
            handles.Remove(ev);
            return;
        }
    }
    /// <summary>
    /// Listeners run from the last added to the first. C# lock is re-entrant, so a listener called
    /// here on the same thread may add or remove listeners without deadlocking.
    /// </summary>
    public static void Fire(string ev, params object[] para)
    {
        lock (handlesLock)
        {
            if (handles.ContainsKey(ev) == false)
            {
                return;
            }
            List<EventHandle> evList = handles[ev];
            // Walking backwards lets RemoveAt drop the current handle without skipping the next
            // one.
            for (int i = evList.Count - 1; i >= 0; --i)
            {
                // A listener may have removed others, which shortens the list.
                if (i >= evList.Count)
                {
                    continue;
                }
                EventHandle evHandle = evList[i];
                // Equals(null) catches Unity objects that have been destroyed but not yet
                // collected, which compare equal to null.
                if (evHandle.weakObjRef.Target == null || evHandle.weakObjRef.Target.Equals(null) == true)
                {
                    evList.RemoveAt(i);
                    continue;
                }
                if (evHandle.listener == null)
                {
                    continue;
                }
                if (System.Threading.Thread.CurrentThread == Main.inst.mainThread)
                {
                    evHandle.listener(para);
                }
                else
                {
                    // Each call queues its own copy, so two events queued before a frame keep their own para.
                    EventHandle queued = new EventHandle();
                    queued.weakObjRef = evHandle.weakObjRef;
                    queued.listener = evHandle.listener;
                    queued.para = para;
                    lock (queue)
                    {
                        queue.Enqueue(queued);
                    }
                }

                // A once-only handle is removed after its first fire even when the call was only
                // queued, so the queued call still runs exactly once; Remove by value is used
                // because the listener may have shifted indexes.
                if (evHandle.isOnce == true)
                {
                    evList.Remove(evHandle);
                }
            }
            // Pruning may empty the list, in which case the event name is dropped too.
            if (evList.Count <= 0)
            {
                handles.Remove(ev);
            }
            return;
        }
    }
    public static int GetHandleCount(string ev)
    {
        lock (handlesLock)
        {
            if (handles.ContainsKey(ev) == false)
            {
                return 0;
            }
            List<EventHandle> evList = handles[ev];
            return evList.Count;
        }
    }
    /// <summary>
    /// Drains every queued call, including any enqueued while draining, and takes the lock only
    /// around each Dequeue so listeners run outside it.
    /// </summary>
    public static void Update()
    {
        if (isInited == false)
        {
            return;
        }

        // This unlocked count check is only a fast path; the loop below rechecks under the lock.
        if (queue.Count <= 0)
        {
            return;
        }
        while (true)
        {
            EventHandle evHandle = null;
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    evHandle = queue.Dequeue();
                }
            }

            if (evHandle == null)
            {
                break;
            }
            // The owner is checked again because it may have been destroyed between Fire and this
            // frame.
            if (evHandle.weakObjRef.Target == null || evHandle.weakObjRef.Target.Equals(null) == true)
            {
                continue;
            }
            if (evHandle.listener == null)
            {
                continue;
            }
            evHandle.listener(evHandle.para);
        }
        return;

    }
}
