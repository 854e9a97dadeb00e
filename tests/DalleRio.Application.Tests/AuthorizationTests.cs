/*
 * Checks ApplicationClaimsPrincipal and the claims catalogue: identity values read from token
 * claims, the numeric role claim expanded into its roles' claims, store and organisation access,
 * claim building and matching, one role for each ApplicationRoleTypes member, and reference token
 * expiry.
 */
using System.Security.Claims;
using DalleRio.Application.Authorization;
using DalleRio.Application.Authorization.Claims;
using DalleRio.Application.Authorization.Roles;
using DalleRio.Application.Client.Authorization;
using DalleRio.Application.Common.Exceptions;
using Xunit;

namespace DalleRio.Application.Tests;

public class AuthorizationTests
{
    private static readonly Guid UserId = Guid.NewGuid();
    private static readonly Guid OrganisationId = Guid.NewGuid();
    private static readonly Guid StoreId = Guid.NewGuid();

    /// <summary>
    /// Every principal gets the same user, organisation and store claims; the role claim is added
    /// only for a non-null role, so null exercises a token without one.
    /// </summary>
    private static ApplicationClaimsPrincipal Principal(string role, params Claim[] claims)
    {
        var all = new List<Claim>(claims)
        {
            new("sub", UserId.ToString()),
            new("name", "Ann"),
            new("email", "ann@example.com"),
            ApplicationClaims.System.Builders.OrganisationId(OrganisationId).ToClaim(),
            new(ApplicationClaims.System.StoreIds.Type, $"{StoreId};;not-a-guid")
        };
        if (role is not null) all.Add(new Claim(ApplicationClaims.System.Role.Type, role));
        return new ApplicationClaimsPrincipal(all);
    }

    [Fact]
    public void PrincipalReadsTokenAndExpandsRoles()
    {
        // The role claim carries the flags as a decimal number: Manager 2 | Worker 8 gives "10".
        var principal = Principal(((long)(ApplicationRoleTypes.Manager | ApplicationRoleTypes.Worker)).ToString());

        Assert.Equal(UserId, principal.UserId);
        Assert.Equal(OrganisationId, principal.OrganisationId);
        Assert.Equal(new[] { StoreId }, principal.StoreIds);
        Assert.Equal("Ann", principal.UserName);
        Assert.Equal("ann@example.com", principal.Email);
        Assert.True(principal.HasClaim(ApplicationClaims.Order.Status.Upgrade));
        // HasClaim also accepts a claim type string.
        Assert.True(principal.HasClaim("finance.employee.shift"));
        Assert.True(principal.Authorize(ApplicationClaims.System.Worker));
        // Manager excepts Settings.Organisation and Worker does not add it, so the combined role
        // still lacks it.
        Assert.False(principal.HasClaim(ApplicationClaims.Settings.Organisation));
        Assert.True(principal.IsInRole(ApplicationRoleTypes.Manager));
        // IsInRole tests single bits: Manager's 2 is set in 10, while Admin's 4 is not.
        Assert.False(principal.IsInRole(ApplicationRoleTypes.Admin));
        // Any store passes for this principal, unlike the Employee principal further down, which
        // reaches only the store in its token.
        Assert.True(principal.CanAccessStore(Guid.NewGuid()));
    }

    [Fact]
    public void RoleClaimDecidesExpansion()
    {
        var explicitPrincipal = Principal("0", ApplicationClaims.Finance.Reports.ToClaim());
        Assert.Equal(ApplicationRoleTypes.Explicit, explicitPrincipal.Role);
        // Role 0 means no expansion, so only the seven token claims remain: the five fixed ones,
        // the role and Finance.Reports.
        Assert.Equal(7, explicitPrincipal.Claims.Count());
        Assert.True(explicitPrincipal.HasClaim(ApplicationClaims.Finance.Reports));
        Assert.False(explicitPrincipal.HasClaim(ApplicationClaims.Order.Create));

        // No role claim reads as Employee, which holds only the root Order claims and not the
        // nested Status.Upgrade.
        var employee = Principal(null);
        Assert.Equal(ApplicationRoleTypes.Employee, employee.Role);
        Assert.True(employee.HasClaim(ApplicationClaims.Order.Create));
        Assert.False(employee.HasClaim(ApplicationClaims.Order.Status.Upgrade));

        // Admin, 4, reaches Organisation directly, the DalleRio claims recursively and the nested
        // Loyalty claims through the included Manager.
        var admin = Principal(((long)ApplicationRoleTypes.Admin).ToString());
        Assert.True(admin.HasClaim(ApplicationClaims.Settings.Organisation));
        Assert.True(admin.HasClaim(ApplicationClaims.DalleRio.Employee.IT));
        Assert.True(admin.HasClaim(ApplicationClaims.Loyalty.Ledgers.Accretion.Create));

        // A null ClaimsPrincipal gives an unauthenticated principal with empty values instead of
        // throwing.
        var anonymous = new ApplicationClaimsPrincipal((ClaimsPrincipal)null);
        Assert.False(anonymous.IsAuthenticated);
        Assert.Null(anonymous.UserId);
        Assert.Empty(anonymous.StoreIds);
        Assert.Empty(anonymous.Claims);
    }

