/*
 * Keeps MIME type strings as constants that are visible only inside this assembly.
 */
namespace ZenleZa.WebServices.Extensions.Http
{
    internal static class MimeTypes
    {
        public const string ApplicationJson = "application/json";
        public const string TextPlain = "text/plain";
    }
}
