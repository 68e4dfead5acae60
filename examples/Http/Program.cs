// Example of ZenleZa.WebServices.Extensions.Http against the e-Subscription stand-in (stubs/ESubscription).
// Usage: dotnet run --project examples/Http -- <service address> <functions key> <package name>
using Newtonsoft.Json.Linq;
using ZenleZa.WebServices.Extensions.Http;
using ZenleZa.WebServices.Extensions.Http.Exceptions;
using ZenleZa.WebServices.Extensions.Http.Validation;

// Relative paths below resolve against BaseAddress, so an address that has a path needs a trailing
// slash, or its last segment is dropped.
using var client = new HttpClient { BaseAddress = new Uri(args[0]) }
    .WithUserAgent("HttpExample/1.0")
    .WithTimeout(TimeSpan.FromSeconds(10));

// stubs/ESubscription maps this route with no authorization, so the bearer token is sent but not
// checked there.
var info = await client.HandleWithContent<JObject>($"api/v2/package/info/{args[2]}".ToGetRequest().WithBearerAuthorization("token"));
Console.WriteLine($"Package info: {info.ToString(Newtonsoft.Json.Formatting.None)}");

var url = await client.HandleStringContent($"package/GetPackageUrl/{args[2]}".ToGetRequest());
Console.WriteLine($"Package URL: {url}");

// This version is built to fail validation. ReleaseBuild doesn't parse as a version and
// VersionName is empty, so stubs/ESubscription answers 400 with two problems. ProductKey Nexo
// passes.
var version = new { ReleaseBuild = "not a version", VersionName = "", VersionType = "Release", Products = new[] { new { ProductKey = "Nexo" } } };

try
{
    // If the functions key is wrong, the answer is 401 before validation, and the catch below is
    // not reached.
    await client.HandleNoContent("api/nexo/publish".ToPostRequest().WithJsonContent(version).WithFunctionsKey(args[1]));
}
catch (ValidationFailedException<ValidationFailedExceptionDetails> e)
{
    Console.WriteLine($"Publish refused: {e.ValidationDetails.Title} ({e.ValidationDetails.Status})");

    foreach (var problem in e.ValidationDetails.Extensions.ValidationProblems)
    {
        Console.WriteLine($"  {problem.PropertyName}: {problem.Message}");
    }
}

try
{
    // Any name with no file in the packages folder gets 404.
    await client.HandleStringContent("package/GetPackageUrl/missing.zip".ToGetRequest());
}
catch (NotFoundException)
{
    Console.WriteLine("Unknown package: NotFoundException");
}
