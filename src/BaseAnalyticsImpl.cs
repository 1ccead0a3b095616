/*
 * Contract for each analytics backend: the factory calls Init once, then AnalyticsManager forwards
 * every property and event.
 */
using System.Collections.Generic;

public abstract class BaseAnalyticsImpl
{
    public abstract void Init();

    public abstract void LogUserData(string propertyName, object value);

    public abstract void LogEvent(string eventName, List<AnalyticsParameter> parameters);
}
