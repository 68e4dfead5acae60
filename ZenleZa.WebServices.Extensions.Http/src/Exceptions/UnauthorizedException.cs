/*
 * Thrown by the response handlers for a 401, with no message.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class UnauthorizedException : Exception
{
    public UnauthorizedException()
    {
        
    }
}
