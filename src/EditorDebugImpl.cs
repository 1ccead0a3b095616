/*
 * Analytics backend that sends nothing: each override builds one line of text and writes it with
 * Debug.Log, for checking calls in the console.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug backend: every call is written to the log.
/// </summary>
public class EditorDebugImpl : BaseAnalyticsImpl
{
    public override void Init()
    {
        Debug.Log("Analytics : EditorDebugImpl initialised");
    }

    public override void LogUserData(string propertyName, object value)
    {
        Debug.Log("Analytics user property : " + propertyName + " = " + value);
    }

    public override void LogEvent(string eventName, List<AnalyticsParameter> parameters)
    {
        var text = "Analytics event : " + eventName;
        // A null list logs the event name alone; each parameter adds " | key = value".
        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                text += " | " + parameter.key + " = " + parameter.value;
            }
        }

        Debug.Log(text);
    }
}
