/*
 * Exercises the HTTP extension methods. String extensions build requests with a method,
 * authorization, headers and content. Handle methods on HttpClient or HttpResponseMessage turn a
 * status code into a result or into one of the library's exceptions. A JSON converter writes byte
 * arrays as numbers.
 */
using System.Collections.Specialized;
using System.Net;
using Newtonsoft.Json;
using Xunit;
using ZenleZa.WebServices.Extensions.Http;
using ZenleZa.WebServices.Extensions.Http.Converters;
using ZenleZa.WebServices.Extensions.Http.Exceptions;
using ZenleZa.WebServices.Extensions.Http.Validation;

namespace Backend.Tests;

public class HttpExtensionsTests
{
    [Fact]
    public async Task RequestsCarryMethodAuthorizationHeadersAndContent()
    {
        // The expected Basic value is the Base64 form of user:pass, and JSON content carries the
        // application/json media type.
        var basic = "api/x".ToPostRequest().WithBasicAuthorization("user", "pass").WithUserAgent("App/1").WithFunctionsKey("key").WithJsonContent(new { A = 1 });
        // An STS value goes into the Authorization header exactly as given, with no scheme added;
        // a full URL needs UriKind.Absolute.
        var sts = "http://host/y".ToDeleteRequest(UriKind.Absolute).WithStsAuthorization("STS token");
        // Form content joins the values of a repeated key with a comma, encoded as %2C, and drops
        // a key whose value is null, giving a=1%2C2.
        var form = "z".ToPutRequest().WithBearerAuthorization("t").WithFormUrlEncodedContent(new NameValueCollection { { "a", "1" }, { "a", "2" }, { "b", null } });

        Assert.Equal(HttpMethod.Post, basic.Method);
        Assert.Equal("Basic dXNlcjpwYXNz", basic.Headers.Authorization.ToString());
        Assert.Equal("App/1", basic.Headers.UserAgent.ToString());
        Assert.Equal("key", basic.Headers.GetValues("x-functions-key").Single());
        Assert.Equal("{\"A\":1}", await basic.Content.ReadAsStringAsync());
        Assert.Equal("application/json", basic.Content.Headers.ContentType.MediaType);
        Assert.Equal("STS token", sts.Headers.GetValues("Authorization").Single());
        Assert.Equal("Bearer t", form.Headers.Authorization.ToString());
        Assert.Equal("a=1%2C2", await form.Content.ReadAsStringAsync());
        Assert.Equal("WRAP w", "q".ToGetRequest().WithWrapAuthorization("w").Headers.Authorization.ToString());
        Assert.Equal("text/plain", "q".ToGetRequest().WithStringContent("s").Content.Headers.ContentType.MediaType);
        // Without an explicit kind, a request string is taken as relative, so a full URL throws.
        Assert.Throws<UriFormatException>(() => "http://host/".ToGetRequest());
    }

    [Fact]
    public async Task RepliesAreHandledThroughTheClient()
    {
        // The property names in the body start with an upper-case letter, and the DTO must still
        // read them.
        var handler = new TestHandler(HttpStatusCode.OK, "{\"SizeInBytes\":5,\"PackageUrl\":\"u\"}");
        var client = handler.CreateClient("");

        // The request paths are relative and resolve against the localhost base address that the
        // handler's client gets.
        var dto = await client.HandleWithContent<ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto.GetPackageInfoDto>("a".ToGetRequest());

        Assert.Equal(5, dto.SizeInBytes);
        Assert.Equal("{\"SizeInBytes\":5,\"PackageUrl\":\"u\"}", await client.HandleStringContent("a".ToGetRequest()));
        await client.HandleNoContent("a".ToGetRequest());
        // A 204 gives null from HandleWithContent, but a literal null JSON body throws
        // UnableToParseResponseException.
        Assert.Null(await new TestHandler(HttpStatusCode.NoContent).CreateClient("").HandleWithContent<object>("a".ToGetRequest()));
        await Assert.ThrowsAsync<UnableToParseResponseException>(() => new TestHandler(HttpStatusCode.OK, "null").CreateClient("").HandleWithContent<object>("a".ToGetRequest()));
    }

