/*
 * Holds the list of validation problems carried in a 400 error body.
 */
namespace ZenleZa.WebServices.Extensions.Http.Validation;

public record ValidationExtensions(IEnumerable<ValidationProblem> ValidationProblems);
