namespace DalleRio.Application.Common.BunnyCdn;

/// <summary>
/// Access token for a CDN path.
/// </summary>
public class TokenViewModel
{
    public string Token { get; set; }

    /// <summary>
    ///     The path which for the permission.
    /// </summary>
    public string TokenPath { get; set; }

    /// <summary>
    ///     The time after the token expires in dutch timezone.
    /// </summary>
    public long ExpiresAt { get; set; }
}
