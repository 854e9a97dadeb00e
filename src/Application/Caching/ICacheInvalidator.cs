/*
 * Invalidates one or many cache keys in the chosen local and/or distributed locations, and
 * optionally on clients too.
 */
namespace DalleRio.Application.Caching;

public interface ICacheInvalidator
{
    Task InvalidateAsync(string cacheKey,
        CacheInvalidationLocations cacheInvalidationLocations,
        bool invalidateCacheOnClients = false);

    Task InvalidateAsync(IEnumerable<string> cacheKeys,
        CacheInvalidationLocations cacheInvalidationLocations,
        bool invalidateCacheOnClients = false);
}
