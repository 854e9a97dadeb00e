/*
 * Defines the fixed catalogue of claim types the application checks, as ApplicationClaim instances
 * grouped into nested static classes whose dotted type strings follow the nesting, such as
 * Order.Status.Upgrade holding "order.status.upgrade". Each catalogue entry is made with
 * ApplicationClaim.For(type) and so has an empty Value, which ApplicationClaim.Authorize and the
 * principal's HasClaim(ApplicationClaim) treat as "any claim of this type, whatever its value".
 * The Builders produce valued claims in the text format that ApplicationClaimsPrincipal later
 * parses for its role, organisation and store ids. DefaultClaimTypes lists the types that
 * ApplicationClaim.IsDefaultClaim recognises.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using DalleRio.Application.Authorization.Roles;

namespace DalleRio.Application.Authorization.Claims;

/// <summary>
/// The container for all DalleRio application claims
/// </summary>
public static class ApplicationClaims
{
	/// <summary>
	/// Mixes plain identity claim names with three system types; the system entries are read from
	/// the System class, so renaming one of those claims also updates this list.
	/// </summary>
	public static IEnumerable<string> DefaultClaimTypes = new[]
	{
		"name",
		"given_name",
		"family_name",
		"email",
		"email_verified",
		System.OrganisationId.Type,
		System.Role.Type,
		System.StoreIds.Type
	};

	/// <summary>
	/// Inside ApplicationClaims the name System resolves to this nested class, not the framework
	/// namespace, so a framework type written with a System. qualifier here would need
	/// global::System; Guid still resolves through the using directive.
	/// </summary>
	public static class System
	{
		/// <summary>
		/// Prefix holds only this group's own segment; the claim strings below are full literals
		/// and are not built from it, so changing Prefix changes no claim type.
		/// </summary>
		public const string Prefix = "system";
		/// <summary>
		/// Each property is initialised once, so every access returns the same shared instance;
		/// WithValue gives a valued copy. ApplicationClaimsPrincipal.Role reads this type with
		/// long.Parse and casts it to ApplicationRoleTypes, falling back to Employee when the claim
		/// is absent.
		/// </summary>
		public static ApplicationClaim Role { get; } = ApplicationClaim.For("system.role");
		/// <summary>
		/// The principal returns a null OrganisationId when this claim's value is not a Guid or is
		/// Guid.Empty.
		/// </summary>
		public static ApplicationClaim OrganisationId { get; } = ApplicationClaim.For("system.oid");
		/// <summary>
		/// ApplicationClaimsPrincipal.StoreIds reads the first claim of this type and splits its
		/// value on semicolons, dropping blank entries and entries that are not Guids, so an empty
		/// value yields an empty list.
		/// </summary>
		public static ApplicationClaim StoreIds { get; } = ApplicationClaim.For("system.sids");
		public static ApplicationClaim Worker { get; } = ApplicationClaim.For("system.worker");

		/// <summary>
		/// Distinct from the top-level User class; outside this block ApplicationClaims.User refers
		/// to that one. UserPrefix is a separate constant and is not part of these claim strings,
		/// which start with system.user.
		/// </summary>
		public static class User
		{
			public const string UserPrefix = "user";
			public static ApplicationClaim IsDalleRioEmployee { get; } = ApplicationClaim.For("system.user.employee");
			public static ApplicationClaim ManageDalleRioUser { get; } = ApplicationClaim.For("system.user.manage");
		}

		/// <summary>
		/// Contains all builders for creating a <see cref="ApplicationClaim"/> with custom values
		/// </summary>
		public static class Builders
		{
			/// <summary>
			/// Builds the DalleRio <see cref="System.Role"/> <see cref="ApplicationClaim"/>
			/// </summary>
			public static ApplicationClaim Role(ApplicationRoleTypes applicationRoleType) => ApplicationClaim.For("system.role", ((long)applicationRoleType).ToString());

			/// <summary>
			/// Builds the DalleRio <see cref="System.OrganisationId"/> <see cref="ApplicationClaim"/>
			/// </summary>
			public static ApplicationClaim OrganisationId(Guid organisationId) => ApplicationClaim.For("system.oid", organisationId.ToString());

			/// <summary>
			/// Builds the DalleRio <see cref="System.StoreIds"/> <see cref="ApplicationClaim"/>
			/// </summary>
			public static ApplicationClaim StoreIds(params Guid[] storeIds) => ApplicationClaim.For("system.sids", storeIds.Length != 0 ? string.Join(";", storeIds) : string.Empty);
		}
	}

	public static class Connections
	{
		public const string Prefix = "connections";
		public static ApplicationClaim DalleRioConnect { get; } = ApplicationClaim.For("connections.dallerioconnect");

		public static ApplicationClaim DalleRioLegacy { get; } = ApplicationClaim.For("connections.dalleriolegacy");
	}

	/// <summary>
	/// CanAccessStore and CanAccessOrganisation in ApplicationClaimsPrincipal check these types by
	/// name only, so holding user.stores.all or user.organisation.all with any value bypasses the
	/// per-store or per-organisation id comparison.
	/// </summary>
	public static class User
	{
		public const string Prefix = "user";
		public static ApplicationClaim AccessAllStores { get; } = ApplicationClaim.For("user.stores.all");
		public static ApplicationClaim AccessAllOrganisations { get; } = ApplicationClaim.For("user.organisation.all");
	}

	public static class Auth
	{
		public const string Prefix = "auth";
		public static ApplicationClaim RefreshReferenceToken { get; } = ApplicationClaim.For("auth.token.refresh");
	}

	public static class Order
	{
		public const string Prefix = "order";
		public static ApplicationClaim Create { get; } = ApplicationClaim.For("order.create");
		public static ApplicationClaim Complete { get; } = ApplicationClaim.For("order.complete");
		public static ApplicationClaim Cancel { get; } = ApplicationClaim.For("order.cancel");
		public static ApplicationClaim Edit { get; } = ApplicationClaim.For("order.edit");
		public static ApplicationClaim BulkComplete { get; } = ApplicationClaim.For("order.bulk-complete");

		/// <summary>
		/// Status nests one level deeper, so its Prefix is just status while its claim types carry
		/// the full order.status path.
		/// </summary>
		public static class Status
		{
			public const string Prefix = "status";
			public static ApplicationClaim Upgrade { get; } = ApplicationClaim.For("order.status.upgrade");
			public static ApplicationClaim Downgrade { get; } = ApplicationClaim.For("order.status.downgrade");
		}
	}

	/// <summary>
	/// Finance.Employee and Finance.Order start their types with finance., so they never collide
	/// with the top-level order.* types even though the class names match.
	/// </summary>
	public static class Finance
	{
		public const string Prefix = "finance";

		public static ApplicationClaim Reports { get; } = ApplicationClaim.For("finance.reports");
		public static ApplicationClaim ReportsExport { get; } = ApplicationClaim.For("finance.reports.export");
		public static ApplicationClaim DayClosure { get; } = ApplicationClaim.For("finance.dayclosure");
		public static ApplicationClaim ManuallyOpenDrawer { get; } = ApplicationClaim.For("finance.manually-open-drawer");
		public static ApplicationClaim CreateInvoices { get; } = ApplicationClaim.For("finance.create-invoices");
		public static ApplicationClaim InvoiceAdministration { get; } = ApplicationClaim.For("finance.invoice-administration");
		public static ApplicationClaim AddPurchaseReceipt { get; } = ApplicationClaim.For("finance.add-purchase-receipt");


		public static class Employee
		{
			public const string Prefix = "employee";

			public static ApplicationClaim Mutation { get; } = ApplicationClaim.For("finance.employee.mutation");
			public static ApplicationClaim MutationShift { get; } = ApplicationClaim.For("finance.employee.mutation.shift");
			public static ApplicationClaim MutationWallet { get; } = ApplicationClaim.For("finance.employee.mutation.wallet");
			public static ApplicationClaim Shift { get; } = ApplicationClaim.For("finance.employee.shift");
		}

		public static class Overrule
		{
			public const string Prefix = "overrule";

			public static ApplicationClaim DiscountSettings { get; } = ApplicationClaim.For("finance.overrule.discount-settings");
			public static ApplicationClaim ProductPrices { get; } = ApplicationClaim.For("finance.overrule.product-prices");
		}

		/// <summary>
		/// Within Finance the unqualified name Order resolves to this nested class rather than the
		/// top-level Order group.
		/// </summary>
		public static class Order
		{
			public const string Prefix = "order";

			public static class Payment
			{
				public const string Prefix = "payment";
				public static ApplicationClaim Mutation { get; } = ApplicationClaim.For("finance.order.payment.mutation");
			}
		}
	}

	public static class Settings
	{
		public const string Prefix = "settings";
		public static ApplicationClaim Store { get; } = ApplicationClaim.For("settings.store");
		public static ApplicationClaim Organisation { get; } = ApplicationClaim.For("settings.organisation");
	}

	public static class Marketing
	{
		public const string Prefix = "marketing";
		public static ApplicationClaim Mailing { get; } = ApplicationClaim.For("marketing.mailing");
		public static ApplicationClaim Sms { get; } = ApplicationClaim.For("marketing.sms");
		public static ApplicationClaim Export { get; } = ApplicationClaim.For("marketing.export");
	}

	public static class Modules
	{
		public const string Prefix = "modules";
		public static ApplicationClaim OrderAcceptance { get; } = ApplicationClaim.For("modules.order-acceptance");
		public static ApplicationClaim Delivery { get; } = ApplicationClaim.For("modules.delivery");
		public static ApplicationClaim Kitchen { get; } = ApplicationClaim.For("modules.kitchen");
		public static ApplicationClaim MenuEditor { get; } = ApplicationClaim.For("modules.menu-editor");
		public static ApplicationClaim Website { get; } = ApplicationClaim.For("modules.website");
		public static ApplicationClaim Marketing { get; } = ApplicationClaim.For("modules.marketing");
	}

	/// <summary>
	/// Inside ApplicationClaims an unqualified DalleRio resolves to this class rather than the root
	/// namespace; its Employee group is separate from Finance.Employee.
	/// </summary>
	public static class DalleRio
	{
		public const string Prefix = "dallerio";
		public static ApplicationClaim Management { get; } = ApplicationClaim.For("dallerio.management");
		public static ApplicationClaim Admin { get; } = ApplicationClaim.For("dallerio.admin");

		public static class Employee
		{
			public const string Prefix = "employee";
			public static ApplicationClaim FirstLevelSupport { get; } = ApplicationClaim.For("dallerio.employee.first-level-support");
			public static ApplicationClaim SecondLevelSupport { get; } = ApplicationClaim.For("dallerio.employee.second-level-support");
			public static ApplicationClaim ThirdLevelSupport { get; } = ApplicationClaim.For("dallerio.employee.third-level-support");
			public static ApplicationClaim Sales { get; } = ApplicationClaim.For("dallerio.employee.sales");
			public static ApplicationClaim IT { get; } = ApplicationClaim.For("dallerio.employee.it");
		}
	}

	public static class Loyalty
	{
		public const string Prefix = "loyalty";

		/// <summary>
		/// Unlike the other groups, the nested Loyalty classes store the full dotted path in
		/// Prefix, for example loyalty.configuration, rather than only their own segment.
		/// </summary>
		public static class Configuration
		{
			public const string Prefix = "loyalty.configuration";
			public static ApplicationClaim Get { get; } = ApplicationClaim.For("loyalty.configuration.get");
			public static ApplicationClaim Update { get; } = ApplicationClaim.For("loyalty.configuration.update");
		}
		
		public static class Ledgers
		{
			public const string Prefix = "loyalty.ledgers";
			public static ApplicationClaim Get { get; } = ApplicationClaim.For("loyalty.ledgers.get");
			public static ApplicationClaim Create { get; } = ApplicationClaim.For("loyalty.ledgers.create");
			public static ApplicationClaim Update { get; } = ApplicationClaim.For("loyalty.ledgers.update");
		
			/// <summary>
			/// Accretion nests under Ledgers, and its claim type extends the ledgers path by one
			/// more segment.
			/// </summary>
			public static class Accretion
			{
				public const string Prefix = "loyalty.ledgers.accretion";
				public static ApplicationClaim Create { get; } = ApplicationClaim.For("loyalty.ledgers.accretion.create");
			}
		}
		
		public static class Customers
		{
			public const string Prefix = "loyalty.customers";
			public static ApplicationClaim Get { get; } = ApplicationClaim.For("loyalty.customers.get");
			public static ApplicationClaim Create { get; } = ApplicationClaim.For("loyalty.customers.create");
			public static ApplicationClaim Update { get; } = ApplicationClaim.For("loyalty.customers.update");
		}
	}
}
