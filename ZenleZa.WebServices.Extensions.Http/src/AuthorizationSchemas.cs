/*
 * Scheme names that the request extensions put in Authorization headers.
 */
namespace ZenleZa.WebServices.Extensions.Http;

internal static class AuthorizationSchemas
{
    public const string Basic = nameof(Basic);
    
    public const string Bearer = nameof(Bearer);

    public const string Wrap = "WRAP";
}
