/*
 * Public and private base URLs, read from the BunnyCdn.BaseUrls position.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options.BunnyCdnOptions;

public class BunnyCdnUrlsOptions : IRemoteOptions
{
    public string Position => "BunnyCdn.BaseUrls";

    public string PublicBaseUrl { get; set; }

    public string PrivateBaseUrl { get; set; }
}
