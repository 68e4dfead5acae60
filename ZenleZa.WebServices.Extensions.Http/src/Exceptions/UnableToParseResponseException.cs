/*
 * Thrown when a body deserializes to null; the message names the target type and quotes the raw
 * content.
 */
using static System.FormattableString;

namespace ZenleZa.WebServices.Extensions.Http.Exceptions;

public class UnableToParseResponseException : Exception
{
    public UnableToParseResponseException(Type type, string content) : base(Invariant($"Type '{type.Name}' is incompatible with content '{content}'."))
    {
        
    }
}
