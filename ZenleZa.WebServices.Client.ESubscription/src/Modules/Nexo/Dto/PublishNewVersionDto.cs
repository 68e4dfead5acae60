/*
 * Request body for publishing a new version: release and descriptive fields plus the related
 * product entries.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto
{
    public record PublishNewVersionDto(string ReleaseBuild, string VersionName, string VersionType, string Title, string Description, string FullVersionDescription, string Condition, IEnumerable<PublishNewVersionProductDto> Products)
    {
    }
}
