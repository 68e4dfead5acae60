/*
 * Thrown by the response handlers when a server answers 500.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class InternalServerErrorException : Exception
{
    public InternalServerErrorException(string message) : base(message)
    {
        
    }
}
