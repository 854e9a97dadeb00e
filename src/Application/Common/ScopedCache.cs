/*
 * A per-scope key/value store backed by a plain dictionary and registered with scoped lifetime, so
 * each dependency-injection scope gets its own store. Reads cast the stored object to the
 * requested type, so asking for another type throws InvalidCastException, while a missing key
 * gives default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Common
{
	[Binding(typeof(IScopedCache), Lifetime = ServiceLifetime.Scoped)]
	public class ScopedCache : IScopedCache
	{
		private readonly Dictionary<string, object> _metadata = new ();

		public T Get<T>(string key)
		{
			return _metadata.TryGetValue(key, out var value) ? (T)value : default;
		}

		public bool TryGet<T>(string key, out T value)
		{
			value = default;

			var exists = _metadata.TryGetValue(key, out var rawValue);
			if (exists) value = (T)rawValue;

			return exists;
		}

		public void Set<T>(string key, T value)
		{
			_metadata[key] = value;
		}

		public bool TrySet<T>(string key, T value)
		{
			if (_metadata.ContainsKey(key))
			{
				return false;
			}

			_metadata[key] = value;

			return true;
		}

		/// <summary>
		/// The factory runs only when the key is absent, so its cost is skipped when the key is
		/// already set.
		/// </summary>
		public bool TrySet<T>(string key, Func<T> valueFactory)
		{
			if (_metadata.ContainsKey(key))
			{
				return false;
			}

			_metadata[key] = valueFactory();

			return true;
		}
	}
}
