/*
 * Thrown for a 400 and carries the error body deserialized as T.
 */
namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class ValidationFailedException<T> : Exception
{
    public ValidationFailedException(T details)
    {
        ValidationDetails = details;
    }

    public T ValidationDetails { get; }
}
