// A caller's use of the library: its bindings and cache, the claims principal and an OData query.
using DalleRio;
using DalleRio.Application.Authorization;
using DalleRio.Application.Authorization.Claims;
using DalleRio.Application.Authorization.Roles;
using DalleRio.Application.Caching;
using DalleRio.Application.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

// The memory cache and a Serilog logger are registered before AddBindings, and the provider built
// from this collection is then asked for ICache.
var services = new ServiceCollection()
    .AddMemoryCache()
    .AddSingleton<ILogger>(new LoggerConfiguration().CreateLogger())
    .AddBindings();

using var provider = services.BuildServiceProvider();
var cache = provider.GetRequiredService<ICache>();
await cache.SetAsync("greeting", "Hello from the cache");
// TryGet reads back the value set just above, so the greeting text is printed.
cache.TryGet("greeting", out string greeting);
Console.WriteLine(greeting);

var storeId = Guid.NewGuid();
var user = new ApplicationClaimsPrincipal(new[]
{
    ApplicationClaims.System.Builders.Role(ApplicationRoleTypes.Manager).ToClaim(),
    ApplicationClaims.System.Builders.StoreIds(storeId).ToClaim(),
    ApplicationClaims.System.Builders.OrganisationId(Guid.NewGuid()).ToClaim()
});
// Manager takes the nested Order claims, Status.Upgrade among them, but is built with
// Settings.Organisation excepted, so the first check prints true and the second false.
Console.WriteLine($"Manager may upgrade an order status: {user.HasClaim(ApplicationClaims.Order.Status.Upgrade)}");
Console.WriteLine($"Manager may change organisation settings: {user.HasClaim(ApplicationClaims.Settings.Organisation)}");
Console.WriteLine($"Can access own store: {user.CanAccessStore(storeId)}");
Console.WriteLine($"Can access another store: {user.CanAccessStore(Guid.NewGuid())}");

// The empty source only supplies an expression tree to translate; nothing is enumerated.
var products = Enumerable.Empty<Product>().AsQueryable();
Console.WriteLine(products.Where(p => p.Price < 10 && p.Name.StartsWith("Pizza")).OrderBy(p => p.Name).Take(20)
    .ToODataQuery().ToUrlParameters());

record Product(string Name, decimal Price);
