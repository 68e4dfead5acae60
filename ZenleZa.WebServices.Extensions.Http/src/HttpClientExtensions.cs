/*
 * Adds send-and-handle shortcuts and fluent setup to HttpClient. Each Handle method sends the
 * request, then passes the response to the matching HttpResponseMessageExtensions method, which
 * checks the status, reads the body and throws a mapped exception on failure. The With methods
 * change the client itself, so they affect every later request it sends. They return the same
 * client so calls can be chained.
 */
using System.Net.Http;

using ZenleZa.WebServices.Extensions.Http.Validation;

using Newtonsoft.Json;

namespace ZenleZa.WebServices.Extensions.Http;

public static class HttpClientExtensions
{
    public static async Task<TResponse> HandleWithContent<TResponse>(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default) where TResponse : class
    {
        // The await finishes reading the body before the using disposes the response, even when
        // the handler throws; the request message is left for the caller to dispose.
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        return await response.HandleWithContent<TResponse>(settings, cancellationToken);
    }

    /// <summary>
    /// Same as above, but a 400 body is deserialized as TErrorDetails instead of
    /// ValidationFailedExceptionDetails.
    /// </summary>
    public static async Task<TResponse> HandleWithContent<TResponse, TErrorDetails>(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TResponse : class
        where TErrorDetails : class
    {
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        return await response.HandleWithContent<TResponse, TErrorDetails>(settings, cancellationToken);
    }

    /// <summary>
    /// Succeeds on 200 or 204 without reading the body; any other status throws.
    /// </summary>
    public static async Task HandleNoContent(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        await response.HandleNoContent(settings, cancellationToken);
    }

    public static async Task HandleNoContent<TErrorDetails>(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        await response.HandleNoContent<TErrorDetails>(settings, cancellationToken);
    }

    /// <summary>
    /// Returns the body as a raw string on 200, and null on 204.
    /// </summary>
    public static async Task<string> HandleStringContent(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        return await response.HandleStringContent(settings, cancellationToken);
    }

    public static async Task<string> HandleStringContent<TErrorDetails>(
        this HttpClient httpClient,
        HttpRequestMessage httpRequestMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        using var response = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        return await response.HandleStringContent<TErrorDetails>(settings, cancellationToken);
    }

    /// <summary>
    /// Add appends to the client's default headers, so calling this twice sends two values.
    /// </summary>
    public static HttpClient WithUserAgent(this HttpClient httpClient, string userAgent)
    {
        httpClient.DefaultRequestHeaders.Add(Headers.UserAgent, userAgent);

        return httpClient;
    }

    public static HttpClient WithFunctionsKey(this HttpClient httpClient, string key)
    {
        httpClient.DefaultRequestHeaders.Add(Headers.FunctionsKey, key);

        return httpClient;
    }

    /// <summary>
    /// HttpClient rejects changes to Timeout once it has sent its first request, so call this
    /// before any send.
    /// </summary>
    public static HttpClient WithTimeout(this HttpClient httpClient, TimeSpan timeout)
    {
        httpClient.Timeout = timeout;

        return httpClient;
    }
}
