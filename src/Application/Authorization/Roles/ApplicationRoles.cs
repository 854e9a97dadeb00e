/*
 * Builds every role once as a static property by chaining claim additions, inclusions of an
 * earlier role and exclusions onto ApplicationRole.Create. Within one class, static initializers
 * run in textual order, so Employee is built before Manager includes it and Manager before Admin;
 * moving a property above one it includes would pass null to Include.
 */
using DalleRio.Application.Authorization.Claims;

namespace DalleRio.Application.Authorization.Roles;

/// <summary>
/// All roles of the application, one for every <see cref="ApplicationRoleTypes"/> member, read by <see cref="ApplicationRolesProvider"/>
/// </summary>
public static class ApplicationRoles
{
	public static class System
	{
		public static ApplicationRole Explicit { get; } = ApplicationRole.Create(ApplicationRoleTypes.Explicit);

		public static ApplicationRole Worker { get; } = ApplicationRole.Create(ApplicationRoleTypes.Worker)
			.Add(ApplicationClaims.System.Worker)
			.AddFromType(typeof(ApplicationClaims.User));
	}

	public static class Connections
	{
		/// <summary>
		/// Claims keep the order in which they are added.
		/// </summary>
		public static ApplicationRole DalleRioConnect { get; } = ApplicationRole.Create(ApplicationRoleTypes.DalleRioConnect)
			.Add(ApplicationClaims.Connections.DalleRioConnect)
			.Add(ApplicationClaims.Auth.RefreshReferenceToken);

		public static ApplicationRole DalleRioLegacy { get; } = ApplicationRole.Create(ApplicationRoleTypes.DalleRioLegacy)
			.Add(ApplicationClaims.Connections.DalleRioLegacy);
	}

	/// <summary>
	/// Each role includes the one above it, so they are created in this order
	/// </summary>
	public static class DalleRio
	{
		/// <summary>
		/// AddFromType takes only the root claims of Order, so nested ones such as
		/// Order.Status.Upgrade are left to Manager.
		/// </summary>
		public static ApplicationRole Employee { get; } = ApplicationRole.Create(ApplicationRoleTypes.Employee)
			.AddFromType(typeof(ApplicationClaims.Order));

		/// <summary>
		/// Except comes after the Settings claims are added and removes Settings.Organisation
		/// again; Admin adds it back after including Manager.
		/// </summary>
		public static ApplicationRole Manager { get; } = ApplicationRole.Create(ApplicationRoleTypes.Manager)
			.Include(Employee)
			.AddFromTypeRecursive(typeof(ApplicationClaims.Order))
			.AddFromTypeRecursive(typeof(ApplicationClaims.Finance))
			.AddFromTypeRecursive(typeof(ApplicationClaims.Loyalty))
			.AddFromType(typeof(ApplicationClaims.Marketing))
			.AddFromType(typeof(ApplicationClaims.Modules))
			.AddFromType(typeof(ApplicationClaims.Settings))
			.Except(ApplicationClaims.Settings.Organisation);

		public static ApplicationRole Admin { get; } = ApplicationRole.Create(ApplicationRoleTypes.Admin)
			.Include(Manager)
			.Add(ApplicationClaims.Settings.Organisation)
			.AddFromType(typeof(ApplicationClaims.User))
			.AddFromType(typeof(ApplicationClaims.System.User))
			.AddFromTypeRecursive(typeof(ApplicationClaims.DalleRio));
	}
}
