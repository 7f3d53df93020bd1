// Stand-in of the Google Analytics V4 Unity plugin: every call is accepted and nothing is sent.
/// <summary>
/// Analytics that record nothing.
/// </summary>
public class GoogleAnalyticsV4
{
    /// <summary>
    /// Hands out one lazily made instance whose methods all have empty bodies, so no hit reaches
    /// Google Analytics, unlike the real plugin.
    /// </summary>
    private static GoogleAnalyticsV4 _instance;

    public static GoogleAnalyticsV4 getInstance()
    {
        if (_instance == null)
        {
            _instance = new GoogleAnalyticsV4();
        }
        return _instance;
    }

    public void StartSession()
    {
    }

    public void DispatchHits()
    {
    }

    public void Dispose()
    {
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
    }

    public void LogScreen(string title)
    {
    }

    public void LogSocial(string socialNetwork, string socialAction, string socialTarget)
    {
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
    }

    public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
    }
}
