/*
 * Base URLs for the Fiskaly KassenSichV and DSFinVK APIs; both have initializer defaults that
 * apply unless configuration sets other values.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options;

public class FiskalyOptions : IRemoteOptions
{
    public string Position => "FiskalyApi";

    public string KassenSichVApiUrl { get; set; } = "https://kassensichv-middleware.fiskaly.com/api/v2/";

    public string DSFinVKApiUrl { get; set; } = "https://dsfinvk.fiskaly.com/api/v1/";
}
