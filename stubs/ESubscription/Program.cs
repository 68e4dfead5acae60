// Stand-in for the e-Subscription web service, which can't be had here. It serves on 127.0.0.1 the
// calls that ZenleZa.WebServices.Client.ESubscription makes: package info and download links from the
// files in the --packages folder, versions published to it (--functions-key guards publishing) and the
// latest of them. Start: dotnet run --project stubs/ESubscription -- --urls http://127.0.0.1:5080
//        --packages <folder> --functions-key <key>
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var packages = Path.GetFullPath(app.Configuration["packages"] ?? "packages");
var functionsKey = app.Configuration["functions-key"] ?? "";
var latest = new ConcurrentDictionary<string, object>();
var version = 0;
var modificationDate = DateTime.UtcNow;

string PackagePath(string name) => Path.Combine(packages, Path.GetFileName(name));
string PackageUrl(HttpRequest request, string name) => $"{request.Scheme}://{request.Host}/packages/{Uri.EscapeDataString(name)}";

app.MapGet("/api/v2/package/info/{name}", (string name, HttpRequest request) =>
    File.Exists(PackagePath(name))
        ? Results.Json(new { SizeInBytes = new FileInfo(PackagePath(name)).Length, PackageUrl = PackageUrl(request, name) })
        : Results.NotFound());

app.MapGet("/package/GetPackageUrl/{name}", (string name, HttpRequest request) =>
    File.Exists(PackagePath(name)) ? Results.Text(PackageUrl(request, name)) : Results.NotFound());

app.MapGet("/packages/{name}", (string name) =>
    File.Exists(PackagePath(name)) ? Results.File(PackagePath(name), "application/octet-stream") : Results.NotFound());

app.MapPost("/api/nexo/publish", (HttpRequest request, PublishedVersion dto) =>
{
    if (request.Headers["x-functions-key"] != functionsKey)
    {
        return Results.Unauthorized();
    }

    var problems = new List<object>();

    if (string.IsNullOrWhiteSpace(dto.VersionName))
    {
        problems.Add(new { ProblemKey = "Required", PropertyName = nameof(dto.VersionName), Message = "Nazwa wersji jest wymagana." });
    }

    if (!Version.TryParse(dto.ReleaseBuild, out _))
    {
        problems.Add(new { ProblemKey = "InvalidFormat", PropertyName = nameof(dto.ReleaseBuild), Message = $"'{dto.ReleaseBuild}' nie jest numerem wersji." });
    }

    foreach (var product in dto.Products ?? [])
    {
        if (product.ProductKey != "Nexo")
        {
            problems.Add(new { ProblemKey = "UnknownProduct", PropertyName = nameof(product.ProductKey), Message = $"Nieznany produkt '{product.ProductKey}'." });
        }
    }

    if (problems.Count > 0)
    {
        return Results.Json(new { Type = "ValidationFailed", Title = "Validation failed", Status = 400, Extensions = new { ValidationProblems = problems } }, statusCode: 400);
    }

    foreach (var product in dto.Products ?? [])
    {
        latest[product.ProductKey] = new
        {
            Product = product.ProductKey, product.Title, product.Description, product.FullVersionDescription,
            dto.VersionName, dto.ReleaseBuild, dto.VersionType, product.Condition
        };
    }

    Interlocked.Increment(ref version);
    modificationDate = DateTime.UtcNow;

    return Results.NoContent();
});

app.MapGet("/api/nexo/latest", () =>
    latest.IsEmpty ? Results.NoContent() : Results.Json(new { ModificationDate = modificationDate, Version = version, Products = latest.Values }));

app.Run();

record PublishedProduct(string ProductKey, string Title, string Description, string FullVersionDescription, string Condition);

record PublishedVersion(string ReleaseBuild, string VersionName, string VersionType, IEnumerable<PublishedProduct> Products);
