/*
 * Returns the system's current UTC time on each read and is registered as a single shared
 * instance.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Common
{
	[Binding(typeof(IDateTime), Lifetime = ServiceLifetime.Singleton)]
	public class DefaultDateTime : IDateTime
	{
		public DateTime UtcNow => DateTime.UtcNow;
	}
}
