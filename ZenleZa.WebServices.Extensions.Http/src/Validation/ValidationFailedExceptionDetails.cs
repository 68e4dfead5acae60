/*
 * Default shape of a 400 error body, read by the handlers that take no TErrorDetails.
 */
using System.Net;

namespace ZenleZa.WebServices.Extensions.Http.Validation;

public record ValidationFailedExceptionDetails(
    ValidationExtensions Extensions,
    string Type,
    string Title,
    HttpStatusCode Status);
