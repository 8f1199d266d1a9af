/*
 * A string-keyed message bus: handlers subscribe under a name, and Send calls each of them in
 * subscription order with a SceneMessage. While a send is running, subscribe and unsubscribe
 * requests are queued. They are applied once the outermost send finishes, so a handler can
 * subscribe or unsubscribe while messages are being delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SceneMessage
{
    public object Sender;
    public object Data;
}

public class SceneMessenger
{
    public delegate void SceneMessageHandler(SceneMessage message);

    private static SceneMessenger _instance;
    private readonly Dictionary<string, List<SceneMessageHandler>> _handlers;
    /// <summary>
    /// Guards lazy creation of the shared instance; only creation is locked, not the handler
    /// dictionaries.
    /// </summary>
    private static readonly object _lockObject = new Object();
    /// <summary>
    /// Depth of nested sends. While it is above zero, subscription changes go to _lateOperations.
    /// </summary>
    private int _sending = 0;
    /// <summary>
    /// Each entry is (true for subscribe or false for unsubscribe, (message name, handler)).
    /// </summary>
    private readonly List<KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>> _lateOperations;

    public SceneMessenger()
    {
        _handlers = new Dictionary<string, List<SceneMessageHandler>>();
        _lateOperations = new List<KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>>();
    }

    public static SceneMessenger Instance
    {
        get
        {
            lock(_lockObject)
            {
                if(_instance == null)
                {
                    _instance = new SceneMessenger();
                }
            }
            return _instance;
        }
    }

    public void Subscribe(string messageName, SceneMessageHandler handler)
    {
        if (_sending > 0)
        {
            _lateOperations.Add(new KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>(true, new KeyValuePair<string, SceneMessageHandler>(messageName, handler)));
            return;
        }
        if (!_handlers.ContainsKey(messageName))
        {
            // The list is created on first use; a handler added twice is also called twice.
            _handlers[messageName] = new List<SceneMessageHandler>();
        }
        
        _handlers[messageName].Add(handler);
    }

    public void Unsubscribe(string messageName, SceneMessageHandler handler)
    {
        if (_sending > 0)
        {
            _lateOperations.Add(new KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>(false, new KeyValuePair<string, SceneMessageHandler>(messageName, handler)));
            return;
        }
        if (_handlers.ContainsKey(messageName))
        {
            _handlers[messageName].Remove(handler);
            // Empty lists are dropped, so the dictionary holds only names that have handlers.
            if (_handlers[messageName].Count <= 0)
            {
                _handlers.Remove(messageName);
            }
        }
    }

    public void Unsubscribe(object obj)
    {
        // Matches handlers by delegate target, so static handlers with a null target match
        // Unsubscribe(null). Pairs are collected first because Unsubscribe changes the lists being
        // walked.
        var keys = new List<KeyValuePair<string, SceneMessageHandler>>();
        foreach(var pair in _handlers)
        {
            foreach (var handler in pair.Value)
            {
                if (handler.Target == obj)
                {
                    keys.Add(new KeyValuePair<string, SceneMessageHandler>(pair.Key, handler));
                }
            }
        }

        foreach (var pair in keys)
        {
            Unsubscribe(pair.Key, pair.Value);
        }
    }

    public void Send(string messageName, SceneMessage message = null)
    {
        SendMessage(messageName, message);
    }

    /// <summary>
    /// Wraps sender and data into a new message; the other overload passes its message through as
    /// given, possibly null.
    /// </summary>
    public void Send(string messageName, object sender, object data = null)
    {
        var message = new SceneMessage()
        {
            Sender = sender,
            Data = data
        };
        SendMessage(messageName, message);
    }

    private void SendMessage(string messageName, SceneMessage message = null)
    {
        _sending++;
        // The finally keeps the depth correct even if a handler throws. That exception then skips
        // the queued operations until a later send completes.
        try
        {
            if (_handlers.ContainsKey(messageName))
            {
                foreach (var handler in _handlers[messageName])
                {
                    handler.Invoke(message);
                }
            }
        }
        finally
        {
            _sending--;
        }
        // Queued operations run in order after the outermost send, so subscribing and then
        // unsubscribing one handler leaves it unsubscribed.
        if (_sending > 0)
        {
            return;
        }
        // Depth is zero here, so each queued call applies directly instead of being queued again.
        foreach (var operation in _lateOperations)
        {
            if (operation.Key)
            {
                Subscribe(operation.Value.Key, operation.Value.Value);
            }
            else
            {
                Unsubscribe(operation.Value.Key, operation.Value.Value);
            }
        }
        _lateOperations.Clear();
    }
}
