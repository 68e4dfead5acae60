/*
 * Gt module client that builds a request from a path containing the package name and passes it to
 * the shared HttpClient's string-content handler, returning the resulting string as the package
 * URL.
 */
using System.Net.Http.Json;
using ZenleZa.WebServices.Extensions.Http;

namespace ZenleZa.WebServices.Client.ESubscription.Modules.Gt;

internal class GtClient : IGtClient
{
    private readonly HttpClient _httpClient;

    internal GtClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<string> GetPackageUrl(string packageName)
    {
        var request = $"package/GetPackageUrl/{packageName}".ToGetRequest();
        return await _httpClient.HandleStringContent(request);
    }
}
