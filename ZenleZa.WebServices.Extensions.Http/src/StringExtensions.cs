/*
 * Factories that turn a URL string into an HttpRequestMessage for each standard HTTP method, as
 * the start of a request chain.
 */
using System.Net.Http;

namespace ZenleZa.WebServices.Extensions.Http;

public static class StringExtensions
{
    public static HttpRequestMessage ToGetRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Get, new Uri(url, uriKind));
    }

    /// <summary>
    /// Each factory from here on differs from ToGetRequest only in the HttpMethod it sets, and
    /// follows the same UriKind rules.
    /// </summary>
    public static HttpRequestMessage ToPutRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Put, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToPostRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Post, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToDeleteRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Delete, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToHeadRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Head, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToOptionsRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Options, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToTraceRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Trace, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToPatchRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Patch, new Uri(url, uriKind));
    }

    public static HttpRequestMessage ToConnectRequest(this string url, UriKind uriKind = UriKind.Relative)
    {
        return new(HttpMethod.Connect, new Uri(url, uriKind));
    }
}
