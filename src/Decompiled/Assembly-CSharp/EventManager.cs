/*
 * Keeps a static list of listeners for each named event and calls them in order when the event is
 * triggered. StartListening adds a listener under its name. TriggerEvent first drops the listeners
 * whose target is a destroyed Unity object, then calls the rest.
 */
using System;
using System.Collections.Generic;

/// <summary> Named game events ("EventManager.ItemCountChanged" ...) and their listeners. </summary>
public static class EventManager
{
    /// <summary>
    /// Static, so it keeps its listeners when the scene changes.
    /// </summary>
    private static Dictionary<string, List<Action>> _listeners = new Dictionary<string, List<Action>>();

    public static void StartListening(string eventName, Action listener)
    {
        List<Action> listeners;
        if (!_listeners.TryGetValue(eventName, out listeners))
        {
            listeners = new List<Action>();
            _listeners.Add(eventName, listeners);
        }
        // Adding a listener twice makes it run twice per trigger.
        listeners.Add(listener);
    }

    public static void TriggerEvent(string eventName)
    {
        List<Action> listeners;
        if (!_listeners.TryGetValue(eventName, out listeners))
            return;

        // listeners of destroyed objects (a scene was left) are dropped
        listeners.RemoveAll(listener => listener.Target is UnityEngine.Object && (UnityEngine.Object)listener.Target == null);
        // Iterates over a copy, so a listener can subscribe during the call without breaking the
        // loop.
        foreach (Action listener in listeners.ToArray())
            listener();
    }
}
