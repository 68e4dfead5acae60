/*
 * Thrown for a 503, with the reason phrase or a fallback text.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class ServiceUnavailableException : Exception
{
    public ServiceUnavailableException(string message) : base(message)
    {
        
    }
}
