/*
 * Nexo module contract: package info by name, publishing a version with a functions key, and
 * latest versions.
 */
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo;

public interface INexoClient
{
    Task<GetPackageInfoDto> GetPackageInfo(string packageName);
    Task PublishNewVersion(PublishNewVersionDto dto, string functionsKey);
    Task<NexoLatestVersionsDto> GetLatestVersions();
}
