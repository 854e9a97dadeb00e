namespace DalleRio.Application.Caching;

public interface ICache
{
    Task<T> GetOrCreateAsync<T>(string key, Func<CacheEntryOptions, Task<T>> factory);

    T GetOrCreate<T>(string key, Func<CacheEntryOptions, T> factory);

    bool TryGet<T>(string key, out T value);

    Task<bool> TryGetAsync<T>(string key, out T value);

    Task SetAsync<T>(string key, T value);

    /// <summary>
    /// Removes every cached key that matches the AMQP pattern (`*` one segment, `#` one or more).
    /// </summary>
    Task RemoveAsync(string key);

    Task RemoveAsync(IEnumerable<string> cacheKeys);
}
