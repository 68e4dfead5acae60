/*
 * Record carrying one product's key, title, descriptions and condition for publishing a version.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

public record PublishNewVersionProductDto(
    string ProductKey,
    string Title,
    string Description,
    string FullVersionDescription,
    string Condition
);
