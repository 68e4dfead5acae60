/*
 * Keeps HTTP header names as constants that are visible only inside this assembly.
 */
namespace ZenleZa.WebServices.Extensions.Http
{
    internal static class Headers
    {
        public const string Authorization = "Authorization";
        public const string UserAgent = "User-Agent";
        public const string FunctionsKey = "x-functions-key";
    }
}