    [Fact]
    public void AccessToStoresAndOrganisations()
    {
        var employee = Principal(null);
        Assert.True(employee.CanAccessStore(StoreId));
        Assert.False(employee.CanAccessStore(Guid.NewGuid()));
        Assert.True(employee.CanAccessOrganisation(OrganisationId));
        // The Ensure methods return normally when access holds and throw UnauthorizedException
        // otherwise.
        employee.EnsureAccessToStore(StoreId);
        employee.EnsureAccessToOrganisation(OrganisationId);
        var store = Assert.Throws<UnauthorizedException>(() => employee.EnsureAccessToStore(Guid.NewGuid()));
        Assert.Equal("You do not have access to this store", Assert.Single(store.Reasons));
        Assert.Throws<UnauthorizedException>(() => employee.EnsureAccessToOrganisation(Guid.NewGuid()));

        // AccessAllOrganisations opens every organisation but no store.
        var allOrganisations = Principal("0", ApplicationClaims.User.AccessAllOrganisations.ToClaim());
        Assert.True(allOrganisations.CanAccessOrganisation(Guid.NewGuid()));
        Assert.False(allOrganisations.CanAccessStore(Guid.NewGuid()));

        var emptyOrganisation = new ApplicationClaimsPrincipal(new[] { ApplicationClaims.System.Builders.OrganisationId(Guid.Empty).ToClaim() });
        Assert.Null(emptyOrganisation.OrganisationId);
        Assert.False(emptyOrganisation.CanAccessOrganisation(Guid.Empty));
    }

    [Fact]
    public void ClaimsCatalogueAndRoles()
    {
        var claim = ApplicationClaims.Order.Create.WithValue("42");
        Assert.Equal("order.create", claim.Type);
        Assert.Equal("42", claim.Value);
        Assert.Equal(string.Empty, ApplicationClaim.For("x").Value);
        // The numeric value 42 gets the integer64 value type, while y gets string.
        Assert.Equal("http://www.w3.org/2001/XMLSchema#integer64", claim.ToClaim().ValueType);
        Assert.Equal("http://www.w3.org/2001/XMLSchema#string", ApplicationClaim.For("x", "y").ToClaim().ValueType);
        Assert.Equal("y", ApplicationClaim.For(new Claim("x", "y")).Value);
        // Default claims include the store-ids type and email; Order.Create is not one of them.
        Assert.True(ApplicationClaims.System.StoreIds.IsDefaultClaim());
        Assert.True(ApplicationClaim.For("email").IsDefaultClaim());
        Assert.False(ApplicationClaims.Order.Create.IsDefaultClaim());

        // Manager 2 | Admin 4 is written as 6.
        Assert.Equal("6", ApplicationClaims.System.Builders.Role(ApplicationRoleTypes.Manager | ApplicationRoleTypes.Admin).Value);
        Assert.Equal(string.Empty, ApplicationClaims.System.Builders.StoreIds().Value);
        var second = Guid.NewGuid();
        // Store ids are joined with semicolons, the same format the principal splits.
        Assert.Equal($"{StoreId};{second}", ApplicationClaims.System.Builders.StoreIds(StoreId, second).Value);

        var principal = Principal("0", claim.ToClaim());
        // A claim without a value authorizes by type alone; with a value, the principal's value
        // must match, so 43 fails, and a null principal fails too.
        Assert.True(ApplicationClaims.Order.Create.Authorize(principal));
        Assert.True(claim.Authorize(principal));
        Assert.False(ApplicationClaims.Order.Create.WithValue("43").Authorize(principal));
        Assert.False(claim.Authorize(null));

        // Every enum member has a role whose Type equals it.
        foreach (var type in Enum.GetValues<ApplicationRoleTypes>())
        {
            Assert.Equal(type, ApplicationRolesProvider.Get(type).Type);
        }
        Assert.Empty(ApplicationRolesProvider.Get(ApplicationRoleTypes.Explicit).ApplicationClaims);
        // Claims are listed in the order the role added them.
        Assert.Equal(new[] { "connections.dallerioconnect", "auth.token.refresh" },
            ApplicationRolesProvider.Get(ApplicationRoleTypes.DalleRioConnect).ApplicationClaims.Select(i => i.Type));
        // Employee holds exactly the root claims of Order, in the same order.
        Assert.Equal(ApplicationClaimsProvider.GetClaims(typeof(ApplicationClaims.Order)).Select(i => i.Type),
            ApplicationRolesProvider.Get(ApplicationRoleTypes.Employee).ApplicationClaims.Select(i => i.Type));
    }

    [Fact]
    public void ReferenceTokens()
    {
        // One hour left needs no refresh, ten minutes left does, and a past expiry counts as
        // expired.
        var valid = new ApplicationReferenceToken { Expires = DateTime.UtcNow.AddHours(1) };
        var refresh = new ApplicationReferenceToken { Expires = DateTime.UtcNow.AddMinutes(10) };
        var expired = new ApplicationReferenceToken { Expires = DateTime.UtcNow.AddMinutes(-1) };

        Assert.False(valid.IsExpired());
        Assert.False(valid.ShouldBeRefreshed());
        Assert.False(refresh.IsExpired());
        Assert.True(refresh.ShouldBeRefreshed());
        Assert.True(expired.IsExpired());
        Assert.Equal(ReferenceTokenValidationResult.Valid, valid.Validate());
        Assert.Equal(ReferenceTokenValidationResult.Expired, expired.Validate());
        // Validate accepts a null token and reports it as Invalid.
        Assert.Equal(ReferenceTokenValidationResult.Invalid, ((ApplicationReferenceToken)null).Validate());
        // The exception carries the validation result it was built with.
        Assert.Equal(ReferenceTokenValidationResult.Expired,
            new ReferenceTokenUnavailableException(expired.Validate()).ReferenceTokenValidationResult);
    }
}
