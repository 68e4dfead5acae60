/*
 * Wraps the latest-versions response: a modification date, a version number and the product
 * entries.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

public record NexoLatestVersionsDto(DateTime ModificationDate, int Version, IEnumerable<NexoLatestVersionDto> Products);