    /// <summary>
    /// Each status maps to one exception type across all three Handle methods: 201 counts as
    /// unexpected, and 400 parses the problem body into validation details.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.NotFound, typeof(NotFoundException))]
    [InlineData(HttpStatusCode.Unauthorized, typeof(UnauthorizedException))]
    [InlineData(HttpStatusCode.InternalServerError, typeof(InternalServerErrorException))]
    [InlineData(HttpStatusCode.ServiceUnavailable, typeof(ServiceUnavailableException))]
    [InlineData(HttpStatusCode.Created, typeof(UnexpectedResultException))]
    [InlineData(HttpStatusCode.BadRequest, typeof(ValidationFailedException<ValidationFailedExceptionDetails>))]
    public async Task ErrorCodesBecomeTheLibrarysExceptions(HttpStatusCode status, Type expected)
    {
        // The same problem body is served for every status; only the 400 row reads it.
        const string problem = "{\"title\":\"t\",\"status\":400,\"extensions\":{\"validationProblems\":[{\"problemKey\":\"k\",\"propertyName\":\"p\",\"message\":\"m\"}]}}";
        var response = new HttpResponseMessage(status) { Content = new StringContent(problem) };

        var exception = await Record.ExceptionAsync(() => response.HandleWithContent<object>());

        Assert.IsType(expected, exception);
        // The other two Handle methods must throw the same type for the same response.
        Assert.IsType(expected, await Record.ExceptionAsync(() => response.HandleNoContent()));
        Assert.IsType(expected, await Record.ExceptionAsync(() => response.HandleStringContent()));

        if (exception is ValidationFailedException<ValidationFailedExceptionDetails> validation)
        {
            Assert.Equal(HttpStatusCode.BadRequest, validation.ValidationDetails.Status);
            // The problem entry's key, property name and message come through as one
            // ValidationProblem.
            Assert.Equal(new ValidationProblem("k", "p", "m"), validation.ValidationDetails.Extensions.ValidationProblems.Single());
        }
    }

    [Fact]
    public async Task ABadRequestWithoutABodyCannotBeParsed()
    {
        // A 400 with an empty body can't be parsed into validation details, so it throws
        // UnableToParseResponseException, not a validation exception.
        var response = new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("") };

        await Assert.ThrowsAsync<UnableToParseResponseException>(() => response.HandleNoContent());
    }

    [Fact]
    public void ClientDefaultsApplyToEveryRequest()
    {
        // These settings become the client's default headers and timeout, so every request it
        // sends carries them.
        var client = new HttpClient().WithUserAgent("App/2").WithFunctionsKey("key").WithTimeout(TimeSpan.FromSeconds(3));

        Assert.Equal("App/2", client.DefaultRequestHeaders.UserAgent.ToString());
        Assert.Equal("key", client.DefaultRequestHeaders.GetValues("x-functions-key").Single());
        Assert.Equal(TimeSpan.FromSeconds(3), client.Timeout);
    }

    [Fact]
    public void ByteArraysRoundTripAsNumberArrays()
    {
        // Without this converter, Json.NET writes a byte[] as a Base64 string; with it, the bytes
        // become a JSON array of numbers.
        var converter = new ByteArrayToNumberArrayConverter();

        var json = JsonConvert.SerializeObject(new byte[] { 1, 255 }, converter);

        Assert.Equal("[1,255]", json);
        Assert.Equal(new byte[] { 1, 255 }, JsonConvert.DeserializeObject<byte[]>(json, converter));
        Assert.Null(JsonConvert.DeserializeObject<byte[]>("null", converter));
        // 256 doesn't fit in a byte, so reading it must fail with a JsonException or one of its
        // subtypes.
        Assert.ThrowsAny<JsonException>(() => JsonConvert.DeserializeObject<byte[]>("[256]", converter));
    }
}
