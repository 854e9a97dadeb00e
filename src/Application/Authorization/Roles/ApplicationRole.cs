using DalleRio.Application.Authorization.Claims;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace DalleRio.Application.Authorization.Roles;

/// <summary>
/// Contains all the claims the role has.
/// </summary>
public class ApplicationRole
{
	public ApplicationRoleTypes Type { get; }
	public string Name { get; }

	public IList<ApplicationClaim> ApplicationClaims { get; } = new List<ApplicationClaim>();

	/// <summary>
	/// Create new instance of a <see cref="DalleRio.Application.Authorization.Roles.ApplicationRole"/> with a <see cref="Type"/> and a <see cref="Name"/>.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="name"></param>
	public ApplicationRole(ApplicationRoleTypes type, string name)
	{
		Type = type;
		Name = name;
	}

	/// <summary>
	/// Includes all <see cref="ApplicationClaims"/> from the passed <see cref="ApplicationRole"/> to this role
	/// </summary>
	internal ApplicationRole Include(ApplicationRole applicationRole)
	{
		return Add(applicationRole.ApplicationClaims);
	}

	/// <summary>
	/// Adds a claim to the role
	/// </summary>
	internal ApplicationRole Add(ApplicationClaim applicationClaim)
	{
		// One claim per type: a later claim of an existing type is ignored even if its value
		// differs, so the first one added wins.
		if (ApplicationClaims.None(i => i.Type == applicationClaim.Type))
		{
			ApplicationClaims.Add(applicationClaim);
		}
		return this;
	}

	/// <summary>
	/// Add all <see cref="Claim"/>s from the type (generated when you create <see cref="ApplicationClaims"/> <br/>
	/// Only adds the <b>root</b> claims of the type
	/// </summary>
	internal ApplicationRole AddFromType(Type type)
	{
		Add(ApplicationClaimsProvider.GetClaims(type));
		return this;
	}

	/// <summary>
	/// Add all <see cref="Claim"/>s from the type (generated when you create <see cref="ApplicationClaims"/> <br/>
	/// Also adds all <b>child</b> claims recursively
	/// </summary>
	internal ApplicationRole AddFromTypeRecursive(Type type)
	{
		Add(ApplicationClaimsProvider.GetClaimsRecursive(type));
		return this;
	}

	/// <summary>
	/// Adds a list of <see cref="ApplicationClaim"/>s if there is no claim already exists with the same type
	/// </summary>
	internal ApplicationRole Add(IEnumerable<ApplicationClaim> applicationClaims)
	{
		// Goes through the single Add, so the same one-per-type rule applies to each claim in
		// order.
		applicationClaims.ToList().ForEach(i => Add(i));
		return this;
	}

	/// <summary>
	/// Removes a claim from the role
	/// </summary>
	internal ApplicationRole Except(Claim claim) => Except(claim.Type);

	/// <summary>
	/// Removes a claim from the role
	/// </summary>
	internal ApplicationRole Except(ApplicationClaim applicationClaim) => Except(applicationClaim.Type);

	/// <summary>
	/// Removes a claim from the role
	/// </summary>
	internal ApplicationRole Except(string type)
	{
		// Only the first claim of the type is removed; since Add keeps one per type, that is the
		// only one.
		var applicationClaim = ApplicationClaims.FirstOrDefault(i => i.Type == type);
		if (applicationClaim.IsNotNull())
		{
			ApplicationClaims.Remove(applicationClaim);
		}
		return this;
	}

	/// <summary>
	/// Create a new instance of a <see cref="ApplicationRole"/>
	/// </summary>
	public static ApplicationRole Create(ApplicationRoleTypes type)
	{
		// The enum member name becomes the role name, which GetRolesFromType uses for ordering.
		return new ApplicationRole(type, type.ToString());
	}
}
