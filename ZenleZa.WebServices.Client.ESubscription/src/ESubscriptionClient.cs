/*
 * Exposes the Nexo and Gt sub-clients over one HttpClient, which is created from the factory and
 * configured in the constructor. Each sub-client is built on first property access and then
 * reused, and both share that same HttpClient.
 */
using ZenleZa.WebServices.Client.ESubscription.Extensions;
using ZenleZa.WebServices.Client.ESubscription.Modules.Gt;
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo;

namespace ZenleZa.WebServices.Client.ESubscription;

public class ESubscriptionClient : IESubscriptionClient
{
    private readonly HttpClient _httpClient;
    private readonly Lazy<INexoClient> _nexoClient;
    private readonly Lazy<IGtClient> _gtClient;

    public ESubscriptionClient(IHttpClientFactory httpClientFactory, ESubscriptionConfiguration configuration)
    {
        _httpClient = httpClientFactory.CreateClient();
        _httpClient.Configure(configuration);

        // Lazy<T> in its default thread-safe mode runs this factory once, even under concurrent
        // first access.
        _nexoClient = new Lazy<INexoClient>(() =>
        {
            return new NexoClient(_httpClient);
        });

        _gtClient = new Lazy<IGtClient>(() =>
        {
            return new GtClient(_httpClient);
        });
    }

    public INexoClient Nexo => _nexoClient.Value;
    public IGtClient Gt => _gtClient.Value;
}
