/*
 * Describes one product's latest version entry, using the shared Product type plus version and
 * descriptive texts.
 */
using ZenleZa.Common.Product;

namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

public record NexoLatestVersionDto(Product Product, string Title, string Description, string FullVersionDescription, string VersionName, string ReleaseBuild, string VersionType, string Condition);
