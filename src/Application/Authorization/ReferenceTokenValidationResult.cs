namespace DalleRio.Application.Authorization;

/// <summary>
/// Result of a reference token validation enum
/// </summary>
public enum ReferenceTokenValidationResult
{
	/// <summary>
	/// The reference token is there and has not expired
	/// </summary>
	Valid,

	/// <summary>
	/// There was no reference token found with searched supplied
	/// </summary>
	Invalid,

	/// <summary>
	/// The reference token is there but has expired
	/// </summary>
	Expired
}
