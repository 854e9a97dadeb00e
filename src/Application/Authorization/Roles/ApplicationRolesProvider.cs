using DalleRio.Application.Authorization.Claims;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleRio.Application.Authorization.Roles;

/// <summary>
/// The provider with all roles of the application
/// </summary>
public static class ApplicationRolesProvider
{
	private static IEnumerable<ApplicationRole>? _systemRoles;
	private static IEnumerable<ApplicationRole>? _connectionRoles;
	private static IEnumerable<ApplicationRole>? _roles;

	/// <summary>
	/// Gets <see cref="ApplicationRole"/> of that type
	/// </summary>
	public static ApplicationRole Get(ApplicationRoleTypes applicationRoleTypes)
	{
		// System roles are searched first, then connection roles, then DalleRio roles; the first
		// match wins. Returns null when no role has the type, which the Claims getter dereferences
		// without a check.
		return SystemRoles.FirstOrDefault(i => i.Type == applicationRoleTypes)
				?? ConnectionRoles.FirstOrDefault(i => i.Type == applicationRoleTypes)
				?? Roles.FirstOrDefault(i => i.Type == applicationRoleTypes)
			;
	}

	/// <summary>
	/// Each list is built by reflection on first use and then cached; concurrent first calls may
	/// build it more than once.
	/// </summary>
	public static IEnumerable<ApplicationRole> SystemRoles => _systemRoles ??= GetRolesFromType(typeof(ApplicationRoles.System));
	public static IEnumerable<ApplicationRole> ConnectionRoles => _connectionRoles ??= GetRolesFromType(typeof(ApplicationRoles.Connections));
	public static IEnumerable<ApplicationRole> Roles => _roles ??= GetRolesFromType(typeof(ApplicationRoles.DalleRio));

	/// <summary>
	/// Gets all <see cref="ApplicationRole"/> of the class of type
	/// </summary>
	private static IEnumerable<ApplicationRole> GetRolesFromType(Type type)
	{
		// Only public static properties typed exactly ApplicationRole are picked up; roles are
		// sorted by Name.
		return type.GetProperties(BindingFlags.Public | BindingFlags.Static)
			.Where(i => i.PropertyType == typeof(ApplicationRole))
			.Select(i => i.GetValue(null) as ApplicationRole)
			.OrderBy(i => i!.Name)
			.ToList()!;
	}
}
