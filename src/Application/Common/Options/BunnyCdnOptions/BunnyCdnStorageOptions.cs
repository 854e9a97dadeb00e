/*
 * Holds the storage API token plus separate public and private zone details; unlike the other
 * option classes here, it implements IOptions rather than IRemoteOptions.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options.BunnyCdnOptions;

/// <summary>
///     The options for interacting with the Bunny CDN Storage Api.
///     https://docs.bunny.net/reference/storage-api
/// </summary>
public class BunnyCdnStorageOptions : IOptions
{
    public string Position => "BunnyCdn.Storage";

    public string ApiToken { get; set; }

    public ZoneInformation PublicZoneInformation { get; set; }

    public ZoneInformation PrivateZoneInformation { get; set; }
}

/// <summary>
/// Per-zone settings: pull zone name, storage zone name, access key and token.
/// </summary>
public class ZoneInformation
{
    public string PullZoneName { get; set; }

    public string StorageZoneName { get; set; }

    public string AccessKey { get; set; }

    public string Token { get; set; }
}
