/*
 * Response shape for package info: the package size in bytes and its URL.
 */
namespace ZenleZa.WebServices.Client.ESubscription.Modules.Nexo.Dto;

public record GetPackageInfoDto(long SizeInBytes, string PackageUrl);
