// Example of ZenleZa.WebServices.Client.ESubscription against the e-Subscription stand-in (stubs/ESubscription).
// Usage: dotnet run --project examples/ESubscription -- <service address> <functions key> <package name>
using Microsoft.Extensions.DependencyInjection;
using ZenleZa.WebServices.Client.ESubscription;
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;
using ZenleZa.WebServices.Extensions.Http.Exceptions;

// The client takes the factory itself, so a bare service collection with only AddHttpClient is
// enough here.
var factory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
var client = new ESubscriptionClient(factory, new ESubscriptionConfiguration(args[0], "ESubscriptionExample", "1.0"));

// args[2] names a package. Against stubs/ESubscription it has to be a file in the --packages
// folder, because any other name gets 404.
var info = await client.Nexo.GetPackageInfo(args[2]);
Console.WriteLine($"Nexo.GetPackageInfo: {info.SizeInBytes} bytes at {info.PackageUrl}");

var product = new PublishNewVersionProductDto("Nexo", "nexo", "Nowa wersja", "Pełny opis", "");
await client.Nexo.PublishNewVersion(new PublishNewVersionDto("52.1.0.1234", "52.1", "Release", "nexo 52.1", "Opis", "Pełny opis", "", [product]), args[1]);
Console.WriteLine("Nexo.PublishNewVersion: published 52.1");

// This call runs after the publish above, so there is a latest version to report. Before any
// publish, stubs/ESubscription answers 204.
var latest = await client.Nexo.GetLatestVersions();
Console.WriteLine($"Nexo.GetLatestVersions: version {latest.Version} of {latest.ModificationDate:u}");

foreach (var version in latest.Products)
{
    Console.WriteLine($"  {version.Product} {version.VersionName} ({version.ReleaseBuild})");
}

Console.WriteLine($"Gt.GetPackageUrl: {await client.Gt.GetPackageUrl(args[2])}");

try
{
    // When the key doesn't match, stubs/ESubscription answers 401 before any validation, so the
    // empty fields here are never checked.
    await client.Nexo.PublishNewVersion(new PublishNewVersionDto("52.2.0.1", "52.2", "Release", "", "", "", "", [product]), "wrong key");
}
catch (UnauthorizedException)
{
    Console.WriteLine("Wrong functions key: UnauthorizedException");
}
