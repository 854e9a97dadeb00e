using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options;

/// <summary>
/// Bound from the "DalleRioConnectApp" section.
/// </summary>
public class DalleRioConnectAppOptions : IRemoteOptions
{
    public string Position => "DalleRioConnectApp";

    public string SetupDownloadUrl { get; set; }
}
