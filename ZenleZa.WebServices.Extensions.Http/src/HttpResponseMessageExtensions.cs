/*
 * Turns an HttpResponseMessage into a result or an exception. Each public handler first checks the
 * status: 200 reads the body, 204 yields null or simply returns, and any other status goes to
 * HandleError. HandleError maps the status to one of the library's exceptions, which the caller
 * then throws. The overloads without TErrorDetails read 400 bodies as
 * ValidationFailedExceptionDetails. Bodies are read as strings through Content and parsed with
 * Newtonsoft, and a body that parses to null ends in UnableToParseResponseException.
 */
using System.Net;
using ZenleZa.WebServices.Extensions.Http.Exceptions;

using ZenleZa.WebServices.Extensions.Http.Validation;

using Newtonsoft.Json;

namespace ZenleZa.WebServices.Extensions.Http;

public static class HttpResponseMessageExtensions
{
    public static async Task<TResponse> HandleWithContent<TResponse>(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TResponse : class
    {
        // Only 200 and 204 count as success. Other 2xx codes such as 201 fall to the error path
        // and become an UnexpectedResultException whose message starts with 'Created: '.
        return httpResponseMessage.StatusCode switch
        {
            HttpStatusCode.OK => await httpResponseMessage.ToObject<TResponse>(settings, cancellationToken),
            HttpStatusCode.NoContent => null,
            _ => throw await httpResponseMessage.HandleError<ValidationFailedExceptionDetails>(settings, cancellationToken),
        };
    }

    public static async Task<TResponse> HandleWithContent<TResponse, TErrorDetails>(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TResponse : class
        where TErrorDetails : class
    {
        return httpResponseMessage.StatusCode switch
        {
            HttpStatusCode.OK => await httpResponseMessage.ToObject<TResponse>(settings, cancellationToken),
            HttpStatusCode.NoContent => null,
            _ => throw await httpResponseMessage.HandleError<TErrorDetails>(settings, cancellationToken),
        };
    }

    public static async Task HandleNoContent(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
    {
        // The body is not read on success, so a 200 that has content is accepted and its content
        // ignored.
        if (httpResponseMessage.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.OK)
            return;

        throw await httpResponseMessage.HandleError<ValidationFailedExceptionDetails>(settings, cancellationToken);
    }

    public static async Task HandleNoContent<TErrorDetails>(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        if (httpResponseMessage.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.OK)
            return;
        
        throw await httpResponseMessage.HandleError<TErrorDetails>(settings, cancellationToken);
    }

    public static async Task<string> HandleStringContent(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
    {
        // On 200 the body is returned as read, without JSON parsing, so settings are used only for
        // a 400 error body.
        return httpResponseMessage.StatusCode switch
        {
            HttpStatusCode.OK => await Content(httpResponseMessage, cancellationToken),
            HttpStatusCode.NoContent => null,
            _ => throw await httpResponseMessage.HandleError<ValidationFailedExceptionDetails>(settings, cancellationToken),
        };
    }

    public static async Task<string> HandleStringContent<TErrorDetails>(
        this HttpResponseMessage httpResponseMessage,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        return httpResponseMessage.StatusCode switch
        {
            HttpStatusCode.OK => await Content(httpResponseMessage, cancellationToken),
            HttpStatusCode.NoContent => null,
            _ => throw await httpResponseMessage.HandleError<TErrorDetails>(settings, cancellationToken),
        };
    }

    private static async Task<string> Content(this HttpResponseMessage response, CancellationToken cancellationToken = default)
    {
        // Reads the whole body as a string and honours the cancellation token.
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    /// <summary>
    /// Builds the exception for a failed status but does not throw it. Only 400 reads the body, and
    /// that path can itself throw UnableToParseResponseException or a Newtonsoft parse error before
    /// any exception is returned.
    /// </summary>
    private static async Task<Exception> HandleError<TErrorDetails>(
        this HttpResponseMessage response,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        // 503 and 500 use the reason phrase, or fixed text when it is null. Unmapped codes give
        // 'StatusCode: ReasonPhrase'; for example, 409 with reason 'Conflict' gives 'Conflict:
        // Conflict', and a code with no enum name prints as its number.
        return response.StatusCode switch
        {
            HttpStatusCode.NotFound => new NotFoundException(),
            HttpStatusCode.BadRequest => await response.ToValidationFailedException<TErrorDetails>(settings, cancellationToken),
            HttpStatusCode.Unauthorized => new UnauthorizedException(),
            HttpStatusCode.ServiceUnavailable => new ServiceUnavailableException(response.ReasonPhrase ?? "Service unavailable."),
            HttpStatusCode.InternalServerError => new InternalServerErrorException(response.ReasonPhrase ?? "Internal server error."),
            _ => new UnexpectedResultException($"{response.StatusCode}: {response.ReasonPhrase}"),
        };
    }

    private static async Task<ValidationFailedException<TErrorDetails>> ToValidationFailedException<TErrorDetails>(
        this HttpResponseMessage response,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default)
        where TErrorDetails : class
    {
        var content = await Content(response, cancellationToken);
        // A body of 'null' makes details null and raises UnableToParseResponseException here,
        // instead of returning the validation exception for HandleError to hand back.
        var details = JsonConvert.DeserializeObject<TErrorDetails>(content, settings);

        if (details is null)
            throw new UnableToParseResponseException(typeof(TErrorDetails), content);

        return new(details);
    }

    private static async Task<TResponse> ToObject<TResponse>(
        this HttpResponseMessage response,
        JsonSerializerSettings settings = null,
        CancellationToken cancellationToken = default) where TResponse : class
    {
        var content = await Content(response, cancellationToken);
        // A 200 body of 'null' throws UnableToParseResponseException, so a null result from the
        // handlers always means 204; malformed JSON throws Newtonsoft's own reader error instead.
        var details = JsonConvert.DeserializeObject<TResponse>(content, settings);

        if (details is null)
            throw new UnableToParseResponseException(typeof(TResponse), content);

        return details;
    }
}
