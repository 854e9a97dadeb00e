using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleRio.Application.Authorization.Claims;

/// <summary>
/// Reads the <see cref="ApplicationClaim"/>s declared as public static properties of a class in <see cref="ApplicationClaims"/>
/// </summary>
public static class ApplicationClaimsProvider
{
	/// <summary>
	/// Gets the <b>root</b> claims of the type
	/// </summary>
	public static IEnumerable<ApplicationClaim> GetClaims(Type type)
	{
		return type.GetProperties(BindingFlags.Public | BindingFlags.Static)
			.Where(i => i.PropertyType == typeof(ApplicationClaim))
			.Select(i => (ApplicationClaim)i.GetValue(null))
			.ToList();
	}

	/// <summary>
	/// Gets the claims of the type and of all its <b>child</b> types, recursively
	/// </summary>
	public static IEnumerable<ApplicationClaim> GetClaimsRecursive(Type type)
	{
		return GetClaims(type)
			.Concat(type.GetNestedTypes(BindingFlags.Public).SelectMany(GetClaimsRecursive))
			.ToList();
	}
}
