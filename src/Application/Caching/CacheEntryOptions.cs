/*
 * Expiry settings that a cache factory fills in, which are then copied onto the stored entry.
 */
namespace DalleRio.Application.Caching;

public class CacheEntryOptions
{
    public DateTimeOffset? AbsoluteExpiration { get; set; }
    public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
    public TimeSpan? SlidingExpiration { get; set; }
}
