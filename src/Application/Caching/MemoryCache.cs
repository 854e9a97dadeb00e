/*
 * Wraps IMemoryCache as a singleton cache that builds missing entries through a factory, applies
 * the expiry the factory chose and records each stored key in a side list; RemoveAsync uses that
 * list to delete matching keys, and the post-eviction callback drops keys again when entries
 * leave.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace DalleRio.Application.Caching;

[Binding(typeof(ICache), Lifetime = ServiceLifetime.Singleton)]
public class MemoryCache : ICache
{
    private readonly IMemoryCache _memoryCache;
    private readonly ILogger _logger;
    /// <summary>
    /// Returns a copy, so callers can enumerate it while the cache adds or removes keys.
    /// </summary>
    public List<string> Keys
    {
        get { lock (_keys) return _keys.ToList(); }
    }

    /// <summary>
    ///     List of cache keys because IMemoryCache doesn't provide a way to list all keys.
    /// </summary>
    private readonly List<string> _keys = new();

    public MemoryCache(IMemoryCache memoryCache, ILogger logger)
    {
        _memoryCache = memoryCache;
        _logger = logger;
    }

    public async Task<T> GetOrCreateAsync<T>(string key, Func<CacheEntryOptions, Task<T>> factory)
    {
        // A hit returns at once without calling the factory; on a miss the factory gets a fresh
        // options object to set expiry on.
        if (_memoryCache.TryGetValue(key, out T value))
        {
            _logger.Debug("[Cache] Cache with key `{CacheKey}` found.", key);
            return value;
        }

        value = await _memoryCache.GetOrCreateAsync(key, async entry =>
        {
            var options = new CacheEntryOptions();
            T value = await factory(options);
            // Expiry is copied only after the factory has finished, so values it sets after an
            // await still take effect.
            entry.AbsoluteExpiration = options.AbsoluteExpiration;
            entry.AbsoluteExpirationRelativeToNow = options.AbsoluteExpirationRelativeToNow;
            entry.SlidingExpiration = options.SlidingExpiration;

            // Registering the callback on every created entry is what keeps _keys in step when
            // that entry later leaves the cache.
            entry.RegisterPostEvictionCallback(HandlePostEviction);

            _logger.Debug("[Cache] Added cache with key `{CacheKey}`.", key);

            return value;
        });

        // Listed only once the entry is stored, so an old entry's eviction callback that runs
        // before then cannot drop the key of the new one.
        ListKey(key);

        return value;
    }

    public T GetOrCreate<T>(string key, Func<CacheEntryOptions, T> factory)
    {
        if (_memoryCache.TryGetValue(key, out T value))
        {
            _logger.Debug("[Cache] Cache with key `{CacheKey}` found.", key);
            return value;
        }

        value = _memoryCache.GetOrCreate(key, entry =>
        {
            var options = new CacheEntryOptions();
            value = factory(options);

            entry.AbsoluteExpiration = options.AbsoluteExpiration;
            entry.AbsoluteExpirationRelativeToNow = options.AbsoluteExpirationRelativeToNow;
            entry.SlidingExpiration = options.SlidingExpiration;

            entry.RegisterPostEvictionCallback(HandlePostEviction);

            _logger.Debug("[Cache] Added cache with key `{CacheKey}`.", key);

            return value;
        });

        // Listed only once the entry is stored, as in GetOrCreateAsync.
        ListKey(key);

        return value;
    }

    public bool TryGet<T>(string key, out T value)
        => _memoryCache.TryGetValue(key, out value);

    public Task<bool> TryGetAsync<T>(string key, out T value)
    {
        var success = _memoryCache.TryGetValue(key, out value);
        return Task.FromResult(success);
    }

    public Task SetAsync<T>(string key, T value)
    {
        _memoryCache.Set(key, value);

        ListKey(key);

        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key)
    {
        // The matches are materialised with ToList first because removing from _keys while
        // enumerating it would throw.
        lock (_keys)
            _keys
                .Where(i => i.IsAMQPMatch(key))
                .ToList()
                .ForEach(i =>
                {
                    _memoryCache.Remove(i);
                    // The key is removed here directly, so the eviction callback's RemoveAll for the
                    // same key then finds nothing left to remove.
                    _keys.Remove(i);
                });

        return Task.CompletedTask;
    }

    public async Task RemoveAsync(IEnumerable<string> cacheKeys)
        => await Task.WhenAll(cacheKeys.Select(RemoveAsync));

    private void ListKey(string key)
    {
        lock (_keys)
            if (!_keys.Contains(key))
                _keys.Add(key);
    }

    private void HandlePostEviction(object key, object value, EvictionReason reason, object state)
    {
        // The callback runs later on another thread, so the key stays listed while the cache
        // holds an entry under it: a replaced entry, or one created again since it left.
        lock (_keys)
            if (!_memoryCache.TryGetValue(key, out _))
                _keys.RemoveAll(i => i == key.ToString());

        var evictionReason = reason switch
        {
            EvictionReason.Capacity => "been removed because of capacity",
            EvictionReason.Expired => "expired",
            EvictionReason.TokenExpired => "an expired token and has been removed",
            EvictionReason.Replaced => "been replaced",
            EvictionReason.Removed => "been removed",
            _ => "was removed for unknown reasons"
        };

        // The evicted value and the callback state are attached as JSON properties, so they show
        // up in the structured log without being part of the message.
        _logger
            .ForContext("Cache", value.ToJson())
            .ForContext("state", state.ToJson())
            .Debug("[Cache] Cache with key `{CacheKey}` has {EvictionReason}. ",
                key, evictionReason);
    }
}
