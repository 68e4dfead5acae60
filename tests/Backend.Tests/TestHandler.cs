/*
 * Records each request and its body, then answers it with one fixed status, body and media type;
 * it is also the factory the code under test asks for an HttpClient.
 */
using System.Net;

namespace Backend.Tests;

/// <summary>
/// Answers every request with one fixed reply and keeps the requests it saw.
/// </summary>
internal class TestHandler(HttpStatusCode status, string body = "", string mediaType = "application/json") : HttpMessageHandler, IHttpClientFactory
{
    public List<HttpRequestMessage> Requests { get; } = [];

    public List<string> Bodies { get; } = [];

    public HttpClient Client { get; private set; }

    /// <summary>
    /// Keeps the last client it made, so tests can read that client's settings.
    /// </summary>
    public HttpClient CreateClient(string name) => Client = new(this) { BaseAddress = new Uri("http://localhost/") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        // Bodies lines up with Requests by index, with null where a request has no content.
        Bodies.Add(request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken));

        return new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, mediaType), ReasonPhrase = status.ToString() };
    }
}
