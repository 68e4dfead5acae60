/*
 * Tests the subscription web-service client. Create passes a TestHandler to the client, so each
 * request the client sends is recorded and answered with one fixed status and body. The tests then
 * check both the parsed result and the recorded request, including its URL, headers, method and
 * body.
 */
using System.Net;
using Xunit;
using ZenleZa.Common.Product;
using ZenleZa.WebServices.Client.ESubscription;
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

namespace Backend.Tests;

public class ESubscriptionClientTests
{
    private static (ESubscriptionClient, TestHandler) Create(HttpStatusCode status, string body = "")
    {
        var handler = new TestHandler(status, body);

        // Base address, application name, version and timeout. The user agent becomes
        // name/version, and request paths are resolved against the base, whose trailing slash
        // keeps /base/ in the URL.
        return (new ESubscriptionClient(handler, new ESubscriptionConfiguration("http://service/base/", "App", "2.1", TimeSpan.FromSeconds(7))), handler);
    }

    [Fact]
    public async Task TheClientIsConfiguredFromTheConfiguration()
    {
        var (client, handler) = Create(HttpStatusCode.OK, "link");

        await client.Gt.GetPackageUrl("p");

        var request = handler.Requests.Single();
        // handler.Client is set only when the client asks the handler for an HttpClient, so this
        // shows the timeout was applied to the client it got.
        Assert.Equal(TimeSpan.FromSeconds(7), handler.Client.Timeout);
        Assert.Equal("App/2.1", request.Headers.UserAgent.ToString());
        Assert.Equal("http://service/base/package/GetPackageUrl/p", request.RequestUri.ToString());
    }

    [Fact]
    public async Task GetPackageInfoReadsSizeAndUrl()
    {
        // 3000000000 is beyond the int range, so the size has to be read as a 64-bit value.
        var (client, handler) = Create(HttpStatusCode.OK, "{\"sizeInBytes\":3000000000,\"packageUrl\":\"http://x/p.zip\"}");

        var info = await client.Nexo.GetPackageInfo("p.zip");

        Assert.Equal(new GetPackageInfoDto(3000000000, "http://x/p.zip"), info);
        // The package name is appended to the base's api/v2/package/info path.
        Assert.Equal("/base/api/v2/package/info/p.zip", handler.Requests.Single().RequestUri.AbsolutePath);
    }

    [Fact]
    public async Task PublishNewVersionPostsTheVersionWithTheKey()
    {
        var (client, handler) = Create(HttpStatusCode.NoContent);
        var dto = new PublishNewVersionDto("1.2.3", "1.2", "Release", "T", "D", "F", "C", [new PublishNewVersionProductDto("Nexo", "t", "d", "f", "c")]);

        await client.Nexo.PublishNewVersion(dto, "key");

        var request = handler.Requests.Single();
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("key", request.Headers.GetValues("x-functions-key").Single());
        // The posted body is deserialized again and compared on its product entry.
        Assert.Equal(dto.Products.Single(), Newtonsoft.Json.JsonConvert.DeserializeObject<PublishNewVersionDto>(handler.Bodies.Single()).Products.Single());
    }

    [Fact]
    public async Task GetLatestVersionsReadsTheVersionsAndNullOnAnEmptyReply()
    {
        var (client, _) = Create(HttpStatusCode.OK, "{\"version\":4,\"products\":[{\"product\":\"Nexo\",\"versionName\":\"1.2\"}]}");
        // Both a 204 with no body and a 200 with an empty body must give null rather than throw.
        var (empty, _) = Create(HttpStatusCode.NoContent);
        var (blank, _) = Create(HttpStatusCode.OK);

        var latest = await client.Nexo.GetLatestVersions();

        Assert.Equal(4, latest.Version);
        Assert.Equal(Product.Nexo, latest.Products.Single().Product);
        Assert.Equal("1.2", latest.Products.Single().VersionName);
        Assert.Null(await empty.Nexo.GetLatestVersions());
        Assert.Null(await blank.Nexo.GetLatestVersions());
    }

    [Fact]
    public async Task GetPackageUrlReturnsTheLink()
    {
        var (client, _) = Create(HttpStatusCode.OK, "http://x/p.zip");

        Assert.Equal("http://x/p.zip", await client.Gt.GetPackageUrl("p.zip"));
    }
}
