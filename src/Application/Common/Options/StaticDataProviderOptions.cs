/*
 * Holds a single API URL, read from the StaticDataProvider position.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options;

public class StaticDataProviderOptions : IRemoteOptions
{
    public string Position => "StaticDataProvider";

    public string ApiUrl { get; set; }
}
