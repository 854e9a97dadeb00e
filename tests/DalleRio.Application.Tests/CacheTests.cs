/*
 * Tests the application cache built from the shared Services collection. ICache resolves to the
 * library's MemoryCache, whose list of keys the tests read to check that creation, expiry,
 * eviction, re-creation and pattern removal keep the list in step with the stored entries. xUnit
 * makes a new instance for each test, so each test gets its own provider and starts with an empty
 * cache. The invalidator and the per-scope IScopedCache come from the same provider.
 */
using DalleRio.Application.Caching;
using DalleRio.Application.Common;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalleRio.Application.Tests;

public class CacheTests
{
    private readonly ServiceProvider _provider = BindingTests.Services().BuildServiceProvider();

    private ICache Cache => _provider.GetRequiredService<ICache>();

    /// <summary>
    /// Qualified with Caching because Microsoft.Extensions.Caching.Memory, imported above, also has
    /// a MemoryCache type.
    /// </summary>
    private List<string> Keys => ((Caching.MemoryCache)Cache).Keys;

    [Fact]
    public async Task MemoryCacheStoresReadsAndRemoves()
    {
        var calls = 0;
        Task<string> Factory(CacheEntryOptions options)
        {
            calls++;
            return Task.FromResult("value");
        }

        // The second call finds the stored entry, so the factory runs once and calls ends at 1.
        Assert.Equal("value", await Cache.GetOrCreateAsync<string>("orders.1", Factory));
        Assert.Equal("value", await Cache.GetOrCreateAsync<string>("orders.1", Factory));
        Assert.Equal(1, calls);
        Assert.Equal(2, Cache.GetOrCreate("orders.1.lines", _ => 2));
        await Cache.SetAsync("stores.1", 3);
        Assert.True(await Cache.TryGetAsync("stores.1", out int stored));
        Assert.Equal(3, stored);
        Assert.Equal(new[] { "orders.1", "orders.1.lines", "stores.1" }, Keys);

        // "orders.*" removes "orders.1" but keeps "orders.1.lines". The "orders.#" pattern below
        // then removes "orders.1.lines", leaving Keys empty.
        await Cache.RemoveAsync("orders.*");
        Assert.False(Cache.TryGet("orders.1", out string _));
        Assert.True(Cache.TryGet("orders.1.lines", out int _));

        await Cache.RemoveAsync(new[] { "orders.#", "stores.1" });
        Assert.Empty(Keys);
    }

    [Fact]
    public async Task ExpiryFromTheFactoryAndEvictionKeepKeysInStep()
    {
        // Expiry set on the options inside the factory applies to the entry: after 200 ms the 50
        // ms entry is gone while the one-hour sliding entry remains.
        Cache.GetOrCreate("short", options =>
        {
            options.AbsoluteExpirationRelativeToNow = TimeSpan.FromMilliseconds(50);
            return 1;
        });
        await Cache.GetOrCreateAsync("sliding", options =>
        {
            options.SlidingExpiration = TimeSpan.FromHours(1);
            return Task.FromResult(2);
        });
        await Task.Delay(200);

        Assert.False(Cache.TryGet("short", out int _));
        Assert.True(Cache.TryGet("sliding", out int _));
        // The removal goes through IMemoryCache directly rather than ICache. The key list still
        // empties, but only after a delay, so the test waits up to five seconds.
        _provider.GetRequiredService<IMemoryCache>().Remove("sliding");
        Assert.True(SpinWait.SpinUntil(() => Keys.Count == 0, TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task EntriesCreatedAgainStayListedUntilRemoved()
    {
        // Ten slot and ten table keys. The slot entries expire after 50 ms and are then created
        // again, while each table key is created, removed and created again. After a further wait,
        // every key is expected to be listed exactly once, neither lost nor duplicated.
        var keys = Enumerable.Range(0, 10).SelectMany(i => new[] { $"slot.{i}", $"table.{i}" }).ToList();
        foreach (var key in keys.Where(i => i.StartsWith("slot")))
            Cache.GetOrCreate(key, options =>
            {
                options.AbsoluteExpirationRelativeToNow = TimeSpan.FromMilliseconds(50);
                return 1;
            });
        await Task.Delay(100);

        foreach (var key in keys)
        {
            if (key.StartsWith("slot"))
                Cache.GetOrCreate(key, _ => 2);
            else
            {
                await Cache.GetOrCreateAsync(key, _ => Task.FromResult(1));
                await Cache.RemoveAsync(key);
                await Cache.GetOrCreateAsync(key, _ => Task.FromResult(2));
            }
        }
        await Task.Delay(200);

        Assert.Equal(keys.Order(), Keys.Order());
        // Two patterns in one call clear both groups.
        await Cache.RemoveAsync(new[] { "slot.*", "table.*" });
        Assert.All(keys, key => Assert.False(Cache.TryGet(key, out int _)));
    }

    [Fact]
    public async Task InvalidatorRemovesThroughTheCache()
    {
        // These keys contain characters such as ( ) ? and =, and only the named keys are expected
        // to go; "price(3)" stays.
        await Cache.SetAsync("price(2)", 2);
        await Cache.SetAsync("orders?store=1", 1);
        await Cache.SetAsync("price(3)", 3);
        using var scope = _provider.CreateScope();
        var invalidator = scope.ServiceProvider.GetRequiredService<ICacheInvalidator>();

        await invalidator.InvalidateAsync("price(2)", CacheInvalidationLocations.Local);
        // With the Distributed flag also set, the local entry is still removed.
        await invalidator.InvalidateAsync(new[] { "orders?store=1" }, CacheInvalidationLocations.Local | CacheInvalidationLocations.Distributed);

        Assert.False(Cache.TryGet("price(2)", out int _));
        Assert.False(Cache.TryGet("orders?store=1", out int _));
        Assert.Equal(new[] { "price(3)" }, Keys);
    }

    [Fact]
    public void ScopedCacheIsPerScope()
    {
        using var first = _provider.CreateScope();
        using var second = _provider.CreateScope();
        // IScopedCache is one instance per scope, and its values are not seen from another scope.
        var cache = first.ServiceProvider.GetRequiredService<IScopedCache>();
        var calls = 0;

        cache.Set("user", "ann");
        Assert.Same(cache, first.ServiceProvider.GetRequiredService<IScopedCache>());
        Assert.Equal("ann", cache.Get<string>("user"));
        // TrySet refuses an existing key and does not run the factory. Had it run, calls would be
        // 1 and "count" would be 2, so the count of 1 below shows it was skipped.
        Assert.False(cache.TrySet("user", "bob"));
        Assert.False(cache.TrySet("user", () => calls++.ToString()));
        Assert.True(cache.TrySet("count", () => ++calls));
        Assert.True(cache.TryGet("count", out int count));
        Assert.Equal(1, count);
        // Reading a stored string as int throws InvalidCastException instead of returning a
        // default.
        Assert.Throws<InvalidCastException>(() => cache.Get<int>("user"));

        var other = second.ServiceProvider.GetRequiredService<IScopedCache>();
        // A key missing in this scope reads as null.
        Assert.Null(other.Get<string>("user"));
        Assert.False(other.TryGet("user", out string _));
    }
}
