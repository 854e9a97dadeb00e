using System;
using System.Linq;
using System.Security.Claims;

namespace DalleRio.Application.Authorization.Claims;

/// <summary>
/// Object containing a application claims type with a corresponding value<br/>
/// <see cref="Type"/> is the claim type<br/>
/// <see cref="Value"/> is the claim value<br/>
/// </summary>
public sealed class ApplicationClaim
{
	public string Type { get; set; } = null!;
	public string Value { get; set; } = null!;

	public ApplicationClaim() { }

	private ApplicationClaim(string type, string value)
	{
		Type = type;
		Value = value;
	}

	/// <summary>
	/// Returns a new claim of the same type with the passed <paramref name="value"/>.
	/// </summary>
	public ApplicationClaim WithValue(string value) => new (Type, value);

	/// <summary>
	/// Gets whether the claim is one of the default .NET claim types or one of the application default types
	/// </summary>
	public bool IsDefaultClaim() => ApplicationClaims.DefaultClaimTypes.Contains(Type);

	/// <summary>
	/// Returns whether the claim principal has the claim, if set, with the corresponding value
	/// </summary>
	public bool Authorize(ApplicationClaimsPrincipal claimsPrincipal)
	{
		if (claimsPrincipal.IsNull()) return false;

		// An empty value means "any value of this type"; otherwise the value must match exactly,
		// case-sensitively.
		if (Value.IsNullOrEmpty() && claimsPrincipal.HasClaim(c => c.Type == Type))
		{
			return true;
		}
		if (!Value.IsNullOrEmpty() && claimsPrincipal.HasClaim(c => c.Type == Type && c.Value.Equals(Value)))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Create a new instance of an <see cref="ApplicationClaim"/> with a <see cref="Type"/> (leaves the <see cref="Value"/> empty)
	/// </summary>
	public static ApplicationClaim For(string type) => new ApplicationClaim(type, string.Empty);

	/// <summary>
	/// Create a new instance of an <see cref="ApplicationClaim"/> with a <see cref="Type"/> and <see cref="Value"/>
	/// </summary>
	public static ApplicationClaim For(string type, string value) => new ApplicationClaim(type, value);

	/// <summary>
	/// Create a new instance of an <see cref="ApplicationClaim"/> from a <see cref="System.Security.Claims.Claim"/>
	/// </summary>
	public static ApplicationClaim For(Claim claim) => new ApplicationClaim(claim.Type, claim.Value);

	/// <summary>
	/// Transforms the <see cref="ApplicationClaim"/> to a <see cref="System.Security.Claims.Claim"/> using the <see cref="Type"/> and <see cref="Value"/>.
	/// </summary>
	public Claim ToClaim()
	{
		return new Claim(
			type: Type,
			value: Value,
			valueType: int.TryParse(Value, out _) ? ClaimValueTypes.Integer64 : ClaimValueTypes.String
		);
	}
}
