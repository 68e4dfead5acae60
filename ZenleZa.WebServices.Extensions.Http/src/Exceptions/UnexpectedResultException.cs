/*
 * Thrown for any status the handlers do not map, with the message 'Status: reason'.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class UnexpectedResultException : Exception
{
    public UnexpectedResultException(string message) : base(message)
    {
        
    }
}
