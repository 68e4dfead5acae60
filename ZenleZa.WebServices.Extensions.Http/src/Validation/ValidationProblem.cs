/*
 * One validation problem entry, deserialized by Newtonsoft from an error body.
 */
namespace ZenleZa.WebServices.Extensions.Http.Validation;

public record ValidationProblem(string ProblemKey, string PropertyName, string Message);
