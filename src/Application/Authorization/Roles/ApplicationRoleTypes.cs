using System;

namespace DalleRio.Application.Authorization.Roles;

/// <summary>
/// The DalleRio roles; claims carry them as a number, so several can be combined.
/// </summary>
[Flags]
public enum ApplicationRoleTypes : long
{
	/// <summary>
	/// No role expansion: the user holds only the claims in the token
	/// </summary>
	Explicit = 0,

	/// <summary>
	/// The role of a token without a role claim
	/// </summary>
	Employee = 1,
	Manager = 2,
	Admin = 4,
	Worker = 8,
	DalleRioConnect = 16,
	DalleRioLegacy = 32
}
