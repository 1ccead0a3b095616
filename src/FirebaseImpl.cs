/*
 * Sends user properties and events to Firebase Analytics, converting the manager's parameters to
 * Firebase types; Init does nothing.
 */
using System.Collections.Generic;
using Firebase.Analytics;

public class FirebaseImpl : BaseAnalyticsImpl
{
    public override void Init()
    {
    }

    public override void LogUserData(string propertyName, object value)
    {
        if (value is string valueString)
        {
            // Strings over 36 characters keep only their first 36, so a 40-character value loses
            // its last 4.
            if (valueString.Length > 36)
            {
                value = valueString.Substring(0, 36);
            }
        }

        // userId goes to SetUserId rather than becoming a user property.
        if (propertyName == "userId")
        {
            FirebaseAnalytics.SetUserId(value.ToString());
        }
        else
        {
            FirebaseAnalytics.SetUserProperty(propertyName, value.ToString());
        }
    }

    public override void LogEvent(string eventName, List<AnalyticsParameter> parameters)
    {
        if (parameters != null)
        {
            var eventParameters = new List<Parameter>();
            foreach (var parameter in parameters)
            {
                // int and float stay numeric; any other value, such as a timestamp string or a
                // platform enum, is sent through ToString.
                if (parameter.value is float)
                {
                    eventParameters.Add(new Parameter(parameter.key, (float) parameter.value));
                }
                else if (parameter.value is int)
                {
                    eventParameters.Add(new Parameter(parameter.key, (int) parameter.value));
                }
                else
                {
                    eventParameters.Add(new Parameter(parameter.key, parameter.value.ToString()));
                }
            }

            FirebaseAnalytics.LogEvent(eventName, eventParameters.ToArray());
        }
        else
        {
            // With no parameter list the event is logged bare.
            FirebaseAnalytics.LogEvent(eventName);
        }
    }
}
