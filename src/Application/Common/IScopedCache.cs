using System;

namespace DalleRio.Application.Common
{
	/// <summary>
	/// A key/value store of its own for each dependency-injection scope.
	/// </summary>
	public interface IScopedCache
	{
		T Get<T>(string key);

		bool TryGet<T>(string key, out T value);

		void Set<T>(string key, T value);

		bool TrySet<T>(string key, T value);

		bool TrySet<T>(string key, Func<T> valueFactory);
	}
}
