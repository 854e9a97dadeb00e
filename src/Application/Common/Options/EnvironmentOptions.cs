/*
 * Base URL and domain for the environment; Domain keeps its initializer value unless configuration
 * supplies another.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options;

public class EnvironmentOptions : IRemoteOptions
{
    public string Position => "Environment";

    public string BaseUrl { get; set; }

    public string Domain { get; set; } = "v3.pos-backoffice.example";
}
