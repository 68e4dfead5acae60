/*
 * Holds read-only settings for the e-Subscription client: the endpoint, the consuming
 * application's identifier and version, and the request timeout. Values are stored exactly as
 * given.
 */
namespace ZenleZa.WebServices.Client.ESubscription;

public class ESubscriptionConfiguration
{
    /// <summary>
    /// This shorter overload chains to the full constructor with a Timeout of 30 seconds.
    /// </summary>
    public ESubscriptionConfiguration(string endpoint, string sourceApplication, string sourceApplicationVersion)
        : this(endpoint, sourceApplication, sourceApplicationVersion, TimeSpan.FromSeconds(30))
    {
    }

    public ESubscriptionConfiguration(string endpoint, string sourceApplication, string sourceApplicationVersion, TimeSpan timeout)
    {
        Endpoint = endpoint;
        SourceApplication = sourceApplication;
        SourceApplicationVersion = sourceApplicationVersion;
        Timeout = timeout;
    }

    /// <summary>
    /// Adres punktu końcowego e-Subskrypcji
    /// </summary>
    public string Endpoint { get; }

    /// <summary>
    /// This property has no summary. It holds either the supplied value or the 30-second default.
    /// </summary>
    public TimeSpan Timeout { get; }
    /// <summary>
    /// Identyfikator aplikacji konsumującej.
    /// </summary>
    public string SourceApplication { get; }

    /// <summary>
    /// Wersja aplikacji konsumującej.
    /// </summary>
    public string SourceApplicationVersion { get; }
}
