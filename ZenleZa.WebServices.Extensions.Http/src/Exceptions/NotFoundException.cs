/*
 * Thrown by the response handlers for a 404, with no message.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException()
    {
        
    }
}
