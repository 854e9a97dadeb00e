/*
 * Where cache entries are invalidated; the flags combine local and distributed.
 */
namespace DalleRio.Application.Caching;

[Flags]
public enum CacheInvalidationLocations
{
    Local = 1,
    Distributed = 2
}
