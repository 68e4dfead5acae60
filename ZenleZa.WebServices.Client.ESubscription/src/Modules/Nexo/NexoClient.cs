/*
 * Calls Nexo endpoints over the shared HttpClient, building each request with string extension
 * helpers. The package-info and publish calls leave the response to the handling extensions, while
 * the latest-versions call reads raw text and deserializes it with Newtonsoft.Json.
 */
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;
using ZenleZa.WebServices.Extensions.Http;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo;

internal class NexoClient : INexoClient
{
    private readonly HttpClient _httpClient;

    internal NexoClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    // /api/v2/package/info/{packageName}
    public async Task<GetPackageInfoDto> GetPackageInfo(string packageName)
    {
        var request = $"api/v2/package/info/{packageName}".ToGetRequest();
        return await _httpClient.HandleWithContent<GetPackageInfoDto>(request);
    }

    // /api/nexo/publish
    public async Task PublishNewVersion(PublishNewVersionDto dto, string functionsKey)
    {
        var request = "api/nexo/publish"
            .ToPostRequest()
            .WithJsonContent(dto)
            .WithFunctionsKey(functionsKey);

        await _httpClient.HandleNoContent(request);
    }

    //api/nexo/latest
    public async Task<NexoLatestVersionsDto> GetLatestVersions()
    {
        var request = "api/nexo/latest".ToGetRequest();
        string data = await _httpClient.HandleStringContent(request);
        // An empty or null body returns null rather than raising an error, so callers must check
        // the result.
        if (string.IsNullOrEmpty(data))
        {
            return null;
        }

        // A body such as the JSON literal null deserializes to null and is turned into an
        // InvalidOperationException.
        return JsonConvert.DeserializeObject<NexoLatestVersionsDto>(data) ?? throw new InvalidOperationException("Invalid response.");
    }
}
