/*
 * Options read from the Apicbase position; each property holds one endpoint URL, from the
 * authorization-code step through to fetching menus.
 */
using DalleRio.Application.Options;

namespace DalleRio.Application.Common.Options;

public class ApicbaseUrlOptions : IRemoteOptions
{
    public string Position => "Apicbase";

    public string AuthorizationCodeUrl { get; set; }

    public string TokenUrl { get; set; }

    public string CheckTokenUrl { get; set; }

    public string RefreshTokenUrl { get; set; }

    public string GetMenusUrl { get; set; }
}
