using DalleRio.Application.Authorization.Claims;
using DalleRio.Application.Authorization.Roles;
using DalleRio.Application.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace DalleRio.Application.Authorization;

/// <summary>
/// Object similar to the default <see cref="ClaimsPrincipal"/> but with better auto-completion
/// and full access to all <see cref="ApplicationClaims"/>
/// </summary>
public class ApplicationClaimsPrincipal : ClaimsPrincipal
{
	// Private fields
	private Guid? _userId;
	private Guid? _organisationId;
	private IEnumerable<Guid>? _storeIds;
	private string? _userName;
	private string? _email;
	private ApplicationRoleTypes? _applicationRoleTypes;
	private List<Claim>? _claims;

	/// <summary>
	/// Create instance with a <see cref="ClaimsPrincipal"/>
	/// </summary>
	/// <param name="user"></param>
	public ApplicationClaimsPrincipal(ClaimsPrincipal user) : base(user ?? new ClaimsPrincipal())
	{
	}

	/// <summary>
	/// Create instance with a list of <see cref="Claim"/>
	/// </summary>
	/// <param name="claims"></param>
	public ApplicationClaimsPrincipal(IEnumerable<Claim> claims) : base(claims.IsNotNull() ? new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt")) : new ClaimsPrincipal())
	{
	}

	/// <summary>
	/// The user behind this object is authenticated and has valid jwt token 
	/// </summary>
	public bool IsAuthenticated => Identity?.IsAuthenticated ?? false;

	/// <summary>
	/// The Id of the user (sub)
	/// </summary>
	public Guid? UserId
	{
		get
		{
			if (!IsAuthenticated) return null;
			// Parsed once and cached; a "sub" value that is not a GUID throws a FormatException
			// here rather than returning null.
			return _userId ??= HasClaim("sub") ? Guid.Parse(FindFirstValue("sub")!) : null;
		}
	}

	/// <summary>
	/// List of Store Ids the user has access to
	/// </summary>
	public IEnumerable<Guid> StoreIds
	{
		get
		{
			if (!IsAuthenticated) return new List<Guid>();
			// The claim holds GUIDs joined by ";" (see Builders.StoreIds); empty or unparsable
			// entries are dropped, so "a;;b" with two valid GUIDs gives two ids. The parsed list
			// is cached for the lifetime of this object.
			return _storeIds ??= HasClaim(ApplicationClaims.System.StoreIds.Type)
				? FindFirstValue(ApplicationClaims.System.StoreIds.Type)!.Split(";")
					.Where(i => i.IsNotNullOrWhiteSpace())
					.Where(i => Guid.TryParse(i, out _))
					.Select(i => Guid.Parse(i))
					.ToList()
				: new List<Guid>();
		}
	}

	/// <summary>
	/// The Organisation Id the user has access to
	/// </summary>
	public Guid? OrganisationId
	{
		get
		{
			if (!IsAuthenticated) return null;
			// Guid.Empty is treated as no organisation, so an all-zero id never matches in
			// CanAccessOrganisation.
			return _organisationId ??= HasClaim(ApplicationClaims.System.OrganisationId.Type) && Guid.TryParse(FindFirstValue(ApplicationClaims.System.OrganisationId.Type), out var result) && result != Guid.Empty
				 ? result
				 : null;
		}
	}

	/// <summary>
	/// The DalleRio roles the user authenticated with has
	/// </summary>
	public ApplicationRoleTypes Role
	{
		get
		{
			// Unauthenticated users get Explicit, which makes Claims skip role expansion.
			if (!IsAuthenticated) return ApplicationRoleTypes.Explicit;
			// Reads the role through the base lookup, not the overridden Claims, because Claims
			// itself calls Role and would recurse. A missing role claim falls back to Employee; a
			// non-numeric value throws.
			return _applicationRoleTypes ??= base.HasClaim(i => i.Type == ApplicationClaims.System.Role.Type)
				? (ApplicationRoleTypes)long.Parse(base.FindFirst(ApplicationClaims.System.Role.Type)!.Value)
				: ApplicationRoleTypes.Employee;
		}
	}

	public string? UserName
	{
		get
		{
			// Unlike the other properties this does not check IsAuthenticated; a missing claim
			// yields an empty string, which is cached like a real value.
			return _userName ??= HasClaim("name") ? FindFirstValue("name")! : string.Empty;
		}
	}

	public string? Email
	{
		get
		{
			return _email ??= HasClaim("email") ? FindFirstValue("email")! : string.Empty;
		}
	}

	#region HasClaim(...)

	private string? FindFirstValue(string type) => FindFirst(type)?.Value;

	/// <summary>
	/// Gets the claims from the <see cref="ClaimsPrincipal"/> and adds the claims of the selected DalleRio roles.<br />
	/// A role claim is only added when no existing claim has the same claim type (and, if the role claim has a value,
	/// the same value).<br />
	/// If the user has different DalleRio roles, they all will be added as claims.
	/// </summary>
	public override IEnumerable<Claim>? Claims
	{
		get
		{
			if (_claims.IsNull())
			{
				// Built once per instance: claims added to the underlying identity after the first
				// read are not seen by this object's HasClaim or FindFirst overrides.
				_claims = base.Claims.ToList() ?? new List<Claim>();

				// Explicit means the user holds only the claims in the token; no role claims are
				// merged.
				if (Role != ApplicationRoleTypes.Explicit)
				{
					foreach (var applicationRoleType in Enum.GetValues<ApplicationRoleTypes>())
					{
						// Role is a flags value, so every role whose bits are all set in it is
						// expanded, including any combined or zero-valued members of the enum.
						if (IsInRole(applicationRoleType))
						{
							foreach (var roleClaim in ApplicationRolesProvider.Get(applicationRoleType).ApplicationClaims)
							{
								// A role claim without a value is skipped if any claim of that
								// type exists; a valued one only if that exact type and value
								// exist, so different values of one type can coexist.
								if (!_claims.Any(i => i.Type == roleClaim.Type && (roleClaim.Value.IsNullOrWhiteSpace() || i.Value == roleClaim.Value)))
								{
									_claims.Add(roleClaim.ToClaim());
								}
							}
						}
					}
				}
			}
			return _claims;
		}
	}

	/// <summary>
	/// Returns true when the user has access to the selected storeId
	/// </summary>
	/// <param name="storeId"></param>
	/// <returns></returns>
	public bool CanAccessStore(Guid storeId)
	{
		// The all-stores claim bypasses the store list, so it grants access even when the
		// store-ids claim is empty.
		if (HasClaim(ApplicationClaims.User.AccessAllStores)) { return true; }
		return StoreIds.Contains(storeId);
	}

	/// <summary>
	/// Ensures the user has access to the selected storeId
	/// </summary>
	/// <exception cref="UnauthorizedException">Thrown when the user has no access to the selected store</exception>
	public void EnsureAccessToStore(Guid storeId)
	{
		if (!CanAccessStore(storeId))
		{
			throw new UnauthorizedException("", "You do not have access to this store".AsList());
		}
	}

	/// <summary>
	/// Returns true when the user has access to the selected organisationId
	/// </summary>
	public bool CanAccessOrganisation(Guid organisationId)
	{
		if (HasClaim(ApplicationClaims.User.AccessAllOrganisations)) { return true; }
		// Without the all-organisations claim a user can only reach the single organisation in
		// their token.
		return OrganisationId != null && OrganisationId.Value == organisationId;
	}

	/// <summary>
	/// Ensures the user has access to the selected organisationId
	/// </summary>
	/// <exception cref="UnauthorizedException">Thrown when the user has no access to the selected organisation</exception>
	public void EnsureAccessToOrganisation(Guid organisationId)
	{
		if (!CanAccessOrganisation(organisationId))
		{
			throw new UnauthorizedException("", "You do not have access to this organisation".AsList());
		}
	}

	/// <inheritdoc />
	public override bool HasClaim(Predicate<Claim> match) => Claims.FirstOrDefault(i => match(i)).IsNotNull();

	/// <inheritdoc />
	public override bool HasClaim(string type, string value) => Claims.FirstOrDefault(i => i.Type == type && i.Value == value).IsNotNull();

	/// <inheritdoc />
	public bool HasClaim(string type) => Claims.FirstOrDefault(i => i.Type == type).IsNotNull();

	/// <summary>
	/// Returns true if the user has the claims of the selected role
	/// </summary>
	/// <returns></returns>
	public bool IsInRole(ApplicationRoleTypes applicationRoleType)
	{
		// HasFlag is true when all bits of the argument are set, so a zero-valued role is always
		// reported as held.
		return Role.HasFlag(applicationRoleType);
	}

	/// <inheritdoc />
	public override IEnumerable<Claim> FindAll(Predicate<Claim> match) => Claims.Where(i => match(i)).ToList();
	/// <inheritdoc />
	public override IEnumerable<Claim> FindAll(string type) => Claims.Where(i => i.Type == type).ToList();

	/// <inheritdoc />
	public override Claim? FindFirst(Predicate<Claim> match) => Claims.FirstOrDefault(i => match(i));
	/// <inheritdoc />
	public override Claim? FindFirst(string type) => Claims.FirstOrDefault(i => i.Type == type);

	#endregion

	/// <summary>
	/// Returns true if the user has the exact <see cref="ApplicationClaim"/>
	/// </summary>
	/// <param name="applicationClaim">The type of claim and the value of the claim</param>
	public bool HasClaim(ApplicationClaim applicationClaim)
	{
		// A claim with no value matches any claim of that type, whatever its value.
		if (applicationClaim.Value.IsNullOrWhiteSpace())
		{
			return HasClaim(applicationClaim.Type);
		}
		return HasClaim(applicationClaim.Type, applicationClaim.Value);
	}

	/// <summary>
	/// Returns true if the user has the exact <see cref="ApplicationClaim"/>
	/// </summary>
	/// <param name="applicationClaim">The type of claim and the value of the claim</param>
	public bool Authorize(ApplicationClaim applicationClaim) => applicationClaim.Authorize(this);
}
