// Stands in for the Yandex AppMetrica SDK (analytics and push), beside its first-commit delegate in
// src/Plugins/AppStore/YandexAppMetrica.cs: events are recorded and sent nowhere; there is no push
// service, so there is no push token.
using System.Collections.Generic;

public class YandexAppMetricaConfig
{
    public string ApiKey;
}

public class AppMetrica
{
    public static readonly AppMetrica Instance = new AppMetrica();

    // Each reported event: its name and parameters (null when none).
    public readonly List<KeyValuePair<string, IDictionary<string, object>>> reportedEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();
    public readonly List<KeyValuePair<string, string>> reportedErrors = new List<KeyValuePair<string, string>>();

    public void ReportEvent(string message)
    {
        ReportEvent(message, null);
    }

    public void ReportEvent(string message, IDictionary<string, object> parameters)
    {
        reportedEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(message, parameters));
    }

    public void ReportError(string condition, string stackTrace)
    {
        reportedErrors.Add(new KeyValuePair<string, string>(condition, stackTrace));
    }
}

public class AppMetricaPush
{
    public static readonly AppMetricaPush Instance = new AppMetricaPush();

    // No push service: no token.
    public string Token { get { return null; } }
}
