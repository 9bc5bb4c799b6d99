/*
 * Queues string-typed events and hands each to the handlers registered for its type, once per
 * frame in Update. Event objects are reused: after dispatch their fields are cleared and they move
 * to mUsedEvents, where the next enqueue takes one instead of allocating. Events enqueued from
 * inside a handler wait in mTmpEvents and are dispatched the next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class GameEventIc
{
    public string mEventType;
    public Object mEventData;

    public GameEventIc(string pEventType, Object pEventData)
    {
        mEventType = pEventType;
        mEventData = pEventData;
    }

    public void SetValues(string pEventType, Object pEventData)
    {
        mEventType = pEventType;
        mEventData = pEventData;
    }
}

public class GameEventManagerIc : MonoBehaviour
{
	static GameEventManagerIc _mInstance = null;

	private Dictionary<string, GameEventHandler> mEventHandlers = new Dictionary<string, GameEventHandler>();
    private List<GameEventIc> mEvents = new List<GameEventIc>();

    private List<GameEventIc> mUsedEvents = new List<GameEventIc>();
    private List<GameEventIc> mTmpEvents = new List<GameEventIc>();

    /// <summary>
    /// True only inside DispatchEvents; while set, new events go to mTmpEvents so mEvents isn't
    /// changed during its loop.
    /// </summary>
    private bool mIsDispatching = false;
    
	void Awake()
	{
		if (_mInstance != null)
		{
			Destroy (gameObject);
			return;
		}
		
		_mInstance = this;
		DontDestroyOnLoad (this);
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
        if (mEvents.Count > 0)
        {
            DispatchEvents();
        }
	}
	
    void DispatchEvents()
    {
        mIsDispatching = true;
        for (int i = 0; i < mEvents.Count; i++)
        {
            GameEventIc Event = mEvents[i];
            if (mEventHandlers.ContainsKey(Event.mEventType))
            {
                mEventHandlers[Event.mEventType](Event);
            }

            // Cleared because the object is reused, so a handler must copy anything it needs from
            // the event before returning.
            Event.mEventData = null;
            Event.mEventType = string.Empty;
        }
        
        mUsedEvents.AddRange(mEvents);
        mEvents.Clear();

        mIsDispatching = false;

        if (mTmpEvents.Count > 0)
        {
            mEvents.AddRange(mTmpEvents);
            mTmpEvents.Clear();
        }
    }

    static public void AddHandler(string pEventType, GameEventHandler pHandler)
	{
        if (pHandler == null)
        {
            return;
        }

        // Handlers for one type combine into a single multicast delegate and run in the order
        // added.
        if (_mInstance.mEventHandlers.ContainsKey(pEventType))
        {
            _mInstance.mEventHandlers[pEventType] += pHandler;
        }
        else
        {
            _mInstance.mEventHandlers[pEventType] = pHandler;
        }
    }

    static public void RemoveHandler(string pEventType, GameEventHandler pHandler)
    {
        if (pHandler == null)
        {
            return;
        }

        if (_mInstance.mEventHandlers.ContainsKey(pEventType))
        {
            _mInstance.mEventHandlers[pEventType] -= pHandler;

            // The key is dropped when its last handler goes, so DispatchEvents skips that type.
            if (_mInstance.mEventHandlers[pEventType] == null)
            {
                _mInstance.mEventHandlers.Remove(pEventType);
            }
        }
    }

    public void _EnqueueEvent(string pEventType, object pEventData)
    {
        // Takes a recycled event when one is free, otherwise allocates.
        if (mUsedEvents.Count > 0)
        {
            GameEventIc TmpEvent = mUsedEvents[0];
            mUsedEvents.RemoveAt(0);

            TmpEvent.SetValues(pEventType, pEventData);

            if (!mIsDispatching)
            {
                mEvents.Add(TmpEvent);
            }
            else
            {
                mTmpEvents.Add(TmpEvent);
            }
        }
        else
        {
            if (!mIsDispatching)
            {
                mEvents.Add(new GameEventIc(pEventType, pEventData));
            }
            else
            {
                mTmpEvents.Add(new GameEventIc(pEventType, pEventData));
            }
        }
    }

    /// <summary>
    /// A single argument binds here, since C# prefers a method applicable in its normal form over a
    /// params expansion, so the handler gets the value itself rather than an array.
    /// </summary>
    static public void EnqueueEvent(string pEventType, object pEventData)
    {
        _mInstance._EnqueueEvent(pEventType, pEventData);
    }

    /// <summary>
    /// Several values for one event: the handler reads mEventData as object[] in call order.
    /// </summary>
    static public void EnqueueEvent(string pEventType, params object[] pEventData)
    {
        _mInstance._EnqueueEvent(pEventType, pEventData);
    }
}
