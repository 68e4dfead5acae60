/*
 * Contract for asynchronously looking up a package's URL by its name.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Modules.Gt;

public interface IGtClient
{
    Task<string> GetPackageUrl(string packageName);
}
