/*
 * Points an HttpClient at the configured endpoint, applies the configured timeout and adds a
 * User-Agent header naming the calling application.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Extensions;

internal static class HttpClientExtensions
{
    internal static void Configure(this HttpClient httpClient, ESubscriptionConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(httpClient, nameof(httpClient));

        httpClient.BaseAddress = new Uri(configuration.Endpoint);
        httpClient.Timeout = configuration.Timeout;
        // Application "App" with version "1.2" gives "App/1.2"; a null or empty version gives just
        // "App".
        httpClient.DefaultRequestHeaders.Add("User-Agent", configuration.SourceApplication + (string.IsNullOrEmpty(configuration.SourceApplicationVersion) ? "" : $"/{configuration.SourceApplicationVersion}"));
    }
}
