using System;

namespace DalleRio.Application.Authorization;

/// <summary>
/// Object containing the reference token values
/// </summary>
public class ApplicationReferenceToken
{
	/// <summary>
	/// The reference token
	/// </summary>
	public string Token { get; set; } = null!;

	/// <summary>
	/// The user id of the user the reference token is for
	/// </summary>
	public Guid UserId { get; set; }

	/// <summary>
	/// Datetime the reference token expires
	/// </summary>
	public DateTime Expires { get; set; }
}

public static class ReferenceTokenExtension
{
	/// <summary>
	/// One second of grace: a token is still valid up to a second after Expires. Expires is
	/// compared to UtcNow, so it must be stored in UTC.
	/// </summary>
	public static bool IsExpired(this ApplicationReferenceToken referenceToken)
	{
		return referenceToken.Expires.AddSeconds(1) < DateTime.UtcNow;
	}

	/// <summary>
	/// True from 15 minutes before expiry onward, and also for tokens that have already expired.
	/// </summary>
	public static bool ShouldBeRefreshed(this ApplicationReferenceToken referenceToken)
	{
		return referenceToken.Expires.AddMinutes(-15) < DateTime.UtcNow;
	}

	public static ReferenceTokenValidationResult Validate(this ApplicationReferenceToken referenceToken)
	{
		// Null is reported as Invalid; any non-null token is either Valid or Expired.
		if (referenceToken.IsNull()) return ReferenceTokenValidationResult.Invalid;
		if (!referenceToken.IsExpired()) return ReferenceTokenValidationResult.Valid;
		return ReferenceTokenValidationResult.Expired;
	}
}
