/*
 * Invalidates cached data by passing keys to the injected ICache for removal; the single-key
 * overload wraps its key in a list and goes through the list overload.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Caching;

[Binding(typeof(ICacheInvalidator), Lifetime = ServiceLifetime.Scoped,
    Priority = BindingPriorities.Lowest)]
public class MemoryCacheInvalidator : ICacheInvalidator
{
    private readonly ICache _cache;

    public MemoryCacheInvalidator(ICache cache)
        => _cache = cache;

    public async Task InvalidateAsync(string cacheKey,
        CacheInvalidationLocations cacheInvalidationLocations,
        bool invalidateCacheOnClients = false)
        => await InvalidateAsync(cacheKey.AsList(),
            cacheInvalidationLocations, invalidateCacheOnClients);

    /// <summary>
    /// All keys are handed to the cache's RemoveAsync in one call.
    /// </summary>
    public async Task InvalidateAsync(IEnumerable<string> cacheKeys,
        CacheInvalidationLocations cacheInvalidationLocations,
        bool invalidateCacheOnClients = false)
        => await _cache.RemoveAsync(cacheKeys);
}
